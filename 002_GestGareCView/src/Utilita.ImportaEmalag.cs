/*
 * Holds the import actions of the Utilita page. One action picks an importer in
 * GestGare25Utility.Class1 from the suffix of the selected text file's name. Another converts a
 * card file. A competition is chosen through a modal dialog that hands year, race and name back
 * through the static GP fields. A .ga2ex export is imported in steps: seleziona_emalag picks the
 * path and importa_emalag checks the year and race fields. Leggi then turns the file into
 * per-section row dictionaries cleaned by Pulisci and SoloCifre. From these, categories,
 * qualifications, entrants, batteries and battery positions are written to gestgaredb through
 * MainWindow._controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using GestGare25Utility;
using GestGareC_Controller;
using GestGareC_Model;
using MimeKit;
using MailKit.Net.Smtp;

using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Data;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Utilita.xaml
    /// </summary>
    public partial class Utilita : Page
    {

        /// <summary>
        /// The importer is chosen from the file name without folder and extension. Its last two
        /// characters decide, and when they are "25" the two characters before them decide instead.
        /// Example: "C:\x\ABRI25.txt" gives "ABRI25", whose suffix "25" leads to "RI" and
        /// ImportaTXT. "ABRT" goes straight to ImportaTXT_Squadre.
        /// </summary>
        private void bImportaFitav_Click(object sender, RoutedEventArgs e)
        {
            // An empty label means no file has been chosen, so the handler stops before any
            // parsing.
            if (lFileFitav.Content.ToString().Trim() == "")
            {
                System.Windows.MessageBox.Show("Prego Selezionare il file");
                return;
            }
            
            String[] partifile = lFileFitav.Content.ToString().Trim().Split('\\');
            // Splitting on '.' keeps only the text before the first dot, so "AB.RI.txt" yields
            // "AB".
            String[] partifilerepository = partifile[partifile.Length-1].Split('.');
            string sTipoFile = partifilerepository[0];
            try
            {
                // Names shorter than two characters, or "25" names shorter than four, make
                // Substring throw; the catch below shows that message.
                switch (sTipoFile.Substring(sTipoFile.Length - 2, 2))
                {
                    case "25":
                        switch (sTipoFile.Substring(sTipoFile.Length - 4, 2))
                        {
                            case "RI": 
                                GestGare25Utility.Class1.ImportaTXT(lFileFitav.Content.ToString().Trim());
                                break;
                            case "RT":
                                GestGare25Utility.Class1.ImportaTXT_Squadre(lFileFitav.Content.ToString().Trim());
                                break;
                            default:
                                System.Windows.MessageBox.Show("File non valido");
                                    break;
                        }
                        break;
                    case "RI":
                        GestGare25Utility.Class1.ImportaTXT(lFileFitav.Content.ToString().Trim());
                        break;
                    case "RT":
                        GestGare25Utility.Class1.ImportaTXT_Squadre(lFileFitav.Content.ToString().Trim());
                        break;
                    default:
                        System.Windows.MessageBox.Show("File non valido");
                        break;
                }
            }
            catch (Exception ee)
            {
                // The return skips the completion message, so it appears only when nothing threw.
                System.Windows.MessageBox.Show(ee.Message);
                return;
            }



            System.Windows.MessageBox.Show("Elaborazione Completata");
        }




        private void bCercaFitavTessera_Click(object sender, RoutedEventArgs e)
        {
            lFileFitavTessera.Content = SelezionaFileTxt();
        }

        private void bConvertiFitavTessera_Click(object sender, RoutedEventArgs e)
        {
            if (lFileFitavTessera.Content.ToString().Trim() == "")
            {
                System.Windows.MessageBox.Show("Prego Selezionare il file");
            }
            else 
            {
                // The path is taken from the label trimmed; the confirmation text tells the user
                // which folder receives the output.
                GestGare25Utility.Class1.ConvertiTessera(lFileFitavTessera.Content.ToString().Trim());
                System.Windows.MessageBox.Show("Elaborazione Completata! Il file è stato creato nella Cartella GestGare25\\RisFitav");
            }
        }

        private void bCercaExt_Click(object sender, RoutedEventArgs e)
        {
            // Clearing GP before the modal dialog keeps values left by an earlier use from showing
            // up if the dialog sets nothing.
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";

            SelezionaGara sgFE = new SelezionaGara();
            sgFE.ShowDialog();

            // The dialog is modal, so GP is read only after it closes.
            tAnnoExt.Text = GP.anno;
            tGaraExt.Text = GP.gara;
            lDenominazioneExt.Content = GP.denominazione;

            // GP is cleared again so these values do not leak into the next user of the shared
            // fields.
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
        }

        private string seleziona_emalag()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "File Supportati (*.ga2ex)|*.ga2ex|Tutti i file (*.*)|*.*";
            dialog.Title = "Seleziona il file (.ga2ex)";

            // ShowDialog returns a nullable bool, so only an explicit true counts as a chosen
            // file.
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            // An empty string signals cancellation to callers, which check for it.
            return "";
        }

        private void daGGaExt_Click(object sender, RoutedEventArgs e)
        {
            string sFile = seleziona_emalag();
            if (sFile == "")
                return;
            importa_emalag(sFile);
        }


        /// <summary>
        /// Only lines of these four sections are kept; lines of any other section are skipped
        /// before their payload is split.
        /// </summary>
        private static readonly HashSet<string> SezioniRichieste = new HashSet<string>
            { "Categorie", "Qualifiche", "Iscritti", "Batterie" };

        /// <summary>
        /// Each useful line looks like "[Name] payload", and the payload starts two characters
        /// after ']'. A payload whose first field is "ID" is a header: its non-empty names become
        /// the section's columns and create its row list. Later lines become rows by mapping values
        /// to columns by position; extra values are dropped and missing ones leave the key absent.
        /// Lines before a header are ignored, and a second header replaces the columns but keeps
        /// earlier rows. Example: "[Categorie] ID;Descrizione;" then "[Categorie] 3;'Senior'" gives
        /// one row {ID:"3", Descrizione:"Senior"}.
        /// </summary>
        public static Dictionary<string, List<Dictionary<string, string>>> Leggi(string percorso)
        {

            var tables = new Dictionary<string, List<Dictionary<string, string>>>();
            var colonne = new Dictionary<string, string[]>();

            foreach (string riga in File.ReadLines(percorso))
            {
                if (string.IsNullOrWhiteSpace(riga) || riga[0] != '[') continue;

                int fine = riga.IndexOf(']');
                if (fine < 0) continue;

                string nomeTabella = riga.Substring(1, fine - 1);
                if (!SezioniRichieste.Contains(nomeTabella)) continue; // skip veloce

                string payload = riga.Substring(fine + 2);
                var val = payload.Split(';');

                if (val.Length > 0 && val[0] == "ID")
                {
                    colonne[nomeTabella] = val
                        .Where(c => c.Length > 0)
                        .ToArray();
                    if (!tables.ContainsKey(nomeTabella))
                        tables[nomeTabella] = new List<Dictionary<string, string>>();
                }
                else
                {
                    if (!colonne.TryGetValue(nomeTabella, out var cols)) continue;

                    var row = new Dictionary<string, string>();
                    for (int i = 0; i < cols.Length && i < val.Length; i++)
                        row[cols[i]] = Pulisci(val[i]);

                    tables[nomeTabella].Add(row);
                }
            }

            return tables;
        }

        private static string Pulisci(string valore)
        {
            // Values are trimmed first, so " NULL " also becomes null and quotes are checked on
            // the trimmed text.
            valore = valore.Trim();
            if (valore == "NULL") return null;
            // rimuove gli apici SQL: '2026-05-02' -> 2026-05-02
            if (valore.Length >= 2 && valore[0] == '\'' && valore[valore.Length - 1] == '\'')
                return valore.Substring(1, valore.Length - 2);
            return valore;
        }

        /// <summary>
        /// Keeps only digits and restores a leading minus when the text, ignoring leading spaces,
        /// starts with '-'. Example: " -1a2" gives "-12", "abc" gives "", and null passes through
        /// as null.
        /// </summary>
        private static string SoloCifre(string valore)
        {
            if (valore == null) return valore;
            string cifre = new string(valore.Where(ch => char.IsDigit(ch)).ToArray());
            return valore.TrimStart().StartsWith("-") && cifre.Length > 0 ? "-" + cifre : cifre;
        }



        private void importa_emalag(string file)
        {
            try
            {
                // Both fields must parse as integers because they are placed unquoted into every
                // query below.
                if (!int.TryParse(tAnnoExt.Text, out _) || !int.TryParse(tGaraExt.Text, out _))
                {
                    System.Windows.MessageBox.Show("Anno o Gara non validi");
                    return;
                }

                string sQuery = "";
                // A section with no header line is absent from the result, so indexing it below
                // throws KeyNotFoundException and the catch shows the message.
                Dictionary<string, List<Dictionary<string, string>>> dati = Leggi(file);


                // Each category's Descrizione is used as both code and description, with 1 as the
                // third value. It is inserted only when no tabcategorie row already has that
                // Codice.
                foreach (var categoria in dati["Categorie"])
                {
                    sQuery = "select * from gestgaredb.tabcategorie where Codice ='" + MainWindow._controller.Safe(categoria["Descrizione"]) + "'";
                    var dt_categorie = MainWindow._controller.EseguiQuery(sQuery);

                    if(dt_categorie.Rows.Count == 0)
                    {
                        sQuery = "insert into gestgaredb.tabcategorie values ('" + MainWindow._controller.Safe(categoria["Descrizione"]) 
                            + "', '" + MainWindow._controller.Safe(categoria["Descrizione"]) + "', 1)";
                        MainWindow._controller.EseguiQueryGenerica(sQuery);
                    }
                }

                // Qualifications follow the same rule as categories, against tabqualifiche.
                foreach (var qualifica in dati["Qualifiche"])
                {
                    sQuery = "select * from gestgaredb.tabqualifiche where Codice ='" + MainWindow._controller.Safe(qualifica["Descrizione"]) + "'";
                    var dt_qualifiche = MainWindow._controller.EseguiQuery(sQuery);

                    if (dt_qualifiche.Rows.Count == 0)
                    {
                        sQuery = "insert into gestgaredb.tabqualifiche values ('" + MainWindow._controller.Safe(qualifica["Descrizione"])
                            + "', '" + MainWindow._controller.Safe(qualifica["Descrizione"]) + "', 1)";
                        MainWindow._controller.EseguiQueryGenerica(sQuery);
                    }
                }

                // Each entrant row is inserted with IdGara taken by subquery from programma for
                // the same year and race. Progressivo is the digits of Niscrizione, Reiscrizione
                // is 0 and the name is "Cognome Nome".
                foreach (var iscritto in dati["Iscritti"])
                {
                    sQuery = "Insert into gestgaredb.iscrizioni (IdGara, Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Tessera, Categoria, Qualifica) values (";
                    sQuery = sQuery + "(select id from gestgaredb.programma where Anno = " + tAnnoExt.Text + " and Gara = " + tGaraExt.Text + "), ";
                    sQuery = sQuery + tAnnoExt.Text + " , " + tGaraExt.Text +", " + SoloCifre(iscritto["Niscrizione"]) + ", 0,'" + MainWindow._controller.Safe(iscritto["Cognome"] + " " + iscritto["Nome"]) + "', ";
                    sQuery = sQuery + "'" + MainWindow._controller.Safe(iscritto["Tessera"]) + "', ";
                    // The file links entrants to categories and qualifications by ID. A linear
                    // scan turns that ID into the description, and an empty string is written when
                    // none matches.
                    bool trovato = false;
                    foreach (var categoria in dati["Categorie"])
                    {
                        if(categoria["ID"] == iscritto["IDcategoria"])
                        {
                            sQuery = sQuery + "'" + MainWindow._controller.Safe(categoria["Descrizione"]) + "' , ";
                            trovato = true;
                            break;
                        }
                    }

                    if (!trovato)
                        sQuery = sQuery + "'', ";

                    trovato = false;
                    foreach (var qualifica in dati["Qualifiche"])
                    {
                        if (qualifica["ID"] == iscritto["IDqualifica"])
                        {
                            sQuery = sQuery + "'" + MainWindow._controller.Safe(qualifica["Descrizione"]) + "' ";
                            trovato = true;
                            break;
                        }
                    }

                    if (!trovato)
                        sQuery = sQuery + "''";

                    sQuery = sQuery + ")";
                    MainWindow._controller.EseguiQueryGenerica(sQuery);


                }


                // Data_Inizio is the race's first day; Rows[0] needs the programma row to exist,
                // otherwise the exception reaches the catch.
                sQuery = "select Data_Inizio from gestgaredb.programma where anno = " + tAnnoExt.Text + " and gara = " + tGaraExt.Text;
                var dt_iniziogara = MainWindow._controller.EseguiQuery(sQuery);
                DateTime dtGara = Convert.ToDateTime(dt_iniziogara.Rows[0]["Data_Inizio"]);


                foreach (var batteria in dati["Batterie"])
                {
                    // Only batteries whose Tipo is exactly "0" are imported; all others are
                    // skipped.
                    if (batteria["Tipo"] != "0")
                        continue;
                    string sBatteria = SoloCifre(batteria["Progressivo"]);
                    string sCampoProg = MainWindow._controller.Safe(batteria["Campo"]);
                    string sSerie = MainWindow._controller.Safe(batteria["Serie"]);
                    string sGiorno = SoloCifre(batteria["Giorno"]);
                    string sNumBatteria = SoloCifre(batteria["Nbatteria"]);

                    // An existing battery is matched on year, race, physical field, day, series
                    // and Squadra, which holds Nbatteria.
                    sQuery = "select * from gestgaredb.batterie where anno = " + tAnnoExt.Text + " and gara = " + tGaraExt.Text + " and CampoFisico = '" + sCampoProg +
                             "' and Giorno = " + sGiorno + " and Serie = '" + sSerie + "' and Squadra = " + sNumBatteria;

                    var dt_batteria = MainWindow._controller.EseguiQuery(sQuery);
                    string id_batteria = "";
                    if (dt_batteria.Rows.Count == 0)
                    {
                        // A new battery's slot is one more than the number of batteries already on
                        // the same field and day. Its time is 09:00 plus 30 minutes per earlier
                        // slot, so two existing batteries give slot 3 and "10:00".
                        int posizionebatteria = 1;
                        sQuery = "select * from gestgaredb.batterie where anno = " + tAnnoExt.Text + " and gara = " + tGaraExt.Text + " and CampoFisico = '" + sCampoProg +
                             "' and Giorno = " + sGiorno + " ";
                        var dt_progbatteria = MainWindow._controller.EseguiQuery(sQuery);
                        if (dt_progbatteria.Rows.Count != 0)
                        {
                            posizionebatteria = dt_progbatteria.Rows.Count + 1;
                        }

                        var startTime = new TimeSpan(9, 0, 0);
                        int minuti = 30;

                        var orario = startTime + TimeSpan.FromMinutes(minuti * (posizionebatteria - 1));
                        string or = orario.ToString(@"hh\:mm");

                        sQuery = "insert into gestgaredb.batterie (IdGara, Anno, Gara, Giorno, Campo, Batteria, Squadra, Serie, Orario, Data, \r\n" +
                            "                            Statino, Descrizione, Gruppo, Tipo, NPiattelli, DesTabellone, Stato, Tipo_Serie, MatPom, Manuale, Flag_Stato, \r\n" +
                            "                            CampoFisico, Aggiornata, consuntivata, AcqBox, MaxComponenti) values (";
                        sQuery = sQuery + "(select id from gestgaredb.programma where Anno = " + tAnnoExt.Text + " and Gara = " + tGaraExt.Text + "),";
                        sQuery = sQuery + tAnnoExt.Text + " , " + tGaraExt.Text + ", ";
                        // The Campo column gets the sequenza of the named field in programma_campi
                        // for this race, while CampoFisico keeps the name itself.
                        sQuery = sQuery + sGiorno + ", (select sequenza from gestgaredb.programma_campi where idprogramma in (select id from gestgaredb.programma where Anno = " + tAnnoExt.Text + " and Gara = " + tGaraExt.Text + ") and Campo =  '" + sCampoProg + "'), "
                            + sBatteria + " , " + sNumBatteria + " , '" + sSerie + "', '" + or + "' ,";

                        // Day 1 is the start date, so Giorno "3" gives Data_Inizio plus two days.
                        DateTime gg = dtGara.AddDays(Convert.ToInt32(sGiorno) - 1);
                        sQuery = sQuery + "'" + gg.ToString("yyyy-MM-dd") + "' , null,'',null,null,null,null,0,null,'M',0,1,'" + sCampoProg + "',0, 0,0,6)";


                        MainWindow._controller.EseguiQueryGenerica(sQuery);

                        // The new battery's id is read back as the highest id in batterie.
                        sQuery = "select id from gestgaredb.batterie order by id desc limit 0,1";
                        id_batteria = MainWindow._controller.EseguiQuery(sQuery).Rows[0][0].ToString().Trim();
                    }
                    else
                    {
                        // For an existing battery the id is read by Batteria (the Progressivo
                        // digits) and squadra; Rows[0] requires such a row.
                        sQuery = "select id from gestgaredb.batterie where anno = " + tAnnoExt.Text + " and gara = " + tGaraExt.Text + " and CampoFisico = '" + sCampoProg +
                             "' and Giorno = " + sGiorno + " and Batteria = " + sBatteria + " and squadra = " + sNumBatteria;
                        id_batteria= MainWindow._controller.EseguiQuery(sQuery).Rows[0][0].ToString().Trim();
                    }

                    // Slots 1 to 6 come from columns IDtiratore1 to IDtiratore6. A NULL or
                    // non-numeric value skips the slot, because TryParse fails on null.
                    for (int i = 1; i <= 6; i++)
                    {
                        bool ris = int.TryParse(batteria["IDtiratore" + i.ToString().Trim()], out int tmp);
                        if (!ris)
                            continue;

                        string pettorale = "0";
                        string reiscrizione = "";
                        string partenza = "";
                        int buoni = 0;
                        int zeri = 0;

                        // The entrant whose ID matches the slot gives the bib number (default "0")
                        // and the Niscrizione digits. It also gives the Serie<series> string,
                        // which counts as the result: '1' are hits and '0' misses, so "11010"
                        // gives 3 and 2.
                        foreach (var tiratore in dati["Iscritti"])
                        {
                            if (tiratore["ID"] == batteria["IDtiratore" + i.ToString().Trim()])
                            {
                                pettorale = SoloCifre(tiratore["Npettorale"]);
                                if (string.IsNullOrEmpty(pettorale)) pettorale = "0";
                                reiscrizione = SoloCifre(tiratore["Niscrizione"]);
                                partenza = tiratore["Serie" + sSerie] ?? "";
                                buoni = partenza.Count(f => f == '1');
                                zeri = partenza.Count(f => f == '0');
                                break;
                            }
                        }

                        // When no entrant matches, or Niscrizione has no digits, no position row
                        // is written for the slot.
                        if (string.IsNullOrEmpty(reiscrizione))
                            continue;

                        // Posizione is the slot index 1 to 6, and Progressivo holds the entrant's
                        // Niscrizione digits. The raw result string goes into Piattelli1, with
                        // Reiscrizione fixed at 0.
                        sQuery = "insert into gestgaredb.batterie_posizione (IdBatteria, Posizione, Progressivo, Reiscrizione, Pettorale, Piattelli1, Piattelli2, Buoni, Zeri, Stato, Macchina) values (";
                        sQuery = sQuery + id_batteria + ", " + i.ToString() + ", " + reiscrizione + " , 0, " + pettorale + ", ";
                        sQuery = sQuery + "'" + MainWindow._controller.Safe(partenza) + "', null, " + buoni.ToString() + "," + zeri.ToString() + ",'','')";
                        MainWindow._controller.EseguiQueryGenerica(sQuery);

                        // Any recorded hit or miss marks the whole battery as consuntivata; a slot
                        // with an empty result string leaves the flag unchanged.
                        if (buoni != 0 || zeri != 0)
                        {
                            sQuery = "update gestgaredb.batterie set consuntivata = 1 where id = " + id_batteria;
                            MainWindow._controller.EseguiQueryGenerica(sQuery);
                        }

                    }



                }

                // Reached only when every section was processed without an exception.
                System.Windows.MessageBox.Show("Importazione completata");
            }
            catch (Exception ee)
            {
                System.Windows.MessageBox.Show(ee.Message);
            }
        }

        private void daGGaGG25Completo_Click(object sender, RoutedEventArgs e)
        {
            // The bulk import runs in its own modal window, and this handler just waits for it to
            // close.
            ImportazioneMassivaGestGare sgFE = new ImportazioneMassivaGestGare();
            sgFE.ShowDialog();
        }
    }
}
