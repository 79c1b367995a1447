/*
 * Builds competition result files from ranking tables returned by
 * GestGareC_Controller.UserController and from database tables such as impostazioni, programma,
 * gruppi and iscrizioni. The text exporters turn each ranking row into one semicolon-separated
 * line of fixed-width fields: first the general block, then one block per group or team category.
 * The two import methods read such lines back into a new programma entry with header rows and
 * series rows. The HTML exporters render the same rankings as tables, write a combined page and
 * one page per ranking, and then rebuild a menu page from the files found in the HTML folder. The
 * Esporta methods delete or overwrite their targets before writing because the line writers only
 * append, and the static field dove_sono is progress state that the individual text writer sets
 * and EsportaTXT reports when it fails.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Security.AccessControl;
using GestGareC_Controller;
using System.Data;






namespace GestGare25Utility
{
    /// <summary>
    /// Every member is static, so callers use the class without an instance. Each export or import
    /// call fetches its own data through UserController, and the only data kept between calls are
    /// the two public static fields.
    /// </summary>
    public class Class1
    {
        /// <summary>
        /// Splits the line on ';' and returns field 27 (counting from 0) as an integer. It returns
        /// 0 when the line has 27 or fewer fields or when that field is not an integer. For
        /// example, a line whose field 27 is "245" gives 245, and "2a" in that position gives 0.
        /// </summary>
        private static int EstraiTotale(string riga)
        {
            string[] colonne = riga.Split(';');
            int totale;
            if (colonne.Length > 27 && int.TryParse(colonne[27], out totale))
                return totale;
            return 0;
        }
        /// <summary>
        /// Progress marker that scrivi_classifica_txt sets before each step that can fail.
        /// EsportaTXT adds it to its error text, so a failure names the last step reached. Because
        /// the field is static, it keeps the value from the most recent call.
        /// </summary>
        public static string dove_sono = "";
        public static bool NoTessera = false;
        /// <summary>
        /// Writes the individual result file, made of one general block followed by one block per
        /// group of the race, all into the same file, and returns the full path. On success errore
        /// is empty. If any row of the general block has no card number, the method returns "" with
        /// an error text, and TiratoriSenzaTessera holds the names. Any exception is caught,
        /// reported through errore and also gives an empty return.
        /// </summary>
        public static string EsportaTXT(int anno, int gara, string serie_da, string serie_a, int limite, string squadra, ref string errore, ref string TiratoriSenzaTessera)
        {
            try
            {
                errore = "";
                System.Data.DataTable dt;
                // Group 0 asks the controller for the general ranking. The group loop below
                // repeats this call with the same filters and changes only the group number, so
                // every block is filtered and limited in the same way.
                dt = GestGareC_Controller.UserController._05_Classifica_VS(anno, gara, 0, serie_da, serie_a, limite, squadra, false, "T", true, -1);

                System.Data.DataTable impostazioni;
                // Only the first row of impostazioni is read later. Its club code goes into both
                // the file name and field 3 of every line.
                impostazioni = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.impostazioni");
                System.Data.DataTable programma;
                programma = GestGareC_Controller.UserController.EseguiQuery_VS("Select * from gestgaredb.programma where Anno = " + anno.ToString() + " and Gara = " + gara.ToString() + " ");

                // When a table has no rows, the placeholder word replaces the missing part of the
                // file name. For example, club code "AB12", specialty "FO" and gara 7 give the
                // file name "AB12FO7RI25.txt".
                string codiceSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Codice_Societa"].ToString().Trim() : "CodiceSocieta";
                string specialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "Specialita";
                string nomeFile = $"{codiceSocieta}{specialita}{gara}RI25.txt";
                string folderPath = @"C:\Gestgare25\RisFitav";

                // The folder is created on demand, and CreateDirectory also creates any missing
                // parent folders.
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                string percorsoFile = System.IO.Path.Combine(folderPath, nomeFile);

                // scrivi_classifica_txt only appends. Without this delete, the new lines would
                // land after those of a previous export with the same name.
                if (System.IO.File.Exists(percorsoFile))
                {
                    System.IO.File.Delete(percorsoFile);
                }

                // Cleared here so that, after the general pass, it holds only the names found
                // during this call.
                TiratoriSenzaTessera = "";

                // Passo un DataTable vuoto per gruppodt
                System.Data.DataTable emptyGruppoDT = new System.Data.DataTable();

                // The general block is written first. With isGenerale true, the writer ignores the
                // empty group table and uses group "0" with a fixed description.
                scrivi_classifica_txt(dt, percorsoFile, anno, gara, emptyGruppoDT, impostazioni, programma, true, serie_a, ref TiratoriSenzaTessera);

                System.Data.DataTable dt_gruppi;
                // Groups are read in Gruppo order, which sets the order of the group blocks inside
                // the file.
                dt_gruppi = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.gruppi where Anno = " + anno.ToString() + " and Gara = " + gara.ToString() + " order by Gruppo");
                string errore2 = "";

                for (int i = 0; i < dt_gruppi.Rows.Count; i++)
                {
                    System.Data.DataTable dt_gruppi_esegui;
                    // The writer reads Gruppo, Descrizione and tipofinale from the first row of
                    // this table. A group number with no matching row therefore raises an
                    // exception that ends in the catch below.
                    dt_gruppi_esegui = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.gruppi where Anno = " + anno.ToString() + " and Gara = " + gara.ToString() + " and Gruppo = " + dt_gruppi.Rows[i]["Gruppo"].ToString().Trim());
                    System.Data.DataTable dt_gruppi_dati;
                    // The group value is converted from trimmed text to int, so a non-numeric
                    // Gruppo throws a FormatException here.
                    dt_gruppi_dati = GestGareC_Controller.UserController._05_Classifica_VS(anno, gara, System.Convert.ToInt32(dt_gruppi.Rows[i]["Gruppo"].ToString().Trim()), serie_da, serie_a, limite, squadra, false, "T", true, -1);
                    // Group passes report missing cards into the local errore2. Only names found
                    // by the general pass decide the result below, and the group lines are written
                    // either way.
                    scrivi_classifica_txt(dt_gruppi_dati, percorsoFile, anno, gara, dt_gruppi_esegui, impostazioni, programma, false, serie_a, ref errore2);
                }

                // This check runs after every block has been written. On this path the file stays
                // on disk, and only the returned path is empty.
                if (TiratoriSenzaTessera != "")
                {
                    errore = "Error: Impossibile generare il file, trovati Tiratori senza tessera";
                    return "";
                }
                else
                {
                    return percorsoFile;
                }
            }
            catch (Exception e)
            {
                // The message carries the exception text and the last marker, for example "Error
                // <text> Concateno i dati 5" when the failure came after the marker set just after
                // the end date field.
                errore = "Error " + e.Message + " " + dove_sono;
                return "";
            }
        }
        /// <summary>
        /// Appends one line per row of cc to nomefile, in row order. cc must have the columns
        /// Progressivo, Reiscrizione, Tessera, Tiratore, Qualifica, Categoria, Serie1 up to
        /// Serie&lt;serie_a&gt;, TotaleQualifica, SerieA, SerieF, TotaleFinale and SerieB. The name
        /// of each row with an empty Tessera is appended to TiratoriSenzaTessera, followed by "-".
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public static void scrivi_classifica_txt(System.Data.DataTable cc, string nomefile, int anno, int gara, System.Data.DataTable gruppodt, System.Data.DataTable impostazioni, System.Data.DataTable programma, bool isGenerale, string serie_a, ref string TiratoriSenzaTessera)
        {
            string gruppo = "";
            string descrizione = "";

            // The general block uses group "0" and a fixed description. A group block takes both
            // values from the first row of gruppodt, which must then have at least one row.
            if (isGenerale == true)
            {
                gruppo = "0";
                descrizione = "GENERALE INDIVIDUALE";
            }
            else
            {
                gruppo = gruppodt.Rows[0]["Gruppo"].ToString().Trim();
                descrizione = gruppodt.Rows[0]["Descrizione"].ToString().Trim();
            }
            System.Data.DataTable dt_iscr;
            // Registrations for the race are read once per call and then searched in memory for
            // every ranking row, instead of one query per row.
            dt_iscr = GestGareC_Controller.UserController.EseguiQuery_VS("Select * from gestgaredb.iscrizioni  where Anno = " + anno.ToString() + " and Gara = " + gara.ToString() + " order by Progressivo, Reiscrizione");
            dove_sono = "Inizio il for i";
            // The row index i also becomes the written position (i + 1), so the positions in the
            // file follow the order of cc.
            for (int i = 0; i < cc.Rows.Count; i++)
            {
                // Variabili locali all'iterazione corrente
                string fucile = "";
                string id_fucile = "";
                string cartuccia = "";
                string id_cartuccia = "";
                string str_calibro = "";
                string nazione = "";

                dove_sono = "Inizio il for j. i = " + i.ToString();
                // Linear search: a ranking row matches the registration with the same Progressivo
                // and Reiscrizione, both compared as trimmed text. With no match, gun, cartridge,
                // calibre and nation stay blank for this row.
                for (int j = 0; j < dt_iscr.Rows.Count; j++)
                {
                    dove_sono = "j è uguale a " + j.ToString();
                    if (dt_iscr.Rows[j]["Progressivo"].ToString().Trim() == cc.Rows[i]["Progressivo"].ToString().Trim() && dt_iscr.Rows[j]["Reiscrizione"].ToString().Trim() == cc.Rows[i]["Reiscrizione"].ToString().Trim())
                    {
                        dove_sono = "Controllo se è tutto ok dentro j. j è uguale a " + j.ToString();
                        id_fucile = dt_iscr.Rows[j]["Fucile"].ToString().Trim();
                        // An empty gun code skips the lookup, and a code with no row in TabFucili
                        // also leaves the description blank. Only the first column of the first
                        // returned row is used.
                        if (id_fucile != "")
                        {
                            System.Data.DataTable fuc;
                            fuc = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT descrizione FROM gestgaredb.TabFucili WHERE Codice='" + id_fucile + "'");
                            if (fuc.Rows.Count > 0)
                                fucile = fuc.Rows[0][0].ToString().Trim();
                        }

                        // The cartridge description follows the same rule: a blank code or a code
                        // missing from TabCartucce leaves the field blank.
                        id_cartuccia = dt_iscr.Rows[j]["Cartucce"].ToString().Trim();
                        if (id_cartuccia != "")
                        {
                            System.Data.DataTable cart;
                            cart = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT descrizione FROM gestgaredb.TabCartucce WHERE Codice='" + id_cartuccia + "'");
                            if (cart.Rows.Count > 0)
                                cartuccia = cart.Rows[0][0].ToString().Trim();
                        }

                        // Calibre and nation are copied as trimmed text straight from the
                        // registration row, with no lookup.
                        str_calibro = dt_iscr.Rows[j]["Calibro"].ToString().Trim();
                        nazione = dt_iscr.Rows[j]["Nazione"].ToString().Trim();
                        // The search stops at the first match, so any later registration with the
                        // same keys is not read.
                        break; // Esce dopo aver trovato la corrispondenza
                    }
                }

                string tessera = cc.Rows[i]["Tessera"].ToString().Trim();
                string tesseraOnline = "";
                string qualifica1 = cc.Rows[i]["Qualifica"].ToString().Trim();
                string qualifica = "";
                // At least one programma row is needed here. An empty table throws at this line,
                // even though EsportaTXT used a placeholder for the file name in the same case.
                string specialita = programma.Rows[0]["Specialita"].ToString().Trim();

                // Verifica per valori vuoti
                if (cc.Rows[i]["Tessera"].ToString().Trim() == "")
                {
                    // The line is still written, with a blank card field; only the caller decides
                    // to reject the file. For example, two shooters A and B without a card give
                    // the text "A-B-".
                    TiratoriSenzaTessera = TiratoriSenzaTessera + cc.Rows[i]["Tiratore"].ToString().Trim() + "-";
                }
                else
                {
                    System.Data.DataTable dt1;
                    // Looks up the shooter by local card and takes Tessera_Precedente, which is
                    // written as field 10; the field stays blank when no shooter row matches.
                    // ImportaTXT performs the reverse lookup to recover the local card.
                    dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT Tessera_Precedente FROM quariza.TiratoriTestata WHERE Tessera='" + tessera + "'");
                    if (dt1.Rows.Count > 0)
                        tesseraOnline = dt1.Rows[0]["Tessera_Precedente"].ToString().Trim();
                }

                // The qualification "SG" is replaced by the shooter's qualification for this
                // race's specialty, read from the per-specialty shooter table. When no row
                // matches, the field is written blank rather than "SG".
                if (cc.Rows[i]["Qualifica"].ToString().Trim() == "SG")
                {
                    System.Data.DataTable dt1;
                    dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT Qualifica FROM quariza.tiratoririga WHERE Tessera='" + tessera.ToString().Trim() + "' and Specialita = '" + specialita.ToString().Trim() + "'");
                    if (dt1.Rows.Count > 0)
                        qualifica = dt1.Rows[0]["Qualifica"].ToString().Trim();
                }
                else
                {
                    qualifica = qualifica1;
                }

                // COSTRUZIONE DELLA RIGA
                string concat;

                // Field layout by index: 0 year, 1 gara, 2 race name, 3 club code, 4 specialty, 5
                // and 6 start and end date, 7 group, 8 description, 9 position, 10 previous card,
                // 11 name, 12 nation, 13 category, 14 qualification, 15 to 22 series, 23
                // qualification total, 24 SerieA, 25 SerieF, 26 final total, 27 to 29 shoot-off,
                // 30 gun, 31 cartridge, 32 calibre, 33 final type, 34 to 41 zero fields.
                // ImportaTXT reads fields by these indexes, and gara 7 is written as "0007".
                concat = FitPadRight(anno.ToString().Trim(), 4) + ";" +
                        ZeroPadLeft(gara.ToString(), 4) + ";";

                dove_sono = "Concateno i dati";

                // Text values have ';' replaced with a space, so they cannot add a field and shift
                // the indexes the importers rely on. FitPadRight then cuts the value to 40
                // characters or pads it with spaces.
                concat = concat + FitPadRight(programma.Rows[0]["Denominazione1"].ToString().Trim().Replace(';', ' '), 40) + ";";
                dove_sono = "Concateno i dati 1";
                // impostazioni must have a row here. The club code is cut or padded to 4
                // characters and keeps any ';'.
                concat = concat + FitPadRight(impostazioni.Rows[0]["Codice_Societa"].ToString().Trim(), 4) + ";";
                dove_sono = "Concateno i dati 2";
                concat = concat + FitPadRight(programma.Rows[0]["Specialita"].ToString().Trim().Replace(';', ' '), 2) + ";";
                dove_sono = "Concateno i dati 3";
                // Takes the first 10 characters of the value's text form. For a DateTime this is
                // the date part when the current culture writes dates in a 10-character pattern
                // such as dd/MM/yyyy. A text shorter than 10 characters makes Substring throw.
                concat = concat + programma.Rows[0]["Data_Inizio"].ToString().Trim().Replace(';', ' ').Substring(0, 10) + ";";
                dove_sono = "Concateno i dati 4";
                concat = concat + programma.Rows[0]["Data_Fine"].ToString().Trim().Replace(';', ' ').Substring(0, 10) + ";";
                dove_sono = "Concateno i dati 5";
                // For the general block, "0" is padded to "0" followed by two spaces.
                concat = concat + FitPadRight(gruppo.Replace(';', ' '), 3) + ";";
                concat = concat + FitPadRight(descrizione.Trim().Replace(';', ' '), 30) + ";";
                // The position is the 1-based row index, zero-padded to 4, so the third row gives
                // "0003". Tied scores still get distinct numbers because only the order counts.
                concat = concat + ZeroPadLeft((i + 1).ToString().Trim(), 4) + ";";
                // The previous card is cut or padded to 10 characters; an empty value gives ten
                // spaces.
                concat = concat + FitPadRight(tesseraOnline, 10) + ";";
                // The shooter name is trimmed, has ';' replaced with a space and is cut or padded
                // to 35 characters.
                concat = concat + FitPadRight(cc.Rows[i]["Tiratore"].ToString().Trim().Replace(';', ' '), 35) + ";";
                dove_sono = "Concateno i dati 6";
                concat = concat + FitPadRight(nazione.Replace(';', ' '), 3) + ";";
                dove_sono = "Concateno i dati 7";
                // Only the first character of the category is kept; an empty category becomes a
                // single space.
                concat = concat + FitPadRight(cc.Rows[i]["Categoria"].ToString().Trim().Replace(';', ' '), 1) + ";";
                dove_sono = "Concateno i dati 8";
                concat = concat + FitPadRight(qualifica, 3) + ";";
                dove_sono = "Concateno i dati 9";

                // serie_a is the last series to export and must parse as an integer. Each SerieN
                // value is zero-padded to 2, and a blank value counts as "0". With serie_a "6":
                // "24" stays "24", a blank gives "00", and "7" gives "07".
                for (int i1 = 1; i1 <= Convert.ToInt32(serie_a); i1++)
                {
                    dove_sono = "Concateno i dati " + i1.ToString();
                    concat = concat + ZeroPadLeft((cc.Rows[i]["Serie" + i1.ToString()].ToString().Trim() == "" ? "0" : cc.Rows[i]["Serie" + i1.ToString()].ToString().Trim()).Replace(';', ' '), 2) + ";";
                }

                // Series after serie_a, up to 8, are written as "00", so each line has exactly
                // eight series fields. For serie_a "6" this adds two fields; for "8" it adds none.
                for (int i2 = Convert.ToInt32(serie_a) + 1; i2 <= 8; i2++)
                {
                    concat = concat + "00;";
                }

                dove_sono = "Concateno i dati 17";
                // ZeroPadLeft pads to 3 but never cuts, so a four-digit total would widen the
                // field.
                concat = concat + ZeroPadLeft(cc.Rows[i]["TotaleQualifica"].ToString().Trim().Replace(';', ' '), 3) + ";";
                dove_sono = "Concateno i dati 18";
                // SerieA has '+' removed before padding, so "+5" becomes "05".
                concat = concat + ZeroPadLeft(cc.Rows[i]["SerieA"].ToString().Trim().Replace(';', ' ').Replace("+", ""), 2) + ";";
                dove_sono = "Concateno i dati 19";
                concat = concat + ZeroPadLeft(cc.Rows[i]["SerieF"].ToString().Trim().Replace(';', ' '), 2) + ";";
                dove_sono = "Concateno i dati 20";
                concat = concat + ZeroPadLeft(cc.Rows[i]["TotaleFinale"].ToString().Trim().Replace(';', ' '), 3) + ";";
                dove_sono = "Concateno i dati 21";
                // Nuova gestione: riempi array di max 3 colpi
                string spAll = cc.Rows[i]["SerieB"].ToString().Trim().Replace("+", "");
                if (string.IsNullOrEmpty(spAll))
                {
                    concat += "00;00;00;";
                }
                else
                {
                    // Semicolons, commas, pipes and spaces all separate shots, and empty pieces
                    // are dropped, so "3, 2" yields two values. Values after the third are not
                    // written.
                    string[] valori = spAll.Split(new[] { ';', ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] output = new string[3];
                    for (int k = 0; k < 3; k++)
                    {
                        if (k < valori.Length && !string.IsNullOrEmpty(valori[k].Trim()))
                        {
                            // PadLeft only adds zeros, so "7" becomes "07" and "10" stays "10".
                            output[k] = valori[k].Trim().PadLeft(2, '0');
                        }
                        else
                        {
                            output[k] = "00";
                        }
                    }
                    concat += string.Join(";", output) + ";";
                }

                // Gun and cartridge descriptions are cut or padded to 25 characters and calibre to
                // 2. These three fields do not have ';' replaced.
                concat = concat + FitPadRight(fucile, 25) + ";";
                concat = concat + FitPadRight(cartuccia, 25) + ";";
                concat = concat + FitPadRight(str_calibro, 2) + ";";

                // The general block writes "N". A group block writes the first character of its
                // tipofinale, or "N" when that value is blank.
                if (isGenerale == true)
                {
                    concat += "N;";
                }
                else
                {
                    string isfValue = gruppodt.Rows[0]["tipofinale"].ToString().Trim();
                    concat += (string.IsNullOrEmpty(isfValue) ? "N" : FitPadRight(isfValue.Replace(';', ' '), 1)) + ";";
                }

                // Placeholder finali
                concat = concat + string.Join(";", Enumerable.Repeat("00", 8)) + ";";

                dove_sono = "Concateno i dati 22";
                // The eight "00" fields appended just above close the record, so each line ends
                // with a separator. AppendAllText opens and closes the file for every line and
                // creates the file on first use.
                System.IO.File.AppendAllText(nomefile, concat + Environment.NewLine);
            }
        }
        /// <summary>
        /// Copies an exported text file into a new file in the result folder. In each non-blank
        /// line, field 10 is replaced with the Tessera_Precedente found for the card in that field,
        /// or left blank when none is found. All other fields are copied unchanged, each followed
        /// by ';'.
        /// </summary>
        public static void ConvertiTessera(string file)
        {
            // The result folder is created on demand, since the converted file is written there
            // rather than next to the source file.
            if (!System.IO.Directory.Exists(@"C:\GestGare25\RisFitav\"))
            {
                System.IO.Directory.CreateDirectory(@"C:\GestGare25\RisFitav\");
            }

            // The new name is the current time in "yyyy-MM-dd HH mm ss" form, then "_convertito_",
            // then the source name after the last backslash. For "dir\abc.txt" the name ends in
            // "_convertito_abc.txt". Two conversions in the same second would append to the same
            // file.
            string nomeFileNuovo = System.DateTime.Now.ToString("yyyy-MM-dd HH mm ss") + "_convertito_" + file.Split('\\')[file.Split('\\').Length - 1];

            // The file is read as UTF-8, with byte-order-mark detection enabled; 128 is the
            // reader's buffer size.
            using (FileStream fs = File.OpenRead(file))
            using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true, 128))
            {
                string linea;

                while ((linea = sr.ReadLine()) != null)
                {
                    // Blank or whitespace-only lines are skipped and not copied. Any other line
                    // needs at least 11 fields, or reading field 10 throws.
                    if (linea.Trim() == "")
                    {
                        continue;
                    }

                    string[] colonne = linea.Split(';');
                    string tessera = colonne[10];
                    System.Data.DataTable dt1;
                    // Single quotes in the card are backslash-escaped before the card goes into
                    // the SQL text. With no matching shooter, the new field is empty.
                    dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT Tessera_Precedente FROM quariza.tiratoritestata WHERE Tessera = '" + tessera.ToString().Trim().Replace("'", @"\'") + "'");
                    string tessera_online = "";
                    if (dt1.Rows.Count > 0)
                    {
                        tessera_online = dt1.Rows[0]["Tessera_Precedente"].ToString();
                    }

                    string concat = "";
                    // Fields 0 to 9 are copied unchanged.
                    for (int i = 0; i < 10; i++)
                    {
                        concat = concat + colonne[i] + ";";
                    }
                    // The looked-up previous card takes the place of field 10.
                    concat = concat + tessera_online + ";";
                    // The remaining fields from 11 onward are copied, so the line keeps its field
                    // order.
                    for (int i = 11; i < colonne.Length; i++)
                    {
                        concat = concat + colonne[i] + ";";
                    }

                    // The new line is appended to the timestamped file.
                    File.AppendAllText(@"C:\GestGare25\RisFitav\" + nomeFileNuovo, concat + Environment.NewLine);
                }
            }
        }
        /// <summary>
        /// Imports an individual result text file as a new race of the current year. It inserts a
        /// programma row, fills that row's name, specialty and dates from the first line, and then
        /// for every line inserts a header row in classifiche_importate_testata and one row per
        /// played series in classifiche_importate_riga. Field indexes follow the layout written by
        /// scrivi_classifica_txt, and exceptions reach the caller.
        /// </summary>
        public static void ImportaTXT(string file)
        {
            try
            {
                System.Data.DataTable dt1;
                // The year is the current calendar year, not the year field inside the file. Rows
                // come sorted by Gara descending, so row 0 holds the highest number.
                dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT gara FROM gestgaredb.programma WHERE anno = " + DateTime.Now.Year.ToString() + " ORDER BY Gara DESC");
                Int32 ngare = 0;
                if (dt1.Rows.Count > 0)
                    ngare = Convert.ToInt32(dt1.Rows[0]["gara"]);

                // If the highest gara this year is 12, the new race is 13; with no race yet this
                // year, it is 1.
                Int32 ngara = ngare + 1;
                string societa = "";
                Int32 SocietaImportata = 1;
                // The new row starts with an empty name and specialty. It is inserted before the
                // file is opened, so a missing file or a bad first line still leaves this row in
                // the table.
                string sqlStatement = "INSERT INTO gestgaredb.programma (Anno, Gara, Denominazione1, Specialita, SocietaImportata, GaraImportata) VALUES (" + System.DateTime.Now.Year.ToString() + ", " + ngara.ToString() + ", '', '', '" + societa.ToString().Trim().Replace("'", @"\'") + "', " + SocietaImportata.ToString() + ")";
                GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);

                using (FileStream fs = File.OpenRead(file))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true, 128))
                {
                    string linea;
                    int n = 0;

                    while ((linea = sr.ReadLine()) != null)
                    {
                        // Every line read, blank ones included, must have at least 27 fields
                        // because field 26 is read below; shorter lines throw.
                        string[] colonne = linea.Split(';');

                        string denom = colonne[2];
                        string specialita = colonne[4];
                        string data_inizio = colonne[5];
                        string data_fine = colonne[6];
                        DateTime dataInizio;
                        // An unparsable start or end date stops the import quietly at that line,
                        // and rows already inserted stay in the database. DateTime.TryParse uses
                        // the current culture.
                        bool dateIsValid = DateTime.TryParse(data_inizio, out dataInizio);
                        if (!dateIsValid)
                            return;
                        DateTime dataFine;
                        dateIsValid = DateTime.TryParse(data_fine, out dataFine);
                        if (!dateIsValid)
                            return;
                        string gruppo = colonne[7];
                        string classifica = colonne[8];
                        string pos = colonne[9];
                        string tessera2 = colonne[10];
                        string nominativo = colonne[11];
                        string categoria = colonne[13];
                        string qualifica = colonne[14];
                        // Fields 23 and 26 hold the qualification and final totals, as written by
                        // the exporter.
                        string tot_qualifica = colonne[23];
                        string tot_finale = colonne[26];

                        // Only the first line updates the new programma row; name, specialty and
                        // dates in later lines are not read for it.
                        if (n == 0)
                        {
                            sqlStatement = "update gestgaredb.programma set Denominazione1 = '" + denom.Replace("'", @"\'") + "', Specialita = '" + specialita.Replace("'", @"\'") + "', Data_Inizio = '" + dataInizio.ToString("yyyy-MM-dd") + "', Data_Fine = '" + dataFine.ToString("yyyy-MM-dd") + "' where anno = " + System.DateTime.Now.Year.ToString() + " and gara = " + ngara.ToString();
                            GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);
                        }

                        n++;

                        string tessera_import = "";
                        System.Data.DataTable dt;
                        // This reverses the exporter's lookup. The file carries
                        // Tessera_Precedente, and the local Tessera is taken from the shooter row
                        // whose Tessera_Precedente equals it; the value is blank when no shooter
                        // matches.
                        dt = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT Tessera FROM quariza.tiratoritestata WHERE Tessera_Precedente = '" + tessera2.ToString().Trim().Replace("'", @"\'") + "'");
                        if (dt.Rows.Count > 0)
                        {
                            tessera_import = dt.Rows[0]["Tessera"].ToString();
                        }

                        // NumeroSql turns group, position and totals into invariant numeric text.
                        // It throws on a blank or non-numeric value, which ends the import at this
                        // line.
                        sqlStatement = "INSERT INTO gestgaredb.classifiche_importate_testata ( Anno, Gara, Gruppo,  Classifica, Posizione, Tessera, Tiratore, Categoria, Qualifica, TotaleQualifica, TotaleFinale) VALUES (" + System.DateTime.Now.Year.ToString() + ", " + ngara.ToString() + ", " + NumeroSql(gruppo) + ", '" + classifica.ToString().Trim().Replace("'", @"\'") + "', " + NumeroSql(pos) + ", '" + tessera_import.ToString().Trim().Replace("'", @"\'") + "', '" + nominativo.ToString().Trim().Replace("'", @"\'") + "', '" + categoria.ToString().Trim().Replace("'", @"\'") + "', '" + qualifica.ToString().Trim().Replace("'", @"\'") + "', " + NumeroSql(tot_qualifica) + ", " + NumeroSql(tot_finale) + ")";
                        GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);

                        // The highest ID in the table is taken as the ID of the row just inserted.
                        // This holds only when no other insert into that table happens between the
                        // two statements.
                        dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT ID FROM gestgaredb.classifiche_importate_testata ORDER BY ID DESC limit 0,1");
                        Int32 lastid = 0;
                        if (dt1.Rows.Count > 0)
                        {
                            lastid = Convert.ToInt32(dt1.Rows[0]["ID"]);
                        }

                        Int32 ID = lastid;

                        // Serie dalla 1 alla 8
                        for (int j = 15; j <= 22; j++)
                        {
                            // Series fields 15 to 22 are read in order, and the first blank, "0"
                            // or "00" value ends the loop, so later series are not imported.
                            // Values "24", "23", "00", "25" store series 1 and 2 only.
                            string serie = colonne[j].Trim();
                            if (string.IsNullOrWhiteSpace(serie) || serie == "0" || serie == "00")
                            {
                                break;
                            }
                            // Field 15 maps to series 1 and field 22 to series 8.
                            int n2 = j - 14;

                            // The group number goes into the Classifica column of the series row.
                            sqlStatement = "INSERT INTO gestgaredb.classifiche_importate_riga (ID, Classifica, Posizione, Serie, Valore) VALUES (" + ID.ToString() + ", " + NumeroSql(gruppo) + ", " + NumeroSql(pos) + ", '" + n2.ToString() + "', " + NumeroSql(serie) + ")";
                            GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The rethrow keeps the original stack trace. Nothing is rolled back, so rows
                // inserted before the failure remain.
                throw;
            }
        }
        /// <summary>
        /// Writes the team result file: the general team ranking, then one block per team category,
        /// all in one file. Returns the path, or "" with the exception message in errore.
        /// </summary>
        public static string EsportaTXT_Squadre(int anno, int gara, bool generale, string serie_da, string serie_a, string categoria, ref string errore)
        {
            errore = "";
            try
            {
                // 1. Carica la classifica generale per ottenere TUTTE le categorie presenti
                System.Data.DataTable dtGenerale;
                // true with an empty category asks the controller for the general team ranking.
                dtGenerale = GestGareC_Controller.UserController._05_ClassificheSquadra_VS(anno, gara, true, serie_da, serie_a, "");

                System.Data.DataTable impostazioni;
                impostazioni = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.impostazioni");
                System.Data.DataTable programma;
                programma = GestGareC_Controller.UserController.EseguiQuery_VS($"select * from gestgaredb.programma where Anno = {anno} and Gara = {gara}");

                // Missing settings or race rows fall back to placeholder words in the file name,
                // as in EsportaTXT.
                string codiceSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Codice_Societa"].ToString().Trim() : "CodiceSocieta";
                string specialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "Specialita";
                string folderPath = @"C:\Gestgare25\RisFitav";

                if (!System.IO.Directory.Exists(folderPath))
                    System.IO.Directory.CreateDirectory(folderPath);

                // Genero e scrivo il singolo file GENERALE
                string nomeFile = string.Format("{0}{1}{2}RT25.txt", codiceSocieta, specialita, gara);
                // The naming rule is the same as for the individual file, with "RT25.txt" as the
                // suffix; for example, "AB12FO7RT25.txt".
                string percorsoFile = System.IO.Path.Combine(folderPath, nomeFile);
                // Deleted first because every block write appends.
                if (System.IO.File.Exists(percorsoFile))
                    System.IO.File.Delete(percorsoFile);

                System.Data.DataTable emptyGruppoDT = new System.Data.DataTable();
                // The writer edits dtGenerale in place. It copies team, category and position from
                // each summary row onto the members above it and then removes the summary rows.
                // The category scan below therefore reads the members' propagated categories.
                scrivi_classifica_squadre_txt(dtGenerale, percorsoFile, anno, gara, emptyGruppoDT, impostazioni, programma, true, serie_a);

                // 2. Isola univocamente le categorie trovate
                List<string> categorieUniche = new List<string>();
                // Categories are kept in first-seen order, without blanks or duplicates. The
                // comparison is exact, so "a" and "A" count as two categories.
                foreach (System.Data.DataRow row in dtGenerale.Rows)
                {
                    string cat = row["Categoria_Squadra"].ToString().Trim();
                    if (!string.IsNullOrEmpty(cat) && !categorieUniche.Contains(cat))
                    {
                        categorieUniche.Add(cat);
                    }
                }
                // Numeric codes sort by value, and other codes follow them in first-seen order
                // because OrderBy is stable. For example, "B", "2", "10", "A" becomes "2", "10",
                // "B", "A".
                categorieUniche = categorieUniche.OrderBy(cat => {
                    int val;
                    return int.TryParse(cat, out val) ? val : int.MaxValue;
                }).ToList();

                // 3. Ciclo sulle categorie per ciascuna genera la classifica con TUTTE le squadre di quella categoria
                foreach (string cat in categorieUniche)
                {
                    // Richiesta corretta alla Business Logic (passando la categoria specifica)
                    System.Data.DataTable dtCat = GestGareC_Controller.UserController._05_ClassificheSquadra_VS(anno, gara, false, serie_da, serie_a, cat);

                    // One-row table shaped like a gruppi row, so the writer uses the category code
                    // as the group field and "Categoria Squadra <code>" as the description.
                    System.Data.DataTable gruppoCat = new System.Data.DataTable();
                    gruppoCat.Columns.Add("Gruppo");
                    gruppoCat.Columns.Add("Descrizione");
                    gruppoCat.Rows.Add(cat, "Categoria Squadra " + cat);

                    // Genera un file temporaneo e ne accoda le righe al file principale
                    scrivi_classifica_squadre_txt(dtCat, "__tmp_categoria.txt", anno, gara, gruppoCat, impostazioni, programma, false, serie_a);
                    // Each category block goes through a temporary file in the current working
                    // directory. Its lines are copied to the result file and the temporary file is
                    // deleted afterwards, so the next category starts from an empty temporary
                    // file.
                    string[] righeCategoria = System.IO.File.ReadAllLines("__tmp_categoria.txt");
                    for (int i = 0; i < righeCategoria.Length; i++)
                    {
                        System.IO.File.AppendAllText(percorsoFile, righeCategoria[i] + Environment.NewLine);
                    }
                    System.IO.File.Delete("__tmp_categoria.txt"); // Pulizia del file temp
                }

                // The path is returned once the general block and every category block have been
                // appended.
                return percorsoFile;
            }
            catch (Exception e)
            {
                // No progress marker is added here, since the team writer does not set dove_sono.
                errore = "Error " + e.Message;
                return "";
            }
        }
        /// <summary>
        /// Writes team ranking rows to nomefile, one line per shooter, in two passes. The first
        /// pass hands team, team category and position from each summary row (blank Nominativo,
        /// non-empty Squadra) to the shooter rows directly above it, then removes the summary rows
        /// from cc, which the caller sees. The second pass turns each remaining row into a line.
        /// Exceptions propagate to the caller.
        /// </summary>
        public static void scrivi_classifica_squadre_txt(System.Data.DataTable cc, string nomefile, int anno, int gara, System.Data.DataTable gruppodt, System.Data.DataTable impostazioni, System.Data.DataTable programma, bool isGenerale, string serie_a)
        {
            string gruppo = "";
            string descrizione = "";

            // As in the individual writer, the general block uses group "0", and a category block
            // reads Gruppo and Descrizione from the first row of gruppodt.
            if (isGenerale)
            {
                gruppo = "0";
                descrizione = "GENERALE";
            }
            else
            {
                gruppo = gruppodt.Rows[0]["Gruppo"].ToString().Trim();
                descrizione = gruppodt.Rows[0]["Descrizione"].ToString().Trim();
            }

            System.Data.DataTable dt_iscr;
            // Registrations are read once per call and searched in memory for each row in the
            // second pass.
            dt_iscr = GestGareC_Controller.UserController.EseguiQuery_VS($"Select * from gestgaredb.iscrizioni  where Anno = {anno} and Gara = {gara} order by Progressivo, Reiscrizione");

            // Creiamo la lista dove salveremo gli elenchi (padri) da rimuovere alla fine
            List<int> elencoDaRimuovere = new List<int>();

            // Example: rows A, B, summary X (position 1), C, D, summary Y (position 2). A and B
            // get team X and position 1, C and D get team Y and position 2, and both summary rows
            // are marked for removal.
            for (int i = 0; i < cc.Rows.Count; i++)
            {
                string currentNominativo = cc.Rows[i]["Nominativo"].ToString().Trim();
                string currentSquadra = cc.Rows[i]["Squadra"].ToString().Trim();
                string currentCatSquadra = cc.Rows[i]["Categoria_Squadra"].ToString().Trim();

                // Controllo sulla riga di riepilogo squadra (Nominativo vuoto)
                if (string.IsNullOrWhiteSpace(currentNominativo) && !string.IsNullOrEmpty(currentSquadra))
                {
                    // Team and team category are taken from the summary row itself and copied onto
                    // each of its members.
                    string squadraCorrente = currentSquadra;
                    string catSquadraCorrente = currentCatSquadra;

                    // Scendiamo a ritroso e propaghiamo il nome dell'elenco alle tiratrici
                    for (int k = i - 1; k >= 0; k--)
                    {
                        // The backward walk reads each earlier row's name to find where this
                        // team's members begin.
                        string tiratriceNominativo = cc.Rows[k]["Nominativo"].ToString().Trim();
                        // The walk stops at the first row with a blank name, which is the previous
                        // team's summary, so each summary reaches only its own members. A summary
                        // at index 0 walks nothing.
                        if (string.IsNullOrWhiteSpace(tiratriceNominativo))
                        {
                            break;
                        }
                        cc.Rows[k]["Squadra"] = squadraCorrente;
                        cc.Rows[k]["Categoria_Squadra"] = catSquadraCorrente;
                        // The position is copied as the raw cell value, so the members keep the
                        // summary row's value type.
                        cc.Rows[k]["Posizione"] = cc.Rows[i]["Posizione"];
                    }

                    // Salviamo l'indice della riga di riepilogo della squadra
                    elencoDaRimuovere.Add(i);
                }
            }

            // Cancelliamo definitivamente le righe "Elenco" partendo dalla fine
            foreach (int index in elencoDaRimuovere.OrderByDescending(x => x))
            {
                // Removing from the highest index down keeps the lower indexes valid; removing
                // upward would shift rows and delete the wrong ones.
                cc.Rows.RemoveAt(index);
            }

            // After removal, the remaining rows are the shooters plus any blank-name rows without
            // a team, and those are written too.
            for (int x = 0; x < cc.Rows.Count; x++)
            {
                string fucile = ""; string id_fucile = "";
                string nazione = "";
                string cartuccia = ""; string id_cartuccia = "";
                string calibro = "";

                for (int j = 0; j < dt_iscr.Rows.Count; j++)
                {
                    // Same registration match as the individual writer: the first row with equal
                    // trimmed Progressivo and Reiscrizione. Without a match, equipment, calibre
                    // and nation stay blank.
                    if (dt_iscr.Rows[j]["Progressivo"].ToString().Trim() == cc.Rows[x]["Progressivo"].ToString().Trim() &&
                        dt_iscr.Rows[j]["Reiscrizione"].ToString().Trim() == cc.Rows[x]["Reiscrizione"].ToString().Trim())
                    {
                        nazione = dt_iscr.Rows[j]["Nazione"].ToString().Trim();
                        id_fucile = dt_iscr.Rows[j]["Fucile"].ToString().Trim();
                        if (id_fucile != "")
                        {
                            System.Data.DataTable fuc = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT descrizione FROM gestgaredb.TabFucili WHERE Codice='{id_fucile}'");
                            if (fuc.Rows.Count > 0) fucile = fuc.Rows[0][0].ToString().Trim();
                        }

                        id_cartuccia = dt_iscr.Rows[j]["Cartucce"].ToString().Trim();
                        if (id_cartuccia != "")
                        {
                            System.Data.DataTable cart = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT descrizione FROM gestgaredb.TabCartucce WHERE Codice='{id_cartuccia}'");
                            if (cart.Rows.Count > 0) cartuccia = cart.Rows[0][0].ToString().Trim();
                        }

                        calibro = dt_iscr.Rows[j]["Calibro"].ToString().Trim();
                        break;
                    }
                }

                string tessera = cc.Rows[x]["Tessera"].ToString().Trim();
                string tesseraOnline = "";
                string qualifica1 = cc.Rows[x]["Qualifica"].ToString().Trim();
                string qualifica = "";
                string specialita = programma.Rows[0]["Specialita"].ToString().Trim();

                // An empty card is not collected or reported here; the previous-card field is
                // simply left blank.
                if (!string.IsNullOrWhiteSpace(tessera))
                {
                    System.Data.DataTable dt1 = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT Tessera_Precedente FROM quariza.TiratoriTestata WHERE Tessera='{tessera}'");
                    if (dt1.Rows.Count > 0) tesseraOnline = dt1.Rows[0]["Tessera_Precedente"].ToString().Trim();
                }

                // "SG" is replaced in the same way as in the individual writer, blank when no
                // per-specialty row exists.
                if (cc.Rows[x]["Qualifica"].ToString().Trim() == "SG")
                {
                    System.Data.DataTable dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT Qualifica FROM quariza.tiratoririga WHERE Tessera='" + tessera.ToString().Trim() + "' and Specialita = '" + specialita.ToString().Trim() + "'");
                    if (dt1.Rows.Count > 0) qualifica = dt1.Rows[0]["Qualifica"].ToString().Trim();
                }
                else
                {
                    qualifica = qualifica1;
                }

                // COSTRUZIONE DELLA RIGA FINALE
                string concat;
                // Team field layout by index: 0 to 8 as in the individual file, 9 position, 10
                // team category, 11 team, 12 previous card, 13 name, 14 nation, 15 category, 16
                // qualification, 17 to 24 series, 25 total, 26 to 28 shoot-off, 29 gun, 30
                // cartridge, 31 calibre. ImportaTXT_Squadre reads fields by these indexes.
                concat = FitPadRightWidth(anno.ToString().Trim(), 4) + ";" +
                        ZeroPadLeftWidth(gara.ToString(), 4) + ";";

                concat = concat + FitPadRightWidth(programma.Rows[0]["Denominazione1"].ToString().Trim().Replace(';', ' '), 40) + ";";
                concat = concat + FitPadRightWidth(impostazioni.Rows[0]["Codice_Societa"].ToString().Trim(), 4) + ";";
                concat = concat + FitPadRightWidth(programma.Rows[0]["Specialita"].ToString().Trim().Replace(';', ' '), 2) + ";";
                concat = concat + programma.Rows[0]["Data_Inizio"].ToString().Trim().Replace(';', ' ').Substring(0, 10) + ";";
                concat = concat + programma.Rows[0]["Data_Fine"].ToString().Trim().Replace(';', ' ').Substring(0, 10) + ";";
                concat = concat + FitPadRightWidth(gruppo.Replace(';', ' '), 3) + ";";
                concat = concat + FitPadRightWidth(descrizione.Trim().Replace(';', ' '), 30) + ";";
                // The position comes from the propagated Posizione, so every member of a team
                // shares its team's place: position 2 gives "0002" on each of them.
                concat = concat + ZeroPadLeftWidth(cc.Rows[x]["Posizione"].ToString().Trim(), 4) + ";";
                // The team category keeps its first character only.
                concat = concat + FitPadRightWidth(cc.Rows[x]["Categoria_Squadra"].ToString().Trim().Replace(';', ' '), 1) + ";";
                // The team name is cut or padded to 15 characters.
                concat = concat + FitPadRightWidth(cc.Rows[x]["Squadra"].ToString().Trim().Replace(';', ' '), 15) + ";";
                concat = concat + FitPadRightWidth(tesseraOnline, 10) + ";";
                concat = concat + FitPadRightWidth(cc.Rows[x]["Nominativo"].ToString().Trim().Replace(';', ' '), 35) + ";";
                concat = concat + FitPadRightWidth(nazione.Replace(';', ' '), 3) + ";";
                concat = concat + FitPadRightWidth(cc.Rows[x]["Categoria"].ToString().Trim().Replace(';', ' '), 1) + ";";
                concat = concat + FitPadRightWidth(qualifica, 3) + ";";

                // Series up to serie_a are zero-padded to 2, with blank values written as "00";
                // the loop below then pads to eight fields.
                for (int i1 = 1; i1 <= Convert.ToInt32(serie_a); i1++)
                {
                    concat = concat + ZeroPadLeftWidth((cc.Rows[x]["Serie" + i1.ToString()].ToString().Trim() == "" ? "0" : cc.Rows[x]["Serie" + i1.ToString()].ToString().Trim()).Replace(';', ' '), 2) + ";";
                }

                for (int i2 = Convert.ToInt32(serie_a) + 1; i2 <= 8; i2++)
                {
                    concat = concat + "00;";
                }

                // There is a single Totale field, padded to 3 digits but never cut.
                concat = concat + ZeroPadLeftWidth(cc.Rows[x]["Totale"].ToString().Trim().Replace(';', ' '), 3) + ";";

                // The shoot-off is read from column Sp and written as three fields, like SerieB in
                // the individual file; "+1 +0" gives "01;00;00;".
                string spAll = cc.Rows[x]["Sp"].ToString().Trim().Replace("+", "");
                if (string.IsNullOrEmpty(spAll))
                {
                    concat += "00;00;00;";
                }
                else
                {
                    string[] valori = spAll.Split(new[] { ';', ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] output = new string[3];
                    for (int k = 0; k < 3; k++)
                    {
                        if (k < valori.Length && !string.IsNullOrEmpty(valori[k].Trim()))
                        {
                            output[k] = valori[k].Trim().PadLeft(2, '0');
                        }
                        else
                        {
                            output[k] = "00"; // Colpi mancanti = 00
                        }
                    }
                    concat += string.Join(";", output) + ";";
                }
                concat = concat + FitPadRightWidth(fucile, 25) + ";";
                concat = concat + FitPadRightWidth(cartuccia, 25) + ";";
                concat = concat + FitPadRightWidth(calibro, 2) + ";";

                // The record ends after the calibre, with no final-type or zero fields, so it has
                // 32 fields plus a trailing separator.
                System.IO.File.AppendAllText(nomefile, concat + Environment.NewLine);
            }
        }
        /// <summary>
        /// Imports a team result text file as a new race of the current year. It works like
        /// ImportaTXT but uses the team layout: header rows, including team and team category, go
        /// into classifiche_squadra_importate_testata, and series rows go into
        /// classifiche_squadra_importate_riga. Exceptions reach the caller.
        /// </summary>
        public static void ImportaTXT_Squadre(string file)
        {
            try
            {
                System.Data.DataTable dt1;
                // The new race number is the highest gara of the current year plus 1, or 1 when
                // none exists.
                dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT gara FROM gestgaredb.programma WHERE anno = " + DateTime.Now.Year.ToString() + " ORDER BY Gara DESC");
                Int32 ngare = 0;
                if (dt1.Rows.Count > 0)
                    ngare = Convert.ToInt32(dt1.Rows[0]["gara"]);

                Int32 ngara = ngare + 1;
                string societa = "";
                Int32 SocietaImportata = 1;
                // As in ImportaTXT, the programma row is inserted before the file is read and
                // stays even if reading fails.
                string sqlStatement = "INSERT INTO gestgaredb.programma (Anno, Gara, Denominazione1, Specialita, SocietaImportata, GaraImportata) VALUES (" + System.DateTime.Now.Year.ToString() + ", " + ngara.ToString() + ", '', '', '" + societa.ToString().Trim().Replace("'", @"\'") + "', " + SocietaImportata.ToString() + ")";
                GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);

                using (FileStream fs = File.OpenRead(file))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true, 128))
                {
                    string linea;
                    int n = 0;

                    while ((linea = sr.ReadLine()) != null)
                    {
                        // Every line read must have at least 26 fields, since field 25 is the last
                        // one read.
                        string[] colonne = linea.Split(';');

                        string denom = colonne[2];
                        string specialita = colonne[4];
                        string data_inizio = colonne[5];
                        string data_fine = colonne[6];
                        DateTime dataInizio;
                        bool dateIsValid = DateTime.TryParse(data_inizio, out dataInizio);
                        // An unparsable start date ends the import at this line, and earlier rows
                        // stay in the database.
                        if (!dateIsValid) return;
                        DateTime dataFine;
                        dateIsValid = DateTime.TryParse(data_fine, out dataFine);
                        string gruppo = colonne[7];
                        string classifica = colonne[8];
                        string pos = colonne[9];
                        // Fields 10 and 11 hold the team category and team, and field 12 holds the
                        // previous card.
                        string cat_squadra = colonne[10];
                        string squadra = colonne[11];
                        string tessera2 = colonne[12];
                        string tiratore = colonne[13];
                        string categoria = colonne[15];
                        string qualifica = colonne[16];
                        // colonne 17-24: serie 1-8
                        string tot_finale = colonne[25];

                        // Only the first line sets the name, specialty and dates of the new
                        // programma row.
                        if (n == 0)
                        {
                            sqlStatement = "update gestgaredb.programma set Denominazione1 = '" + denom.Replace("'", @"\'") + "', Specialita = '" + specialita.Replace("'", @"\'") + "', Data_Inizio = '" + dataInizio.ToString("yyyy-MM-dd") + "', Data_Fine = '" + dataFine.ToString("yyyy-MM-dd") + "' where anno = " + System.DateTime.Now.Year.ToString() + " and gara = " + ngara.ToString();
                            GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);
                        }

                        n++;

                        string tessera_import = "";
                        System.Data.DataTable dt;
                        // Reverse card lookup, as in ImportaTXT: the local Tessera is taken from
                        // the shooter whose Tessera_Precedente equals the file's value.
                        dt = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT Tessera FROM quariza.tiratoritestata WHERE Tessera_Precedente = '" + tessera2.ToString().Trim().Replace("'", @"\'") + "'");
                        if (dt.Rows.Count > 0)
                        {
                            tessera_import = dt.Rows[0]["Tessera"].ToString();
                        }

                        // Group, position and total go through NumeroSql, which throws on blank or
                        // non-numeric text and ends the import at that line.
                        sqlStatement = $"INSERT INTO gestgaredb.classifiche_squadra_importate_testata ( Anno, Gara, Gruppo,  Classifica, Posizione, Squadra, Tessera, Tiratore, Categoria, Qualifica, TotaleQualifica, TotaleFinale, CategoriaSquadra) VALUES ({System.DateTime.Now.Year}, {ngara}, {NumeroSql(gruppo)}, '{classifica.ToString().Trim().Replace("'", @"\'")}', {NumeroSql(pos)}, '{squadra.Trim().Replace("'", @"\'")}', '{tessera_import.ToString().Trim().Replace("'", @"\'")}', '{tiratore.ToString().Trim().Replace("'", @"\'")}', '{categoria.ToString().Trim().Replace("'", @"\'")}', '{qualifica.Trim().Replace("'", @"\'")}', {NumeroSql(tot_finale)}, {NumeroSql(tot_finale)}, '{cat_squadra.ToString().Trim().Replace("'", @"\'")}')";
                        GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);

                        // The highest ID is taken as the row just inserted, which holds only when
                        // no other insert into that table happens in between.
                        dt1 = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT ID FROM gestgaredb.classifiche_squadra_importate_testata ORDER BY ID DESC limit 0,1");
                        Int32 lastid = 0;
                        if (dt1.Rows.Count > 0)
                        {
                            lastid = Convert.ToInt32(dt1.Rows[0]["ID"]);
                        }

                        Int32 ID = lastid;

                        // Fields 17 to 24 map to series 1 to 8, and the first blank, "0" or "00"
                        // value stops the loop.
                        for (int x = 17; x <= 24; x++)
                        {
                            string serie = colonne[x].Trim();
                            if (string.IsNullOrWhiteSpace(serie) || serie == "0" || serie == "00")
                            {
                                break;
                            }
                            int n2 = x - 16;

                            sqlStatement = "INSERT INTO gestgaredb.classifiche_squadra_importate_riga (ID, Classifica, Posizione, Serie, Valore) VALUES (" + ID.ToString() + ", " + NumeroSql(gruppo) + ", " + NumeroSql(pos) + ", '" + n2.ToString() + "', " + NumeroSql(serie) + ")";
                            GestGareC_Controller.UserController.EseguiQuery_VS(sqlStatement);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrown with its original stack trace; rows already inserted remain.
                throw;
            }
        }
        /// <summary>
        /// Builds the individual HTML rankings: a combined page with the general table followed by
        /// one table per group, a separate page for the general ranking and for each group, and
        /// finally the menu page. Returns the combined page path, or "" with the message in errore.
        /// </summary>
        public static string EsportaHTML(int anno, int gara, string serie_da, string serie_a, int limite, string squadra, ref string errore)
        {
            errore = "";
            try
            {
                System.Text.StringBuilder htmlContent = new System.Text.StringBuilder();

                // 1. Recupero Dati
                System.Data.DataTable dt;
                // Same controller call as in EsportaTXT, so the HTML and text general rankings
                // contain the same rows.
                dt = GestGareC_Controller.UserController._05_Classifica_VS(anno, gara, 0, serie_da, serie_a, limite, squadra, false, "T", true, -1);

                System.Data.DataTable impostazioni;
                impostazioni = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT * FROM gestgaredb.impostazioni");
                System.Data.DataTable programma;
                programma = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT * FROM gestgaredb.programma WHERE Anno = {anno} AND Gara = {gara}");
                System.Data.DataTable specialitaTable;
                // The whole specialty table is read once and then searched in memory by code.
                specialitaTable = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.tabspecialita");

                string codiceSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Codice_Societa"].ToString().Trim() : "CodiceSocieta";
                string codspecialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "";
                string descrizioneSpecialita = "Specialita";

                // Cerco la descrizione partendo dal codice trovato nel programma
                if (specialitaTable.Rows.Count > 0 && !string.IsNullOrEmpty(codspecialita))
                {
                    // DataTable.Select filter text, with the code placed between single quotes
                    // unchanged.
                    DataRow[] row = specialitaTable.Select("Codice = '" + codspecialita + "'");
                    if (row.Length > 0)
                    {
                        descrizioneSpecialita = row[0]["Descrizione"].ToString().Trim();
                    }
                }

                string denominazione = programma.Rows.Count > 0 ? programma.Rows[0]["Denominazione1"].ToString().Trim() : "Denominazione Gara";
                // Takes the first 10 characters of the stored value's text, and throws if the text
                // is shorter. The fallback text is used only when the race row is missing.
                string dataInizio = programma.Rows.Count > 0 ? programma.Rows[0]["Data_Inizio"].ToString().Substring(0, 10) : "01/01/2025";
                string dataFine = programma.Rows.Count > 0 ? programma.Rows[0]["Data_Fine"].ToString().Substring(0, 10) : "01/01/2025";

                string localita = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Localita"].ToString().Trim() : "Localita";

                // Salvataggio nella cartella delle pagine HTML
                string nomeFile = string.Format("TUTTE_LE_CLASSIFICHE_INDIVIDUALI_UNITE_GARA_{0}.html", gara);
                // HTML pages share one folder with the menu, and the menu lists what it finds
                // there.
                string folderPath = @"C:\Gestgare25\PagineHTML";

                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                string percorsoFile = System.IO.Path.Combine(folderPath, nomeFile);
                // The page is deleted first and later written in one WriteAllText call.
                if (System.IO.File.Exists(percorsoFile))
                {
                    System.IO.File.Delete(percorsoFile);
                }

                // 4. GENERAZIONE HTML
                htmlContent.AppendLine("<html><head><meta charset='UTF-8'><style>");
                // Shared style: collapsed borders, full-width centred tables, and a blue title
                // cell framed by a red border.
                htmlContent.AppendLine("body{font-family:sans-serif;}table{border-collapse:collapse;width:100%;}th,td{border:1px solid #ccc;padding:5px;text-align:left;}");
                // Stili per l'intestazione
                htmlContent.AppendLine("table.denominazione td { background-color: blue; color: white; padding: 10px; text-align: center; }");
                htmlContent.AppendLine("table { margin-left: auto; margin-right: auto; }");
                htmlContent.AppendLine("div.container { display: inline-block; text-align: center; margin-bottom: 20px; }");
                htmlContent.AppendLine("</style></head><body>");

                // --- NUOVA INTESTAZIONE (RIGA UNICA CON FORMATTAZIONE) ---
                htmlContent.AppendLine("<div style='text-align:center; margin-bottom: 20px;'>");
                htmlContent.AppendLine("<div class='container'>");
                htmlContent.AppendLine("<table class='denominazione' style='border: 5px solid red;'>");
                htmlContent.AppendLine("<tr>");
                htmlContent.AppendLine("<td>" + denominazione + "</td>");
                htmlContent.AppendLine("</tr>");
                htmlContent.AppendLine("</table>");
                htmlContent.AppendLine("<div style='display: flex; justify-content: space-between; align-items: center; margin-bottom: 20px;'>");
                htmlContent.AppendLine("<p style='margin: 0; text-align: left; padding-right: 10px;'>" + localita + "</p>"); // Sinistra
                htmlContent.AppendLine("<div style='flex-grow: 1; text-align: center;'>"); // Contenitore per le date
                // When the two 10-character texts are equal, one "Data Gara" line is shown;
                // otherwise both start and end dates are shown.
                if (dataInizio == dataFine)
                {
                    htmlContent.AppendLine("<p style='margin: 0;'>Data Gara: " + dataInizio + "</p>");
                }
                else
                {
                    htmlContent.AppendLine("<p style='margin: 0;'>Data Inizio: " + dataInizio + " - Data Fine: " + dataFine + "</p>");
                }
                htmlContent.AppendLine("</div>");
                htmlContent.AppendLine("<p style='margin: 0; text-align: right; padding-left: 10px;'>" + descrizioneSpecialita + "</p>"); // Destra
                htmlContent.AppendLine("</div>");

                htmlContent.AppendLine("<div style='text-align:center;'>"); // Contenitore per il titolo della classifica
                htmlContent.AppendLine("<h2>*** Classifica Generale *** Finale ***</h2>");
                htmlContent.AppendLine("</div>");
                htmlContent.AppendLine("<table>");

                // A null gruppodt makes the table use the single SF column instead of the ISSF
                // step columns.
                scrivi_classifica_html(dt, htmlContent, anno, gara, null, impostazioni, programma, true, serie_a);
                htmlContent.AppendLine("</table>");

                // Genera classifica generale singola
                string htmlGenFile = string.Format("Classifica_Individuale_Generale_Gara_{0}.html", gara);
                // The general ranking also gets its own standalone page with the same rows.
                EsportaClassificaSingolaHTML(dt, "Classifica Generale Finale", anno, gara, null, impostazioni, programma, true, serie_a, htmlGenFile);

                System.Data.DataTable dt_gruppi;
                dt_gruppi = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT * FROM gestgaredb.gruppi WHERE Anno = {anno} AND Gara = {gara} ORDER BY Gruppo");
                // Genera classifiche dei Gruppi divise in tabelle indipendenti
                for (int i = 0; i < dt_gruppi.Rows.Count; i++)
                {
                    string gruppoId = dt_gruppi.Rows[i]["Gruppo"].ToString().Trim();
                    System.Data.DataTable dt_gruppi_esegui;
                    // Re-reads this group's own row, which supplies its description and its
                    // tipofinale to the table writer.
                    dt_gruppi_esegui = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT * FROM gestgaredb.gruppi WHERE Anno = {anno} AND Gara = {gara} AND Gruppo = {gruppoId}");

                    System.Data.DataTable dt_gruppi_dati;
                    // Same controller call with this group number; a non-numeric Gruppo throws.
                    dt_gruppi_dati = GestGareC_Controller.UserController._05_Classifica_VS(anno, gara, Convert.ToInt32(gruppoId), serie_da, serie_a, limite, squadra, false, "T", true, -1);

                    // A group with no row here throws, and the whole export ends in the catch;
                    // pages already written stay in place.
                    string descGruppo = dt_gruppi_esegui.Rows[0]["Descrizione"].ToString().Trim();

                    // Esporta singola pagina HTML del gruppo
                    string htmlGrupFile = $"Classifica_Individuale_{gruppoId}_{descGruppo.Replace(" ", "_")}_Gara_{gara}.html";
                    // Spaces in the description become underscores: group 2 "Over 60" in gara 5
                    // gives "Classifica_Individuale_2_Over_60_Gara_5.html".
                    EsportaClassificaSingolaHTML(dt_gruppi_dati, $"*** Classifica Gruppo: {descGruppo} ***", anno, gara, dt_gruppi_esegui, impostazioni, programma, false, serie_a, htmlGrupFile);

                    // Each group gets its own heading and table in the combined page, after the
                    // general table.
                    htmlContent.AppendLine("<div style='text-align:center; margin-top:30px;'>");
                    htmlContent.AppendLine($"<h2>*** Classifica Gruppo: {descGruppo} ***</h2>");
                    htmlContent.AppendLine("</div>");
                    htmlContent.AppendLine("<table>");
                    scrivi_classifica_html(dt_gruppi_dati, htmlContent, anno, gara, dt_gruppi_esegui, impostazioni, programma, false, serie_a);
                    htmlContent.AppendLine("</table>");
                }

                htmlContent.AppendLine("</body></html>");

                // The combined page is written before the menu is rebuilt, so the menu's folder
                // scan finds it.
                System.IO.File.WriteAllText(percorsoFile, htmlContent.ToString(), Encoding.UTF8);

                // Rigenero sempre il file statico che contiene i link a tutte le pagine in C:\GestGare25\PagineHTML
                AggiornaMenuClassifiche(anno, gara);

                // The returned path points to the combined page, not to the menu.
                return percorsoFile;
            }
            catch (Exception e)
            {
                // Any failure, including one while writing a group page, leaves an empty return
                // and the message in errore.
                errore = "Errore: " + e.Message;
                return "";
            }
        }
        /// <summary>
        /// Writes one ranking as a standalone page, with the same header layout as the combined
        /// page and the given title. It writes into the HTML folder that EsportaHTML creates and
        /// overwrites any file of the same name.
        /// </summary>
        private static void EsportaClassificaSingolaHTML(System.Data.DataTable classifica, string titolo, int anno, int gara, System.Data.DataTable gruppoDT, System.Data.DataTable impostazioni, System.Data.DataTable programma, bool isGenerale, string serie_a, string nomeFile)
        {
            // Costruisco intestazioni specifiche pagina HTML (con denominazione in EMPHASIS)
            System.Text.StringBuilder htmlPage = new System.Text.StringBuilder();

            // Falls back to placeholder text when the race or settings row is missing; the dates
            // need at least 10 characters.
            string denominazione = programma.Rows.Count > 0 ? programma.Rows[0]["Denominazione1"].ToString().Trim() : "Denominazione Gara";
            string dataInizio = programma.Rows.Count > 0 ? programma.Rows[0]["Data_Inizio"].ToString().Substring(0, 10) : "01/01/2025";
            string dataFine = programma.Rows.Count > 0 ? programma.Rows[0]["Data_Fine"].ToString().Substring(0, 10) : "01/01/2025";
            string localita = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Localita"].ToString().Trim() : "Localita";
            string specialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "";

            // Recupera la descrizione della specialità dalla tabella tabspecialita del database
            string descrizioneSpecialita = "Specialita";
            // The specialty table is queried again for every page written.
            System.Data.DataTable specialitaTable = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT * FROM gestgaredb.tabspecialita");
            if (specialitaTable.Rows.Count > 0 && !string.IsNullOrEmpty(specialita))
            {
                DataRow[] row = specialitaTable.Select("Codice = '" + specialita + "'");
                if (row.Length > 0)
                    descrizioneSpecialita = row[0]["Descrizione"].ToString().Trim();
            }

            htmlPage.AppendLine("<html><head><meta charset='UTF-8'><style>");
            htmlPage.AppendLine("body{font-family:sans-serif;}table{border-collapse:collapse;width:100%;}th,td{border:1px solid #ccc;padding:5px;text-align:left;}");
            htmlPage.AppendLine("table.denominazione td { background-color: blue; color: white; padding: 10px; text-align: center; }");
            htmlPage.AppendLine("table { margin-left: auto; margin-right: auto; }");
            htmlPage.AppendLine("div.container { display: inline-block; text-align: center; margin-bottom: 20px; }");
            htmlPage.AppendLine("</style></head><body>");

            htmlPage.AppendLine("<div style='text-align:center; margin-bottom: 20px;'>");
            htmlPage.AppendLine("<div class='container'>");
            htmlPage.AppendLine("<table class='denominazione' style='border: 5px solid red;'>");
            htmlPage.AppendLine("<tr>");
            htmlPage.AppendLine("<td>" + denominazione + "</td>");
            htmlPage.AppendLine("</tr>");
            htmlPage.AppendLine("</table>");

            htmlPage.AppendLine("<div style='display: flex; justify-content: space-between; align-items: center; margin-bottom: 20px;'>");
            htmlPage.AppendLine("<p style='margin: 0; text-align: left; padding-right: 10px;'>" + localita + "</p>"); // Sinistra
            htmlPage.AppendLine("<div style='flex-grow: 1; text-align: center;'>"); // Contenitore per le date
            // Same date rule as the combined page: equal texts show a single race date.
            if (dataInizio == dataFine)
                htmlPage.AppendLine("<p style='margin: 0;'>Data Gara: " + dataInizio + "</p>");
            else
                htmlPage.AppendLine("<p style='margin: 0;'>Data Inizio: " + dataInizio + " - Data Fine: " + dataFine + "</p>");
            htmlPage.AppendLine("</div>");
            htmlPage.AppendLine("<p style='margin: 0; text-align: right; padding-left: 10px;'>" + descrizioneSpecialita + "</p>"); // Destra
            htmlPage.AppendLine("</div>");

            htmlPage.AppendLine("<div style='text-align:center;'>"); // Contenitore per il titolo della classifica
            htmlPage.AppendLine($"<h2>{titolo}</h2>");
            htmlPage.AppendLine("</div>");
            htmlPage.AppendLine("<table>");

            // gruppoDT decides between the ISSF step columns and the SF column, as on the combined
            // page.
            scrivi_classifica_html(classifica, htmlPage, anno, gara, gruppoDT, impostazioni, programma, isGenerale, serie_a);
            htmlPage.AppendLine("</table>");
            htmlPage.AppendLine("</body></html>");

            string percorsoFile = System.IO.Path.Combine(@"C:\Gestgare25\PagineHTML", nomeFile);
            System.IO.File.WriteAllText(percorsoFile, htmlPage.ToString(), Encoding.UTF8);
        }
        /// <summary>
        /// Appends a thead and a tbody with one row per row of cc to html; the caller writes the
        /// surrounding table tags. The displayed cells come from Tiratore, Categoria, Qualifica,
        /// Tessera, the Serie columns, TotaleQualifica, SerieA, SerieF or the ISSF steps,
        /// TotaleFinale and SerieB.
        /// </summary>
        public static void scrivi_classifica_html(System.Data.DataTable cc, System.Text.StringBuilder html, int anno, int gara, System.Data.DataTable gruppodt, System.Data.DataTable impostazioni, System.Data.DataTable programma, bool isGenerale, string serie_a)
        {
            string gruppo = isGenerale ? "0" : gruppodt.Rows[0]["Gruppo"].ToString().Trim();
            string descrizione = isGenerale ? "GENERALE INDIVIDUALE" : gruppodt.Rows[0]["Descrizione"].ToString().Trim();

            System.Data.DataTable dt_iscr;
            dt_iscr = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT * FROM gestgaredb.iscrizioni WHERE Anno = {anno} AND Gara = {gara} ORDER BY Progressivo, Reiscrizione");

            // Intestazione HTML Tabella
            html.AppendLine("<thead><tr>");
            html.AppendLine("<th>Pos</th><th>Nominativo</th><th>Categoria</th><th>Qualifica</th><th>Tessera</th>");
            for (int i = 1; i <= 8; i++) html.AppendLine($"<th>S{i}</th>");
            html.AppendLine("<th>Tot Q</th><th>Sh-In</th>");
            // ISSF step columns appear only for a group whose first gruppodt row has tipofinale
            // "I". The general ranking (null gruppodt) and other groups show one SF column, and
            // the same test in each row keeps the cells aligned with the headers.
            if (gruppodt != null && gruppodt.Rows.Count > 0 && gruppodt.Rows[0]["tipofinale"].ToString().Trim() == "I")
            {
                html.AppendLine("<th>ISSF Step 1</th>");
                html.AppendLine("<th>ISSF Step 2</th>");
                html.AppendLine("<th>ISSF Step 3</th>");
                html.AppendLine("<th>ISSF Step 4</th>");
                html.AppendLine("<th>ISSF Step 5</th>");
            }
            else
            {
                html.AppendLine("<th>SF</th>");
            }
            html.AppendLine("<th>Tot F</th>");
            html.AppendLine("<th>Sh-Of</th>");
            html.AppendLine("</tr></thead><tbody>");

            for (int i = 0; i < cc.Rows.Count; i++)
            {
                html.AppendLine("<tr>");
                // The displayed position is the row index plus 1.
                html.AppendLine($"<td>{i + 1}</td>");
                html.AppendLine($"<td>{cc.Rows[i]["Tiratore"]}</td>");
                html.AppendLine($"<td>{cc.Rows[i]["Categoria"]}</td>");
                html.AppendLine($"<td>{cc.Rows[i]["Qualifica"]}</td>");
                html.AppendLine($"<td>{cc.Rows[i]["Tessera"]}</td>");

                for (int i1 = 1; i1 <= 8; i1++)
                {
                    // Series after serie_a become empty cells, so the table always has 8 series
                    // columns; serie_a must parse as an integer.
                    if (i1 <= Convert.ToInt32(serie_a))
                    {
                        string val = cc.Rows[i]["Serie" + i1.ToString()].ToString().Trim();
                        html.AppendLine("<td>" + val + "</td>");
                    }
                    else
                    {
                        html.AppendLine("<td></td>");
                    }
                }
                // Cell values are written through the interpolated text of the DataRow value, so
                // DBNull shows as an empty cell.
                html.AppendLine($"<td>{cc.Rows[i]["TotaleQualifica"]}</td>");
                // SerieA is shown unchanged under "Sh-In", including any '+'.
                html.AppendLine($"<td>{cc.Rows[i]["SerieA"]}</td>");
                if (gruppodt != null && gruppodt.Rows.Count > 0 && gruppodt.Rows[0]["tipofinale"].ToString().Trim() == "I")
                {
                    // These five columns must exist in cc whenever the group's final type is "I".
                    html.AppendLine($"<td>{cc.Rows[i]["ISSF Step 1"]}</td>");
                    html.AppendLine($"<td>{cc.Rows[i]["ISSF Step 2"]}</td>");
                    html.AppendLine($"<td>{cc.Rows[i]["ISSF Step 3"]}</td>");
                    html.AppendLine($"<td>{cc.Rows[i]["ISSF Step 4"]}</td>");
                    html.AppendLine($"<td>{cc.Rows[i]["ISSF Step 5"]}</td>");
                }
                else
                {
                    html.AppendLine($"<td>{cc.Rows[i]["SerieF"]}</td>");
                }
                html.AppendLine($"<td>{cc.Rows[i]["TotaleFinale"]}</td>");

                // --- LOGICA SHOOT OFF: Fino a 3 colpi scomposti ---
                string spAll = cc.Rows[i]["SerieB"].ToString().Trim();
                // Up to three shots, each prefixed with '+' when it lacks one: "3,+2" shows "+3
                // +2", and a blank value shows an empty cell.
                string[] colpi = new string[] { "", "", "" };
                if (!string.IsNullOrEmpty(spAll))
                {
                    string[] valori = spAll.Split(new[] { ';', ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int k = 0; k < Math.Min(valori.Length, 3); k++)
                    {
                        string v = valori[k].Trim();
                        if (!string.IsNullOrEmpty(v))
                        {
                            // Assicura che il simbolo + sia sempre presente
                            colpi[k] = v.StartsWith("+") ? v : "+" + v;
                        }
                    }
                }
                // Empty slots are dropped before joining, so fewer than three shots leave no extra
                // spaces.
                string formattedSp = string.Join(" ", colpi.Where(s => !string.IsNullOrWhiteSpace(s)));
                html.AppendLine("<td>" + formattedSp + "</td>");

                html.AppendLine("</tr>");
            }
            html.AppendLine("</tbody>");
        }
        /// <summary>
        /// Team HTML export: one combined page (the general team table plus one table per team
        /// category), one general page, one page per category, and then the menu. Returns the
        /// combined page path, or "" with the message in errore.
        /// </summary>
        public static string EsportaHTML_Squadre(int anno, int gara, bool generale, string serie_da, string serie_a, string categoria, ref string errore)
        {
            errore = "";
            // Declared before the try; it is filled while the combined page is written and reused
            // for the per-category files after it.
            List<string> categorieUniche = new List<string>();
            try
            {
                // 1. Carica i dati generali di TUTTE le squadre per identificare le categorie
                System.Data.DataTable dtGenerale;
                // true with an empty category requests the general team ranking, the same call the
                // text export uses.
                dtGenerale = GestGareC_Controller.UserController._05_ClassificheSquadra_VS(anno, gara, true, serie_da, serie_a, "");

                // Unlike the text export, summary rows are kept here. Members only receive team,
                // category and position, and the summary rows still show the team totals in the
                // tables.
                PropagaDatiDaRigaRiepilogo(dtGenerale);

                System.Data.DataTable impostazioni;
                impostazioni = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.impostazioni");
                System.Data.DataTable programma;
                programma = GestGareC_Controller.UserController.EseguiQuery_VS($"select * from gestgaredb.programma where Anno = {anno} and Gara = {gara}");
                System.Data.DataTable specialitaTable;
                specialitaTable = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.tabspecialita");

                string codiceSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Codice_Societa"].ToString().Trim() : "CodiceSocieta";
                // The Località shown in the header comes from impostazioni.Localita.
                string descrSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Localita"].ToString().Trim() : "Localita";
                string codiceSpecialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "";
                string descrizioneSpecialita = "Specialita";
                if (specialitaTable.Rows.Count > 0 && !string.IsNullOrEmpty(codiceSpecialita))
                {
                    DataRow[] row = specialitaTable.Select("Codice = '" + codiceSpecialita + "'");
                    if (row.Length > 0)
                        descrizioneSpecialita = row[0]["Descrizione"].ToString().Trim();
                }

                string denominazione = programma.Rows.Count > 0 ? programma.Rows[0]["Denominazione1"].ToString().Trim() : "Denominazione Gara";
                // Start and end dates are the first 10 characters of the stored text, as in the
                // individual pages.
                string dataInizio = programma.Rows.Count > 0 ? programma.Rows[0]["Data_Inizio"].ToString().Substring(0, 10) : "01/01/2025";
                string dataFine = programma.Rows.Count > 0 ? programma.Rows[0]["Data_Fine"].ToString().Substring(0, 10) : "01/01/2025";

                string folderPath = @"C:\Gestgare25\PagineHTML";
                if (!System.IO.Directory.Exists(folderPath))
                    System.IO.Directory.CreateDirectory(folderPath);

                // --- FILE CLASSIFICA GENERALE COMPLETA ---
                string percorsoFile = System.IO.Path.Combine(folderPath, string.Format("TUTTE_LE_CLASSIFICHE_A_SQUADRE_UNITE_GARA_{0}.html", gara));
                // Deleted before the StreamWriter below recreates the file.
                if (System.IO.File.Exists(percorsoFile))
                {
                    System.IO.File.Delete(percorsoFile);
                }
                // false means the writer overwrites rather than appends, and the page is written
                // as UTF-8.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(percorsoFile, false, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine("<!DOCTYPE html>");
                    sw.WriteLine("<html lang='it'>");
                    sw.WriteLine("<head>");
                    sw.WriteLine("<meta charset='UTF-8'>");
                    sw.WriteLine("<title>Classifica Squadre</title>");
                    sw.WriteLine("<style>");
                    sw.WriteLine("body { font-family: sans-serif; margin: 20px; }");
                    sw.WriteLine("table { border-collapse: collapse; width: 100%; margin-bottom: 30px; }");
                    sw.WriteLine("th, td { border: 1px solid #ddd; padding: 8px; }");
                    sw.WriteLine("th { background-color: #f2f2f2; text-align: left; }");
                    sw.WriteLine("table.denominazione td { background-color: blue; color: white; padding: 10px; text-align: center; font-size: 1.2em; font-weight: bold; }");
                    sw.WriteLine("</style>");
                    sw.WriteLine("</head>");
                    sw.WriteLine("<body>");

                    // The header is written right after the body tag, before the general ranking.
                    ScriviIntestazioneHTML(sw, denominazione, descrSocieta, dataInizio, dataFine, descrizioneSpecialita);

                    sw.WriteLine("<h2 style='text-align:center;'>*** Classifica Generale *** Finale ***</h2>");
                    // The general table includes every shooter row and every summary row, in
                    // controller order.
                    ScriviTabellaHTML(dtGenerale, sw, serie_a);

                    // 2. Isolamento Categorie Squadra (UNIVOCITÀ)
                    foreach (System.Data.DataRow row in dtGenerale.Rows)
                    {
                        // The scan covers both members and summary rows, which now carry the same
                        // team category.
                        string cat = row["Categoria_Squadra"].ToString().Trim();
                        if (!string.IsNullOrEmpty(cat) && !categorieUniche.Contains(cat))
                        {
                            categorieUniche.Add(cat);
                        }
                    }
                    categorieUniche = categorieUniche.OrderBy(cat => {
                        int val;
                        return int.TryParse(cat, out val) ? val : int.MaxValue;
                    }).ToList();


                    // --- FILE CLASSIFICA CATEGORIA SQUADRA (Aggiunta dinamica) ---
                    foreach (string cat in categorieUniche)
                    {
                        // The category code itself is shown when the lookup finds nothing or
                        // fails.
                        string descrCat = cat; // Default al caso che non la trovi a DB

                        // Single quotes in the code are doubled for the SQL text, and any
                        // exception in the lookup is swallowed, so one bad category does not end
                        // the export.
                        try
                        {
                            // Recupero la descrizione effettiva della categoria
                            string sql = $"SELECT Descrizione FROM gestgaredb.tabcatsquadre WHERE Codice = '{cat.Replace("'", "''")}'";
                            // Only the first returned row's Descrizione is used.
                            System.Data.DataTable dtCat = GestGareC_Controller.UserController.EseguiQuery_VS(sql);
                            if (dtCat.Rows.Count > 0)
                            {
                                descrCat = dtCat.Rows[0]["Descrizione"].ToString().Trim();
                            }
                        }
                        catch (Exception) { descrCat = cat; }

                        sw.WriteLine($"<h3 style='text-align:center;'>Classifica Categoria: {descrCat}</h3>");

                        // Clone copies the columns only, with no rows, so the filtered table
                        // starts empty with the same schema.
                        System.Data.DataTable dtFilteredCat = dtGenerale.Clone();

                        // Positions restart at 1 in each category and advance whenever Squadra
                        // differs from the previous row. Rows X, X, X summary, Y, Y, Y summary get
                        // positions 1, 1, 1, 2, 2, 2.
                        int posizioneAttuale = 1;
                        string squadraPrecedente = null;

                        // Select keeps the general order. Doubling the quotes follows DataTable
                        // filter syntax.
                        foreach (System.Data.DataRow row in dtGenerale.Select($"Categoria_Squadra = '{cat.Replace("'", "''")}'"))
                        {
                            System.Data.DataRow newRow = dtFilteredCat.NewRow();
                            // Copying the values into a new row of the filtered table leaves
                            // dtGenerale and its positions unchanged for later use.
                            newRow.ItemArray = row.ItemArray.Clone() as object[];

                            string squadraAttuale = row["Squadra"].ToString().Trim();

                            // Se la squadra cambia rispetto alla riga PRECEDENTE, assegniamo la NUOVA posizione
                            if (squadraAttuale != squadraPrecedente)
                            {
                                // Only the first row of a run of equal team names takes the next
                                // number; the following rows reuse the last number given.
                                squadraPrecedente = squadraAttuale;
                                newRow["Posizione"] = posizioneAttuale.ToString();
                                posizioneAttuale++;
                            }
                            else
                            {
                                // Altrimenti manteniamo l'ultima posizione valida
                                newRow["Posizione"] = (posizioneAttuale - 1).ToString();
                            }
                            dtFilteredCat.Rows.Add(newRow);
                        }
                        // Only summary rows show the renumbered position, because
                        // ScriviTabellaHTML leaves Pos empty on shooter rows.
                        ScriviTabellaHTML(dtFilteredCat, sw, serie_a);
                    }
                    sw.WriteLine("</body>");
                    sw.WriteLine("</html>");
                }

                // --- C) FILE CLASSIFICA SEPARATO: SQUADRE GENERALE COMPLETA ---
                string percorsoFileGenerale = System.IO.Path.Combine(folderPath, string.Format("Classifica_Squadre_Generale_Gara_{0}.html", gara));
                // Standalone general team page, with the same table as the combined page.
                if (System.IO.File.Exists(percorsoFileGenerale))
                {
                    System.IO.File.Delete(percorsoFileGenerale);
                }
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(percorsoFileGenerale, false, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine("<!DOCTYPE html>");
                    sw.WriteLine("<html lang='it'>");
                    sw.WriteLine("<head>");
                    sw.WriteLine("<meta charset='UTF-8'>");
                    sw.WriteLine("<title>Classifica Generale</title>");
                    sw.WriteLine("<style>");
                    sw.WriteLine("body { font-family: sans-serif; margin: 20px; }");
                    sw.WriteLine("table { border-collapse: collapse; width: 100%; margin-bottom: 30px; }");
                    sw.WriteLine("th, td { border: 1px solid #ddd; padding: 8px; }");
                    sw.WriteLine("th { background-color: #f2f2f2; text-align: left; }");
                    sw.WriteLine("table.denominazione td { background-color: blue; color: white; padding: 10px; text-align: center; font-size: 1.2em; font-weight: bold; }");
                    sw.WriteLine("</style>");
                    sw.WriteLine("</head>");
                    sw.WriteLine("<body>");
                    ScriviIntestazioneHTML(sw, denominazione, descrSocieta, dataInizio, dataFine, descrizioneSpecialita);
                    sw.WriteLine("<h2 style='text-align:center;'>*** Classifica Generale *** Finale ***</h2>");
                    // Shows the general table with the propagated data, as on the combined page.
                    ScriviTabellaHTML(dtGenerale, sw, serie_a);
                    sw.WriteLine("</body>");
                    sw.WriteLine("</html>");
                }

                // --- D) FILE CLASSIFICHE SEPARATE PER CATEGORIA SQUADRA ---
                foreach (string cat in categorieUniche)
                {
                    // The category code goes into the file name unchanged: "A" in gara 5 gives
                    // "Classifica_Squadre_Categoria_A_Gara_5.html".
                    string percorsoFileCat = System.IO.Path.Combine(folderPath, string.Format("Classifica_Squadre_Categoria_{0}_Gara_{1}.html", cat, gara));
                    if (System.IO.File.Exists(percorsoFileCat))
                    {
                        System.IO.File.Delete(percorsoFileCat);
                    }

                    // Calcola posizioni filtrate
                    System.Data.DataTable dtFilteredCat = dtGenerale.Clone();
                    // Renumbering works the same way as for the combined page, so both show the
                    // same positions.
                    int posizioneAttuale = 1;
                    string squadraPrecedente = null;

                    foreach (System.Data.DataRow row in dtGenerale.Select($"Categoria_Squadra = '{cat.Replace("'", "''")}'"))
                    {
                        System.Data.DataRow newRow = dtFilteredCat.NewRow();
                        newRow.ItemArray = row.ItemArray.Clone() as object[];

                        string squadraAttuale = row["Squadra"].ToString().Trim();
                        if (squadraAttuale != squadraPrecedente)
                        {
                            squadraPrecedente = squadraAttuale;
                            newRow["Posizione"] = posizioneAttuale.ToString();
                            posizioneAttuale++;
                        }
                        else
                        {
                            newRow["Posizione"] = (posizioneAttuale - 1).ToString();
                        }
                        dtFilteredCat.Rows.Add(newRow);
                    }

                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(percorsoFileCat, false, System.Text.Encoding.UTF8))
                    {
                        sw.WriteLine("<!DOCTYPE html>");
                        sw.WriteLine("<html lang='it'>");
                        sw.WriteLine("<head>");
                        sw.WriteLine("<meta charset='UTF-8'>");
                        sw.WriteLine("<title>Classifica Categoria " + cat + "</title>");
                        sw.WriteLine("<style>");
                        sw.WriteLine("body { font-family: sans-serif; margin: 20px; }");
                        sw.WriteLine("table { border-collapse: collapse; width: 100%; margin-bottom: 30px; }");
                        sw.WriteLine("th, td { border: 1px solid #ddd; padding: 8px; }");
                        sw.WriteLine("th { background-color: #f2f2f2; text-align: left; }");
                        sw.WriteLine("table.denominazione td { background-color: blue; color: white; padding: 10px; text-align: center; font-size: 1.2em; font-weight: bold; }");
                        sw.WriteLine("</style>");
                        sw.WriteLine("</head>");
                        sw.WriteLine("<body>");
                        ScriviIntestazioneHTML(sw, denominazione, descrSocieta, dataInizio, dataFine, descrizioneSpecialita);

                        string localCatCode = cat.Trim();
                        string localCatDescr = cat;
                        try
                        {
                            // Here the code is compared trimmed and upper-cased on both sides, so
                            // a lowercase code also finds its description.
                            System.Data.DataTable dtCatCat = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT Descrizione FROM gestgaredb.tabcatsquadre WHERE UPPER(TRIM(Codice)) = '{localCatCode.ToUpper()}'");
                            if (dtCatCat.Rows.Count > 0)
                            {
                                localCatDescr = dtCatCat.Rows[0]["Descrizione"].ToString().Trim();
                            }
                        }
                        catch (Exception) { localCatDescr = cat; }

                        sw.WriteLine($"<h3 style='text-align:center;'>Classifica Categoria: {localCatDescr}</h3>");
                        ScriviTabellaHTML(dtFilteredCat, sw, serie_a);
                        sw.WriteLine("</body>");
                        sw.WriteLine("</html>");
                    }
                }

                // A chiusura totale: Rigenero la pagina menu riepilogativa con TUTTI i link in C:\GestGare25\PagineHTML
                AggiornaMenuClassifiche(anno, gara);

                // Returns the combined page path after the menu has been rebuilt.
                return percorsoFile;
            }
            catch (Exception e)
            {
                errore = "Errore: " + e.Message;
                return "";
            }
        }

        // Mappa specificatamente l'intestazione comune di un documento
        private static void ScriviIntestazioneHTML(System.IO.StreamWriter sw, string denominazione, string localita, string dataInizio, string dataFine, string specialita)
        {
            // Writes the header block: the race name in a blue framed box, then a row with place,
            // date or dates, and specialty. The team pages and the menu use it, while the
            // individual pages build similar markup inline.
            sw.WriteLine("<div style='text-align:center; margin-bottom: 30px;'>");
            sw.WriteLine("<table class='denominazione' style='border: 5px solid red; width: 60%; margin: 0 auto 20px auto;'>");
            sw.WriteLine("<tr><td>" + denominazione + "</td></tr>");
            sw.WriteLine("</table>");
            sw.WriteLine("<div style='display: flex; justify-content: space-between; width: 60%; margin: 0 auto;'>");
            sw.WriteLine("<div style='text-align:left; flex:1;'><strong>Località:</strong> " + localita + "</div>");
            sw.WriteLine("<div style='text-align:center; flex:1;'>");
            // Same equal-date rule as the individual pages, but start and end dates are stacked
            // with a line break.
            if (dataInizio == dataFine)
            {
                sw.WriteLine("<strong>Data Gara:</strong> " + dataInizio);
            }
            else
            {
                sw.WriteLine("<strong>Data Inizio:</strong> " + dataInizio + "<br/><strong>Data Fine:</strong> " + dataFine);
            }
            sw.WriteLine("</div>");
            sw.WriteLine("<div style='text-align:right; flex:1;'><strong>Specialità:</strong> " + specialita + "</div>");
            sw.WriteLine("</div>");
            sw.WriteLine("</div>");
        }
        /// <summary>
        /// Same propagation as the first pass of scrivi_classifica_squadre_txt, but the summary
        /// rows stay in the table and the position is copied as trimmed text. Rows A, B, summary X
        /// at position 1 leave A and B with team X and position "1".
        /// </summary>
        private static void PropagaDatiDaRigaRiepilogo(System.Data.DataTable cc)
        {
            for (int i = 0; i < cc.Rows.Count; i++)
            {
                string currentNominativo = cc.Rows[i]["Nominativo"].ToString().Trim();
                string currentSquadra = cc.Rows[i]["Squadra"].ToString().Trim();
                string currentCatSquadra = cc.Rows[i]["Categoria_Squadra"].ToString().Trim();

                // A summary row is a row with a blank name and a non-empty team; a blank row
                // without a team neither propagates nor is changed.
                if (string.IsNullOrWhiteSpace(currentNominativo) && !string.IsNullOrEmpty(currentSquadra))
                {
                    string squadraCorrente = currentSquadra;
                    string catSquadraCorrente = currentCatSquadra;
                    // The position is read once, as trimmed text, before the backward walk.
                    string posCorrente = cc.Rows[i]["Posizione"].ToString().Trim();

                    // The walk stops at the previous blank-name row, so each summary only reaches
                    // the members directly above it.
                    for (int k = i - 1; k >= 0; k--)
                    {
                        string tiratriceNominativo = cc.Rows[k]["Nominativo"].ToString().Trim();
                        if (string.IsNullOrWhiteSpace(tiratriceNominativo))
                        {
                            break;
                        }
                        cc.Rows[k]["Squadra"] = squadraCorrente;
                        cc.Rows[k]["Categoria_Squadra"] = catSquadraCorrente;
                        cc.Rows[k]["Posizione"] = posCorrente;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a complete table. Summary rows (blank Nominativo) show position, team category
        /// and team in bold, with "Totale Squadra" as the name. Shooter rows leave those three
        /// cells empty and show the name. dt must have Nominativo, Posizione, Categoria_Squadra,
        /// Squadra and Totale.
        /// </summary>
        private static void ScriviTabellaHTML(System.Data.DataTable dt, System.IO.StreamWriter sw, string serie_a)
        {
            sw.WriteLine("<table>");
            sw.WriteLine("<thead>");
            sw.WriteLine("<tr>");
            sw.WriteLine("<th>Pos</th>");
            sw.WriteLine("<th>Cat.Sq</th>");
            sw.WriteLine("<th>Squadra</th>");
            sw.WriteLine("<th>Nominativo</th>");
            for (int i = 1; i <= 8; i++)
            {
                sw.WriteLine($"<th>Serie {i}</th>");
            }
            sw.WriteLine("<th>Totale</th>");
            sw.WriteLine("</tr>");
            sw.WriteLine("</thead>");
            sw.WriteLine("<tbody>");

            foreach (System.Data.DataRow row in dt.Rows)
            {
                sw.WriteLine("<tr>");
                // A blank or whitespace-only name marks a summary row.
                bool isRiepilogo = string.IsNullOrWhiteSpace(row["Nominativo"].ToString());
                // The position is shown only on summary rows, so a team's place appears once, on
                // its total line.
                sw.WriteLine("<td>" + (isRiepilogo ? FormatRigaRiepilogo(row["Posizione"].ToString(), isRiepilogo) : "") + "</td>");
                sw.WriteLine("<td>" + (isRiepilogo ? FormatRigaRiepilogo(row["Categoria_Squadra"].ToString(), isRiepilogo) : "") + "</td>");
                sw.WriteLine("<td>" + (isRiepilogo ? FormatRigaRiepilogo(row["Squadra"].ToString(), isRiepilogo) : "") + "</td>");
                sw.WriteLine("<td>" + (isRiepilogo ? "<strong>Totale Squadra</strong>" : row["Nominativo"].ToString()) + "</td>");
                for (int i = 1; i <= 8; i++)
                {
                    // A missing SerieN column gives an empty cell instead of an exception, so a
                    // table with fewer series columns still has all 8.
                    string serie = row.Table.Columns.Contains($"Serie{i}") ? row[$"Serie{i}"].ToString().Trim() : "";
                    sw.WriteLine("<td>" + FormatRigaRiepilogo(serie, isRiepilogo) + "</td>");
                }
                // The total is bold on summary rows and plain on shooter rows.
                sw.WriteLine("<td>" + FormatRigaRiepilogo(row["Totale"].ToString(), isRiepilogo) + "</td>");
                sw.WriteLine("</tr>");
            }
            sw.WriteLine("</tbody>");
            sw.WriteLine("</table>");
        }
        /// <summary>
        /// Appends a header row and one row per cc row to htmlContent. Team category and team are
        /// taken from the matching registration's Cat_Squadra and Squadra, not from cc, and stay
        /// blank when there is no match. The position is the row index plus 1.
        /// </summary>
        public static void scrivi_classifica_squadre_html(System.Data.DataTable cc, System.Text.StringBuilder htmlContent, int anno, int gara, System.Data.DataTable gruppodt, System.Data.DataTable impostazioni, System.Data.DataTable programma, bool isGenerale, string serie_a)
        {
            string gruppo = isGenerale ? "0" : gruppodt.Rows[0]["Gruppo"].ToString().Trim();
            string descrizione = isGenerale ? "GENERALE Squadre" : gruppodt.Rows[0]["Descrizione"].ToString().Trim();

            System.Data.DataTable dt_iscr;
            // Registrations are loaded once and searched for each row, using the same key match as
            // the text writers.
            dt_iscr = GestGareC_Controller.UserController.EseguiQuery_VS(string.Format("SELECT * FROM gestgaredb.iscrizioni WHERE Anno = {0} AND Gara = {1} ORDER BY Progressivo, Reiscrizione", anno, gara));

            htmlContent.AppendLine("<tr>");
            htmlContent.AppendLine("<th style='text-align:center;'>Pos</th>");
            htmlContent.AppendLine("<th style='text-align:center;'>Cat S</th>");
            htmlContent.AppendLine("<th style='text-align:center;'>Squadra</th>");
            htmlContent.AppendLine("<th style='text-align:center;'>Nominativo</th>");
            htmlContent.AppendLine("<th style='text-align:center;'>Categoria</th>");
            htmlContent.AppendLine("<th style='text-align:center;'>Qualifica</th>");
            for (int i = 1; i <= 8; i++) htmlContent.AppendLine($"<th style='text-align:center;'>S{i}</th>");
            htmlContent.AppendLine("<th style='text-align:center;'>Totale</th>");
            htmlContent.AppendLine("</tr>");

            for (int x = 0; x < cc.Rows.Count; x++)
            {
                string fucile = "", id_fucile = "", cartuccia = "", id_cartuccia = "", str_calibro = "", cat_squadra_val = "", squadra_val = "";
                for (int j = 0; j < dt_iscr.Rows.Count; j++)
                {
                    if (dt_iscr.Rows[j]["Progressivo"].ToString().Trim() == cc.Rows[x]["Progressivo"].ToString().Trim() &&
                        dt_iscr.Rows[j]["Reiscrizione"].ToString().Trim() == cc.Rows[x]["Reiscrizione"].ToString().Trim())
                    {
                        id_fucile = dt_iscr.Rows[j]["Fucile"].ToString().Trim();
                        if (!string.IsNullOrEmpty(id_fucile))
                        {
                            System.Data.DataTable fuc = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT descrizione FROM gestgaredb.TabFucili WHERE Codice='{id_fucile}'");
                            if (fuc.Rows.Count > 0) fucile = fuc.Rows[0][0].ToString().Trim();
                        }
                        id_cartuccia = dt_iscr.Rows[j]["Cartucce"].ToString().Trim();
                        if (!string.IsNullOrEmpty(id_cartuccia))
                        {
                            System.Data.DataTable cart = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT descrizione FROM gestgaredb.TabCartucce WHERE Codice='{id_cartuccia}'");
                            if (cart.Rows.Count > 0) cartuccia = cart.Rows[0][0].ToString().Trim();
                        }
                        str_calibro = dt_iscr.Rows[j]["Calibro"].ToString().Trim();
                        // Cat_Squadra and Squadra from the registration are what the second and
                        // third cells show.
                        cat_squadra_val = dt_iscr.Rows[j]["Cat_Squadra"].ToString().Trim();
                        squadra_val = dt_iscr.Rows[j]["Squadra"].ToString().Trim();
                        break;
                    }
                }

                string nominativo = cc.Rows[x]["Nominativo"].ToString().Trim();
                string totale = cc.Rows[x]["Totale"].ToString().Trim();
                string sp_raw = cc.Rows[x]["Sp"].ToString().Trim();
                string[] colpi_estratti = new string[] { "", "", "" };
                // Sp is split into at most three values, using the same separators as the text
                // writers.
                if (!string.IsNullOrEmpty(sp_raw))
                {
                    string[] vals = sp_raw.Split(new[] { ';', ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int k = 0; k < Math.Min(vals.Length, 3); k++)
                    {
                        colpi_estratti[k] = vals[k];
                    }
                }

                htmlContent.AppendLine("<tr>");
                htmlContent.AppendLine($"<td style='text-align:center;'>{x + 1}</td>");
                htmlContent.AppendLine("<td>" + cat_squadra_val + "</td>");
                htmlContent.AppendLine("<td>" + squadra_val + "</td>");
                htmlContent.AppendLine("<td>" + nominativo + "</td>");
                htmlContent.AppendLine($"<td>{cc.Rows[x]["Categoria"]}</td>");
                htmlContent.AppendLine($"<td>{cc.Rows[x]["Qualifica"]}</td>");
                for (int i1 = 1; i1 <= 8; i1++)
                {
                    // A missing SerieN column gives an empty cell, so each row still has 8 series
                    // cells.
                    string rowVal = cc.Columns.Contains("Serie" + i1.ToString()) ? cc.Rows[x]["Serie" + i1.ToString()].ToString().Trim() : "";
                    htmlContent.AppendLine("<td>" + rowVal + "</td>");
                }
                htmlContent.AppendLine("<td style='text-align:center;'>" + totale + "</td>");

                htmlContent.AppendLine("</tr>");
            }
        }
        /// <summary>
        /// Rewrites the menu page for this gara: a header built from the database, then links to
        /// the HTML files in the folder, split into an individual list and a team list.
        /// </summary>
        public static void AggiornaMenuClassifiche(int anno, int gara)
        {
            string folderPath = @"C:\Gestgare25\PagineHTML";
            // For gara 5 the menu file is "MENU_CLASSIFICHE_GARA_5.html".
            string percorsoMenu = System.IO.Path.Combine(folderPath, $"MENU_CLASSIFICHE_GARA_{gara}.html");

            if (!System.IO.Directory.Exists(folderPath))
                System.IO.Directory.CreateDirectory(folderPath);

            // Ricostruzione Dati di Testata dal DB per l'intestazione del menu (con denominazione in EMPHASIS)
            System.Data.DataTable impostazioni = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.impostazioni");
            System.Data.DataTable programma = GestGareC_Controller.UserController.EseguiQuery_VS($"select * from gestgaredb.programma where Anno = {anno} and Gara = {gara}");
            System.Data.DataTable specialitaTable = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.tabspecialita");

            string descrSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Localita"].ToString().Trim() : "Localita";
            string codiceSpecialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "";
            string descrizioneSpecialita = "Specialita";
            if (specialitaTable.Rows.Count > 0 && !string.IsNullOrEmpty(codiceSpecialita))
            {
                DataRow[] row = specialitaTable.Select("Codice = '" + codiceSpecialita + "'");
                if (row.Length > 0)
                    descrizioneSpecialita = row[0]["Descrizione"].ToString().Trim();
            }

            string denominazione = programma.Rows.Count > 0 ? programma.Rows[0]["Denominazione1"].ToString().Trim() : "Denominazione Gara";
            // Here the dates are converted to DateTime and formatted as dd/MM/yyyy, whereas the
            // exporters cut the first 10 characters of the stored text. Conversion throws if the
            // value is not a date.
            string dataInizio = programma.Rows.Count > 0 ? Convert.ToDateTime(programma.Rows[0]["Data_Inizio"]).ToString("dd/MM/yyyy") : "01/01/2025";
            string dataFine = programma.Rows.Count > 0 ? Convert.ToDateTime(programma.Rows[0]["Data_Fine"]).ToString("dd/MM/yyyy") : "01/01/2025";

            // Files are sorted by full path, and name tests are case-sensitive.
            string[] filesHtml = Directory.GetFiles(folderPath, "*.html").Where(f => Path.GetFileName(f) != "menu_classifiche.html").OrderBy(f => f).ToArray();
            // A name is individual when it contains "Classifica_" but not "_Squadre", and a team
            // page when it contains "Classifica_Squadre". The combined and menu pages have
            // upper-case names that match neither, and matching pages of every gara in the folder
            // are listed.
            var individuali = filesHtml.Where(f => Path.GetFileName(f).Contains("Classifica_") && !Path.GetFileName(f).Contains("_Squadre")).ToList();
            var squadre = filesHtml.Where(f => Path.GetFileName(f).Contains("Classifica_Squadre")).ToList();

            // The menu is overwritten on each call.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(percorsoMenu, false, System.Text.Encoding.UTF8))
            {
                sw.WriteLine("<!DOCTYPE html>");
                sw.WriteLine("<html lang='it'>");
                sw.WriteLine("<head>");
                sw.WriteLine("<meta charset='UTF-8'>");
                sw.WriteLine("<title>Menu Classifiche</title>");
                sw.WriteLine("<style>");
                sw.WriteLine("body { font-family: sans-serif; margin: 20px; }");
                sw.WriteLine("ul { list-style-type: none; padding: 0; }");
                sw.WriteLine("li { margin: 10px 0; }");
                sw.WriteLine("a { text-decoration: none; color: blue; font-weight: bold; }");
                sw.WriteLine("h2 { color: darkred; margin-top: 30px; border-bottom: 2px solid #ccc; padding-bottom: 5px; }");
                sw.WriteLine("table.denominazione td { background-color: blue; color: white; padding: 10px; text-align: center; font-size: 1.2em; font-weight: bold; }");
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");

                // Same header block as the team pages.
                ScriviIntestazioneHTML(sw, denominazione, descrSocieta, dataInizio, dataFine, descrizioneSpecialita);

                sw.WriteLine("<h1>Menu Classifiche</h1>");
                sw.WriteLine("<h2>INDIVIDUALI</h2>");
                sw.WriteLine("<ul>");
                foreach (string htmlPath in individuali)
                {
                    string nomeFileRel = System.IO.Path.GetFileName(htmlPath);
                    // Each link uses the bare file name, which resolves next to the menu, and
                    // opens in a new tab.
                    sw.WriteLine($"<li><a href=\"{nomeFileRel}\" target=\"_blank\">{nomeFileRel}</a></li>");
                }
                sw.WriteLine("</ul>");

                sw.WriteLine("<h2>A SQUADRE</h2>");
                sw.WriteLine("<ul>");
                foreach (string htmlPath in squadre)
                {
                    string nomeFileRel = System.IO.Path.GetFileName(htmlPath);
                    sw.WriteLine($"<li><a href=\"{nomeFileRel}\" target=\"_blank\">{nomeFileRel}</a></li>");
                }
                sw.WriteLine("</ul>");

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
            }
        }
        /// <summary>
        /// Writes two local-format files into a separate folder: one with the ranking lines and one
        /// with a single header line. Returns both paths, or an empty array with the message in
        /// errore.
        /// </summary>
        public static string[] EsportaTXT_FitavLocale(int anno, int gara, string serie_da, string serie_a, int limite, string squadra, ref string errore)
        {
            try
            {
                errore = "";
                System.Data.DataTable dt;
                dt = GestGareC_Controller.UserController._05_Classifica_VS(anno, gara, 0, serie_da, serie_a, limite, squadra, false, "T", true, -1);

                System.Data.DataTable impostazioni;
                impostazioni = GestGareC_Controller.UserController.EseguiQuery_VS("select * from gestgaredb.impostazioni");
                System.Data.DataTable programma;
                programma = GestGareC_Controller.UserController.EseguiQuery_VS("Select * from gestgaredb.programma where Anno = " + anno.ToString() + " and Gara = " + gara.ToString());

                string codiceSocieta = impostazioni.Rows.Count > 0 ? impostazioni.Rows[0]["Codice_Societa"].ToString().Trim() : "CodiceSocieta";
                string specialita = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "Specialita";
                // This folder is separate from the one used by the other text exports.
                string folderPath = @"C:\Gestgare25\RisFitavLocale";

                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                // 1. FILE RL (Classifica Risultati Individuali)
                string nomeFileClass = $"{specialita}{gara}RL.txt";
                // Example: specialty "FO" and gara 7 give "FO7RL.txt"; the club code is not part
                // of this name.
                string percorsoFileClass = System.IO.Path.Combine(folderPath, nomeFileClass);

                if (System.IO.File.Exists(percorsoFileClass))
                    System.IO.File.Delete(percorsoFileClass);

                // The ranking file is written first, with every row of the general ranking.
                scrivi_classifica_txt_FitavLocale(dt, percorsoFileClass, anno, gara, impostazioni, programma, serie_a);

                // 2. FILE GL (Testata/Gara)
                string nomeFileTest = $"{specialita}{gara}GL.txt";
                string percorsoFileTest = System.IO.Path.Combine(folderPath, nomeFileTest);

                if (System.IO.File.Exists(percorsoFileTest))
                    System.IO.File.Delete(percorsoFileTest);

                // The header file is built from the same ranking rows but uses only the first row.
                scrivi_testata_txt_FitavLocale(dt, percorsoFileTest, anno, gara, impostazioni, programma, serie_a);

                // The ranking file comes first in the array and the header file second.
                return new string[] { percorsoFileClass, percorsoFileTest };
            }
            catch (Exception e)
            {
                errore = "Error " + e.Message;
                // An empty array signals failure to the caller.
                return new string[0];
            }
        }
        /// <summary>
        /// Writes at most one line: race data plus the number of series found in the first ranking
        /// row. With an empty cc, no line is written and no file is created.
        /// </summary>
        public static void scrivi_testata_txt_FitavLocale(System.Data.DataTable cc, string nomefile, int anno, int gara, System.Data.DataTable impostazioni, System.Data.DataTable programma, string serie_a)
        {
            string gruppo = "0";
            string descrizione = "GENERALE INDIVIDUALE";

            System.Data.DataTable dt_iscr;
            dt_iscr = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT * FROM gestgaredb.iscrizioni WHERE Anno = " + anno.ToString() + " AND Gara = " + gara.ToString() + " ORDER BY Progressivo, Reiscrizione");

            // Per la testata si esporta una sola riga con i dati della gara
            for (int i = 0; i < cc.Rows.Count; i++)
            {
                // The loop exits after the first row.
                if (i > 0) break; // Esporta solo la prima riga di classifica (rappresenta i dati della gara)

                string fucile = ""; string id_fucile = "";
                string cartuccia = ""; string id_cartuccia = "";
                string calibro = "";

                for (int j = 0; j < dt_iscr.Rows.Count; j++)
                {
                    if (dt_iscr.Rows[j]["Progressivo"].ToString().Trim() == cc.Rows[i]["Progressivo"].ToString().Trim() &&
                        dt_iscr.Rows[j]["Reiscrizione"].ToString().Trim() == cc.Rows[i]["Reiscrizione"].ToString().Trim())
                    {
                        id_fucile = dt_iscr.Rows[j]["Fucile"].ToString().Trim();
                        if (id_fucile != "")
                        {
                            System.Data.DataTable fuc = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT descrizione FROM gestgaredb.TabFucili WHERE Codice='" + id_fucile + "'");
                            if (fuc.Rows.Count > 0) fucile = fuc.Rows[0][0].ToString().Trim();
                        }

                        id_cartuccia = dt_iscr.Rows[j]["Cartucce"].ToString().Trim();
                        if (id_cartuccia != "")
                        {
                            System.Data.DataTable cart = GestGareC_Controller.UserController.EseguiQuery_VS("SELECT descrizione FROM gestgaredb.TabCartucce WHERE Codice='" + id_cartuccia + "'");
                            if (cart.Rows.Count > 0) cartuccia = cart.Rows[0][0].ToString().Trim();
                        }

                        calibro = dt_iscr.Rows[j]["Calibro"].ToString().Trim();
                        break;
                    }
                }

                // Serie Tirate = Serie dove c'è un punteggio per il tiratore
                int serie_tirate = 0;
                // Counts Serie1 to Serie8 that exist and are not blank in the first row, and "0"
                // counts as a series. If Serie1 to 6 are filled and 7 and 8 are blank, the count
                // is 6, written as "06".
                for (int i1 = 1; i1 <= 8; i1++)
                {
                    string colonna = "Serie" + i1.ToString();
                    // Missing columns are skipped rather than read.
                    if (cc.Columns.Contains(colonna))
                    {
                        string valoreSerie = cc.Rows[i][colonna]?.ToString().Trim();
                        if (!string.IsNullOrEmpty(valoreSerie))
                        {
                            serie_tirate++;
                        }
                    }
                }

                // The line below holds year, gara, race name (40), specialty (2), start and end
                // date, club code (4), club name (35), place (25), province (2), individual flag
                // (1), preset-teams flag (1) and series count (2). programma must have all of
                // these columns.
                string tessera = cc.Rows[i]["Tessera"].ToString().Trim();

                // COSTRUZIONE E SCRITTURA
                string concat = LSet(anno.ToString(), 4) + ";" +
                                RSet0(gara.ToString(), 4) + ";" +
                                LSet(programma.Rows[0]["Denominazione1"].ToString().Trim().Replace(';', ' '), 40) + ";" +
                                LSet(programma.Rows[0]["Specialita"].ToString().Trim().Replace(';', ' '), 2) + ";" +
                                programma.Rows[0]["Data_Inizio"].ToString().Trim().Substring(0, 10) + ";" +
                                programma.Rows[0]["Data_Fine"].ToString().Trim().Substring(0, 10) + ";" +
                                LSet(impostazioni.Rows[0]["Codice_Societa"].ToString().Trim(), 4) + ";" +
                                LSet(programma.Rows[0]["Nome_Societa"].ToString().Trim(), 35) + ";" +
                                LSet(programma.Rows[0]["Localita"].ToString().Trim(), 25) + ";" +
                                LSet(programma.Rows[0]["Provincia"].ToString().Trim(), 2) + ";" +
                                LSet(programma.Rows[0]["Individuale"].ToString().Trim(), 1) + ";" +
                                LSet(programma.Rows[0]["Squadre_Prefissate"].ToString().Trim(), 1) + ";" +
                                RSet0(serie_tirate.ToString(), 2) + ";";


                // The line is appended, so the earlier delete in EsportaTXT_FitavLocale keeps a
                // single line in the file.
                System.IO.File.AppendAllText(nomefile, concat + Environment.NewLine);
            }
        }
        /// <summary>
        /// Writes one local-format line per ranking row, in the order of cc.
        /// </summary>
        public static void scrivi_classifica_txt_FitavLocale(System.Data.DataTable cc, string nomefile, int anno, int gara, System.Data.DataTable impostazioni, System.Data.DataTable programma, string serie_a)
        {
            string gruppo = "0";
            string descrizione = "GENERALE INDIVIDUALE";

            // 1. Recupero della lista di tutte le iscrizioni per trovare le corrispondenze di attrezzatura
            System.Data.DataTable dt_iscr;
            // Registrations are loaded once and searched per row for gun and cartridge
            // descriptions.
            dt_iscr = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT * FROM gestgaredb.iscrizioni WHERE Anno = {anno} AND Gara = {gara} ORDER BY Progressivo, Reiscrizione");

            for (int i = 0; i < cc.Rows.Count; i++)
            {
                string fucile = ""; string id_fucile = "";
                string cartuccia = ""; string id_cartuccia = "";
                string calibro = "";

                // Ricerca attrezzature nell'iscrizione del tiratore
                for (int j = 0; j < dt_iscr.Rows.Count; j++)
                {
                    if (dt_iscr.Rows[j]["Progressivo"].ToString().Trim() == cc.Rows[i]["Progressivo"].ToString().Trim() &&
                        dt_iscr.Rows[j]["Reiscrizione"].ToString().Trim() == cc.Rows[i]["Reiscrizione"].ToString().Trim())
                    {
                        id_fucile = dt_iscr.Rows[j]["Fucile"].ToString().Trim();
                        if (id_fucile != "")
                        {
                            System.Data.DataTable fuc = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT descrizione FROM gestgaredb.TabFucili WHERE Codice='{id_fucile}'");
                            if (fuc.Rows.Count > 0) fucile = fuc.Rows[0][0].ToString().Trim();
                        }

                        id_cartuccia = dt_iscr.Rows[j]["Cartucce"].ToString().Trim();
                        if (id_cartuccia != "")
                        {
                            System.Data.DataTable cart = GestGareC_Controller.UserController.EseguiQuery_VS($"SELECT descrizione FROM gestgaredb.TabCartucce WHERE Codice='{id_cartuccia}'");
                            if (cart.Rows.Count > 0) cartuccia = cart.Rows[0][0].ToString().Trim();
                        }

                        calibro = dt_iscr.Rows[j]["Calibro"].ToString().Trim();
                        break;
                    }
                }

                // COSTRUZIONE DELLA RIGA ESPORTAZIONE FITAV-LOCALE
                string tessera = cc.Rows[i]["Tessera"].ToString().Trim();

                // Layout: year, gara, bib number (zero-padded to 4), 30 blanks, category (1),
                // qualification (3), team (15), team category (1), then two fixed "0000" fields.
                // cc must have Pettorale, Squadra and Cat_Squadra.
                string concat = LSet(anno.ToString(), 4) + ";" +
                                RSet0(gara.ToString(), 4) + ";" +
                                RSet0(cc.Rows[i]["Pettorale"].ToString().Trim(), 4) + ";" +
                                "                              ;" +
                                LSet(cc.Rows[i]["Categoria"].ToString().Trim(), 1) + ";" +
                                LSet(cc.Rows[i]["Qualifica"].ToString().Trim(), 3) + ";" +
                                LSet(cc.Rows[i]["Squadra"].ToString().Trim().Replace(';', ' '), 15) + ";" +
                                LSet(cc.Rows[i]["Cat_Squadra"].ToString().Trim().Replace(';', ' '), 1) + ";" +
                                "0000;0000;";

                // The local card is written as is, with no previous-card lookup. Then come the
                // name (35), a fixed "000000", and the gun and cartridge descriptions (25 each).
                concat = concat + LSet(tessera, 10) + ";" +
                                LSet(cc.Rows[i]["Tiratore"].ToString().Trim().Replace(';', ' '), 35) + ";" +
                                "000000;" +
                                LSet(fucile, 25) + ";" +
                                LSet(cartuccia, 25) + ";";

                // Scrivi dinamicamente solo la sequenza delle serie disputate
                for (int i1 = 1; i1 <= Convert.ToInt32(serie_a); i1++)
                {
                    // Series up to serie_a are zero-padded to 2 and blank values count as "0"; the
                    // loop below pads to eight series fields.
                    concat = concat + RSet0((cc.Rows[i]["Serie" + i1.ToString()].ToString().Trim() == "" ? "0" : cc.Rows[i]["Serie" + i1.ToString()].ToString().Trim()), 2) + ";";
                }

                // Aggiungi col pieno di zeri fino a 8
                for (int i2 = Convert.ToInt32(serie_a) + 1; i2 <= 8; i2++)
                {
                    concat += "00;"; // 2 cifre fisse
                }

                // Totals are zero-padded to 3, and SerieA and SerieF to 2. SerieA has '+' removed,
                // so "+5" becomes "05".
                concat = concat + RSet0(cc.Rows[i]["TotaleQualifica"].ToString().Trim(), 3) + ";" +
                                RSet0(cc.Rows[i]["SerieA"].ToString().Trim().Replace(';', ' ').Replace("+", ""), 2) + ";" +
                                RSet0(cc.Rows[i]["SerieF"].ToString().Trim(), 2) + ";" +
                                RSet0(cc.Rows[i]["TotaleFinale"].ToString().Trim(), 3) + ";";

                // Shoot Off (Sp): divide la stringa
                string spAll = cc.Rows[i]["SerieB"].ToString().Trim().Replace("+", "");
                // '+' is removed before splitting, so "+3 +2" gives the values "3" and "2".
                string[] colpi = string.IsNullOrEmpty(spAll) ? new string[0] : spAll.Split(new[] { ';', ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                for (int k = 0; k < 3; k++)
                {
                    // PadLeft turns "7" into "07", and missing shots become "00".
                    concat += (k < colpi.Length ? colpi[k].PadLeft(2, '0') : "00") + ";";
                }

                // The record closes with six "00" fields, a "0" and the first 10 characters of the
                // start date.
                concat += "00;00;00;00;00;00;0;" + programma.Rows[0]["Data_Inizio"].ToString().Trim().Substring(0, 10) + ";";

                // Scrittura
                System.IO.File.AppendAllText(nomefile, concat + Environment.NewLine);
            }
        }
        /// <summary>
        /// Left-justifies text in a fixed width. null counts as empty, longer text is cut, and
        /// shorter text is padded on the right: ("ABC", 5) gives "ABC  " and ("ABCDEF", 4) gives
        /// "ABCD".
        /// </summary>
        private static string LSet(string input, int totalWidth)
        {
            if (input == null) input = "";
            if (input.Length > totalWidth) input = input.Substring(0, totalWidth);
            return input.PadRight(totalWidth);
        }

        // Right-Justify (Per numeri cattura spazi a sinistra)
        private static string RSet(string input, int totalWidth)
        {
            // Right-justifies with spaces: ("42", 4) gives "  42". Longer text is cut and keeps
            // its left part: ("12345", 3) gives "123".
            if (input == null) input = "";
            if (input.Length > totalWidth) input = input.Substring(0, totalWidth);
            return input.PadLeft(totalWidth);
        }
        // Right-Justify con zeri a sinistra
        private static string RSet0(string input, int totalWidth)
        {
            // Adds zeros on the left up to the width and never cuts: ("7", 3) gives "007" and
            // ("1234", 3) gives "1234". A sign counts as a character.
            if (input == null) input = "";
            string zeri = "";
            if (input.Length < totalWidth)
            {
                for (int i = 1; i <= totalWidth - (input.Length); i++)
                    zeri = zeri + "0";
            }
            return zeri + input;
        }
        /// <summary>
        /// Returns ncara spaces; zero or a negative count gives "".
        /// </summary>
        internal static string Blanks(int ncara)
        {
            string sp = "";
            for (int i = 1; i <= ncara; i++)
                sp = " " + sp;
            return sp;
        }

        /// <summary>
        /// Same behaviour as RSet: spaces on the left, and longer text is cut to its left part.
        /// </summary>
        internal static string FitPadLeft(string input, int totalWidth)
        {
            if (input == null) input = "";
            if (input.Length > totalWidth) input = input.Substring(0, totalWidth);
            return input.PadLeft(totalWidth);
        }

        /// <summary>
        /// Same behaviour as RSet0: ("12", 4) gives "0012", and longer text is kept whole.
        /// </summary>
        internal static string ZeroPadLeft(string input, int totalWidth)
        {
            if (input == null) input = "";
            string zeri = "";
            if (input.Length < totalWidth)
            {
                for (int i = 1; i <= totalWidth - (input.Length); i++)
                    zeri = zeri + "0";
            }
            return zeri + input;
        }
        /// <summary>
        /// Same behaviour as LSet; the individual text writer uses it for every text field.
        /// </summary>
        internal static string FitPadRight(string input, int totalWidth)
        {
            if (input == null) input = "";
            if (input.Length > totalWidth) input = input.Substring(0, totalWidth);
            return input.PadRight(totalWidth);
        }
        /// <summary>
        /// Same behaviour as Blanks: ncara spaces, or "" for zero or less.
        /// </summary>
        internal static string Spaces(int ncara)
        {
            string sp = "";
            for (int n = 1; n <= ncara; n++)
                sp = " " + sp;
            return sp;
        }

        /// <summary>
        /// Same behaviour as FitPadLeft.
        /// </summary>
        internal static string FitPadLeftWidth(string input, int totalWidth)
        {
            if (input == null) input = "";
            if (input.Length > totalWidth) input = input.Substring(0, totalWidth);
            return input.PadLeft(totalWidth);
        }

        /// <summary>
        /// Same behaviour as ZeroPadLeft; the team text writer uses it for numbers and positions.
        /// </summary>
        internal static string ZeroPadLeftWidth(string input, int totalWidth)
        {
            if (input == null) input = "";
            string zeri = "";
            if (input.Length < totalWidth)
            {
                for (int i = 1; i <= totalWidth - (input.Length); i++)
                    zeri = zeri + "0";
            }
            return zeri + input;
        }
        /// <summary>
        /// Same behaviour as FitPadRight; the team text writer uses it for text fields.
        /// </summary>
        internal static string FitPadRightWidth(string input, int totalWidth)
        {
            if (input == null) input = "";
            if (input.Length > totalWidth) input = input.Substring(0, totalWidth);
            return input.PadRight(totalWidth);
        }
        /// <summary>
        /// Parses an optional sign, digits and one decimal point with the invariant culture,
        /// ignoring surrounding spaces, and returns the number as invariant text: "007" gives "7",
        /// " 12.50" gives "12.50", and "-3" gives "-3". null, blank text, a comma or letters throw
        /// a FormatException.
        /// </summary>
        private static string NumeroSql(string valore)
        {
            decimal numero = decimal.Parse((valore ?? "").Trim(), System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
            return numero.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Wraps the value in strong tags on summary rows; the value is otherwise returned
        /// unchanged.
        /// </summary>
        private static string FormatRigaRiepilogo(string value, bool isRiepilogo)
        {
            return isRiepilogo ? "<strong>" + value + "</strong>" : value;
        }

    }

}
