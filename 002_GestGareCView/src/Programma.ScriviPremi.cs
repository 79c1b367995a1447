/*
 * Validates and stores prize rows for the race held in MainWindow.glo (idgara, anno, gara),
 * sending every write through MainWindow._controller. _01_ScriviPremi checks the form, then picks
 * a new group number or reuses the one in tGruppoPremio, and writes a single premi row. When
 * Riservato is "N" it also rewrites the detail and series links and resets the form.
 * _01_ScriviPremiRiservati deletes any earlier reserved set and writes one premi row per row of
 * dtPremiRiservati, each with its selections and amounts. It then has the controller recompute the
 * counts and patches premi and premi_importi. The group text boxes carry assigned numbers from one
 * call, or one loop pass, to the next. That decides whether a later save allocates a new group or
 * reuses the existing one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ServiceProcess;
using GestGare25Utility;
using GestGareC_Controller;
using GestGareC_Model;

using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.Remoting.Messaging;
using GestGareC_View.GestioneEventi;

namespace GestGareC_View
{
    public partial class Programma : Page, Interface1
    {
        /// <summary>
        /// Returns false after showing a message at the first check that fails, before anything is
        /// written. On success it stores one premi row whose Riservato column is the argument. Only
        /// when Riservato is "N" does it go on to write detail and series data and clear the form.
        /// </summary>
        private bool _01_ScriviPremi(string Riservato)
        {
            // A category or qualification counts as chosen when its cell is painted Blue. The scan
            // skips the first row and the first column of dgCatQuaPremi and stops at the first
            // condition met for the whole grid.
            bool xFound = false;
            string xSQL = "";
            int xValore, xGruppo;
            decimal xValoreDecimale;
            int a;
            decimal b;
            DataRow dr;

            for (int r = 1; r < dgCatQuaPremi.Items.Count; r++) // inizia da 1 per saltare la 1° riga
            {
                DataRowView drv = (DataRowView)dgCatQuaPremi.Items[r];
                for (int c = 1; c < dgCatQuaPremi.Columns.Count; c++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(r);
                    DataGridCell cell = GetCellIndex(row, c);

                    // Brush equality here is a reference comparison, so a cell only matches when
                    // it holds the shared Brushes.Blue instance, not any other blue brush.
                    if (cell.Background == Brushes.Blue)
                    {
                        xFound = true;
                    }
                }
            }

            if (!xFound)
            {
                MessageBox.Show("Selezionare categoria e/o qualifica");
                return false;
            }

            if (tDescrizionePremio.Text.Trim() == "")
            {
                MessageBox.Show("Inserire la descrizione");
                return false;
            }

            // xBool is not declared in this method and is reused by every TryParse below. The
            // prize count must be an integer and, by the next check, greater than zero.
            xBool = int.TryParse(tNumeroPremi.Text, out xValore);

            if (!xBool)
            {
                MessageBox.Show("Inserire un valore numero in 'Numero Premi'");
                return false;
            }

            if (xValore <= 0)
            {
                MessageBox.Show("Numero Premi non valido");
                return false;
            }

            if (cbTipoFinalePremi.SelectedIndex < 0)
            {
                cbTipoFinalePremi.Text = "N - A Sommatoria";
                cbTipoFinalePremi.SelectedIndex = 0;
            }
            
            if (cbPer.SelectedIndex < 0)
            {
                MessageBox.Show("Indicare se per Categoria, Qualifica o Entrambi");
                return false;
            }

            // The total amount is parsed with the current culture and stored as Importo_Lordo.
            xBool = decimal.TryParse(tTotalePremi.Text, out xValoreDecimale);

            if (!xBool)
            {
                MessageBox.Show("Indicare i premi");
                return false;
            }

            // nel dettaglio premi selezionati ci deve essere lo stesso numero del totale premi
            var _newValue = 0;
            // Column 0 of each detail row holds a count, and the counts must add up to Numero
            // Premi; for example rows 3, 2 and 5 give 10 and pass only if tNumeroPremi is 10. The
            // last item of the grid is left out of the sum.
            for (int c = 0; c < dgDettaglioPremio.Items.Count-1; c++)
            {
                DataRowView drv = (DataRowView)dgDettaglioPremio.Items[c];
                var _valore = 0;
                xBool = int.TryParse(drv.Row.ItemArray[0].ToString().Trim(), out _valore);
                if (!xBool)
                {
                    MessageBox.Show("Valore non valido in lista premi");
                    return false;
                }
                _newValue = _newValue + _valore;
            }
            if (_newValue != xValore)
            {
                MessageBox.Show("Il totale premi non corrisponde a quello dichiarato");
                return false;
            }
            
            // Numero premi
            a = xValore;

            // Valore Ritenuta
            xBool = decimal.TryParse(tAliquota.Text, out b);
            if (!xBool)
            {
                MessageBox.Show("Valore % Ritenuta non valido");
                return false;
            }

            // Gruppo
            xGruppo = 0;
            // An empty group box means a new group: it takes the highest Gruppo for this year and
            // race plus one, so a maximum of 7 gives 8. With no rows at all it stays 0.
            if (tGruppoPremio.Text == "")
            {
                xSQL = "Select Gruppo from gestgaredb.premi where Anno = " + Convert.ToInt32(tAnno.Text).ToString() + " and Gara = " + Convert.ToInt32(tGara.Text).ToString() + " order by Gruppo desc limit 0,1";
                DataTable dt = MainWindow._controller.EseguiQuery(xSQL);
                if (dt.Rows.Count > 0)
                {
                    xGruppo = Convert.ToInt32(dt.Rows[0][0].ToString().Trim()) + 1;
                }
            }
            else
            {
                // controlla se i premi sono stati assegnati in ricevutepremi
                int xGruppoEsistente = Convert.ToInt32(tGruppoPremio.Text);
                // Reusing an existing group is refused once any ricevutepremi row exists for it,
                // so prizes that already have receipts are not overwritten.
                xSQL = "SELECT * FROM gestgaredb.ricevutepremi where AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + xGruppoEsistente.ToString();
                DataTable dt = MainWindow._controller.EseguiQuery(xSQL);
                if (dt.Rows.Count > 0)
                {
                    MessageBox.Show("Sono state già generate le ricevute premi per questa gara. Impossibile continuare");
                    return false;
                }
                xGruppo = xGruppoEsistente;
            }

            // Values are filled by position below, so the column order here must match the index
            // comments and what _01C_ScriviPremi expects.
            DataTable dt_premi = new DataTable();
            dt_premi.Columns.Add("IDGara", typeof(int));        // 0
            dt_premi.Columns.Add("Anno", typeof(int));          // 1
            dt_premi.Columns.Add("Gara", typeof(int));          // 2
            dt_premi.Columns.Add("Gruppo", typeof(int));        // 3
            dt_premi.Columns.Add("Numero_Premi", typeof(int));  // 4
            dt_premi.Columns.Add("Descrizione", typeof(string));// 5
            dt_premi.Columns.Add("Importo_Lordo",typeof(decimal));// 6
            dt_premi.Columns.Add("Ritenuta_Acconto", typeof(decimal));// 7
            dt_premi.Columns.Add("Reintegro", typeof(decimal)); // 8
            dt_premi.Columns.Add("Ripartizione_Percentuale", typeof(string));   // 9
            dt_premi.Columns.Add("ContaReiscritti",typeof(string)); // 10 Conta Reiscritti nella ripartizione
            dt_premi.Columns.Add("Consolazione",typeof(int));   // 11
            dt_premi.Columns.Add("TipoFinale", typeof(string)); // 12
            dt_premi.Columns.Add("ClaSpe", typeof(string)); // 13
            dt_premi.Columns.Add("Tipo", typeof(string)); // 14
            dt_premi.Columns.Add("Riservato", typeof(string));    // 15
            dt_premi.Columns.Add("GruppoPremioRiservato", typeof(int)); // 16
            dt_premi.Columns.Add("Giorno", typeof(string)); // 17

            dr = dt_premi.NewRow();
            dr[0] = MainWindow.glo.idgara;
            dr[1] = MainWindow.glo.anno;
            dr[2] = MainWindow.glo.gara;
            dr[3] = xGruppo;
            dr[4] = a;
            dr[5] = tDescrizionePremio.Text;
            dr[6] = xValoreDecimale;
            dr[7] = b;
            dr[8] = 0;
            dr[9] = "N";
            // ContaReiscritti is "N" for ordinary prizes; for any other Riservato value it is "S"
            // only when the checkbox is ticked.
            dr[10] = Riservato == "N" ? "N" : cbEscludiPremiAssegnati.IsChecked == true ? "S" : "N";
            dr[11] = "0";
            // Keeps the text between the first ':' and the first '-' after it, so an item whose
            // text ends in ": N - A Sommatoria" yields "N".
            dr[12] = cbTipoFinalePremi.Items[cbTipoFinalePremi.SelectedIndex].ToString().Trim().Split(':')[1].Split('-')[0].Trim();
            // Index 0 of cbClaSpePremi stands for no choice and stores an empty string; otherwise
            // the text before the first '-' is kept, with no ':' split.
            dr[13] = cbClaSpePremi.SelectedIndex == 0 ? "" : cbClaSpePremi.Items[cbClaSpePremi.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            dr[14] = cbPer.Items[cbPer.SelectedIndex].ToString().Trim().Split(':')[1].Split('-')[0].Trim();
            dr[15] = Riservato;
            int _tipo = 0;
            dr[16] = _tipo; // vale solo se riservato = S
            // The day code is the text before the first '-' of the selected cbGiornoPremio item.
            dr[17] = cbGiornoPremio.Items[cbGiornoPremio.SelectedIndex].ToString().Split('-')[0].ToString().Trim();
            dt_premi.Rows.Add(dr);

            // On failure the method returns before tGruppoPremio is updated, so the group number
            // shown is still the old one.
            if (!MainWindow._controller._01C_ScriviPremi(dt_premi))
            {
                MessageBox.Show("Errore nella memorizzazione dei premi");
                return false;
            }

            tGruppoPremio.Text = xGruppo.ToString();

            // The ID of the row just stored is found by year, race and group, so Gruppo has to be
            // unique within a race for Rows[0] to be this prize.
            if (Riservato == "N")
            {
                xSQL = "select ID from gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + xGruppo.ToString();
                DataTable dt = MainWindow._controller.EseguiQuery(xSQL);

                // The detail rows are linked to the premi row by the ID just read.
                _01_ScriviDettaglioPremio(dt.Rows[0][0].ToString().Trim());

                // serie premi con eventuale cancellazione di quelli precedenti
                xSQL = "delete from gestgaredb.premi_serie where idpremio = " + dt.Rows[0][0].ToString().Trim();
                // Existing series links are deleted first and the ticked ones re-inserted, so
                // premi_serie ends up matching the checkboxes. Single quotes in a name are doubled
                // so the value stays inside the SQL literal.
                MainWindow._controller.EseguiQueryGenerica(xSQL);

                for(int xInd=0;xInd<cSeriePremi.Items.Count; xInd++)
                {
                    MyItem xStri = (MyItem)cSeriePremi.Items[xInd];
                    if (xStri.IsSelected == true)
                    {
                        xSQL = "insert into gestgaredb.premi_serie values (" + dt.Rows[0][0].ToString().Trim() + " , '" + (xStri.Nome ?? "").Replace("'", "''") + "')";
                        MainWindow._controller.EseguiQueryGenerica(xSQL);
                    }
                }

                // Clearing the group box makes the next save allocate a new group. The rate
                // default uses a comma as the decimal separator, matching the culture-based parse
                // of tAliquota.
                tGruppoPremio.Text = "";
                tDescrizionePremio.Text = "";
                tAliquota.Text = "20,00";
                tNumeroPremi.Text = "";
                tTotalePremi.Text = "";
                cbTipoFinalePremi.SelectedIndex = 0;
                cbPer.SelectedIndex = 2;
                dgDettaglioPremio.ItemsSource = null;
                cbClaSpePremi.SelectedIndex = 0;

                // ripulisce Cat e Qua
                for (int r = 1; r < dgCatQuaPremi.Items.Count; r++) // inizia da 1 per saltare la 1° riga
                {
                    DataRowView drv = (DataRowView)dgCatGruppi.Items[r];
                    for (int c = 1; c < dgCatQuaPremi.Columns.Count; c++)
                    {
                        DataGridRow row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(r);
                        DataGridCell cell = GetCellIndex(row, c);
                        cell.Background = Brushes.White;
                    }
                }

                //Serie
                for (int xInd=0;xInd<cSeriePremi.Items.Count; xInd++)
                {
                    // The series checkboxes are cleared through IsSelected on each MyItem.
                    MyItem xStri = (MyItem)cSeriePremi.Items[xInd];
                    xStri.IsSelected = false;
                }
            }

            // 15/07/2024 il parametro serve per dire programma di aggiornare il tracking
            MainWindow._controller.EseguiQueryGenerica("UPDATE TRACKING SET PREMI=1 WHERE IDGARA = " + MainWindow.glo.idgara.ToString() + " AND GIORNO=1");

            // Reached after the tracking update, which runs for both Riservato values.
            return true;

        }

        // Funzione mista => si occupa di ottenenre una breve descrizione dai selezioni di premi riservati
        // che sono del tipo CAT;QUAL|CAT;QUAL e converte in Descrizione = CAT Cat_qual ecc

        private string _Ricava_Descrizione_Premi_Riservati(string input)
        {

            // Input is a list of "CAT;QUAL" pairs separated by '|'. Null or blank input gives an
            // empty description.
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            // Step 1: Split in tuple CAT + QUAL
            var gruppi = input
                .Split('|')
                .Select(chiave =>
                {
                    // A pair that lacks a part gets an empty string for it, and pairs where both
                    // parts are empty are dropped.
                    var parti = chiave.Split(';');
                    var cat = parti.Length > 0 ? parti[0].Trim() : "";
                    var qual = parti.Length > 1 ? parti[1].Trim() : "";
                    return (cat, qual);
                })
                .Where(x => !string.IsNullOrEmpty(x.cat) || !string.IsNullOrEmpty(x.qual))
                .ToList();

            // Step 2: Estrai solo le CAT
            var categorieUniche = gruppi
                .Select(x => x.cat)
                .Where(cat => !string.IsNullOrEmpty(cat))
                .Distinct()
                .ToList();

            // Step 3: raggruppa le qual per ciascuna CAT
            var categorieComplete = new List<string>();

            // --------------------------------------------------------------------------------------
            // Se c'è una sola categoria => prendi tutte le QUAL disponibili per quella CAT
            // --------------------------------------------------------------------------------------
            if (categorieUniche.Count == 1)
            {
                // With one category, all its distinct qualifications are listed in string order.
                // For example "24;3|24;1|24;3" gives "PREMI RISERVATI Categoria 24 Qual 1 3".
                // String order puts "10" before "2".
                var categoria = categorieUniche[0];

                var qualUniche = gruppi
                    .Where(x => x.cat == categoria && !string.IsNullOrEmpty(x.qual))
                    .Select(x => x.qual)
                    .Distinct()
                    .OrderBy(x => x)
                    .ToList();

                if (qualUniche.Count > 0)
                    categorieComplete.Add($"Categoria " + categoria + " Qual " + string.Join(" ", qualUniche));
                else
                    categorieComplete.Add("Categoria " + categoria);
            }
            // --------------------------------------------------------------------------------------
            // Se ci sono più categorie => raggruppa le CAT per ciascuna QUAL
            // --------------------------------------------------------------------------------------
            else
            {
                // With zero or several categories, entries are grouped by qualification in order
                // of first appearance, and entries with no qualification are dropped. For example
                // "24;3|25;3|25;1" gives "Categoria 24 25 Qual 3 – Categoria 25 Qual 1".
                var perQual = gruppi
                    .Where(x => !string.IsNullOrEmpty(x.qual))
                    .GroupBy(x => x.qual);

                foreach (var gruppo in perQual)
                {
                    var categorieUnicheForQual = gruppo
                        .Select(x => x.cat)
                        .Where(cat => !string.IsNullOrEmpty(cat))
                        .Distinct()
                        .OrderBy(cat => cat);

                    categorieComplete.Add("Categoria " + string.Join(" ", categorieUnicheForQual) + " Qual " + gruppo.Key);
                }
            }

            // Step 4: costruisci descrizione
            string risultato = "PREMI RISERVATI " + string.Join(" – ", categorieComplete);

            // Limita a 100 char
            if (risultato.Length > 100)
            {
                // Text over 100 characters is cut to 100, then back to the last space so no word
                // is split, then "..." is added. The result is at most 103 characters, and the
                // fixed prefix always contains a space.
                risultato = risultato.Substring(0, 100);

                int lastSpace = risultato.LastIndexOf(' ');

                if (lastSpace > 0)
                    risultato = risultato.Substring(0, lastSpace);

                risultato += "...";
            }

           return risultato;
        }

        
        /// <summary>
        /// Groups qualifications under each category as "C. cat Q. quals" and joins categories with
        /// " e ". For example "24;3|24;4|22" gives "Premi Riservati C. 24 Q. 3 4 e C. 22". It
        /// applies the same 100-character cut.
        /// </summary>
        private string _Ricava_Descrizione_Premi_Riservati_old(string input)
        {
            // Parsiuusta gli elementi (es: 24;3)
            var gruppi = input.Split('|').Select(g => g.Split(';')).Where(p => p.Length >= 1).Select(p => new
            {
                Categoria = p[0].Trim(),
                Qualifica = p.Length > 1 ? p[1].Trim() : ""
            });
            
            // Raggruppa per categoria
            var categorieConQualifiche = new Dictionary<string, List<string>>();

            foreach (var g in gruppi)
            {
                if (!categorieConQualifiche.ContainsKey(g.Categoria))
                    categorieConQualifiche[g.Categoria] = new List<string>();

                // A qualification is added to its category only once, so repeated pairs do not
                // repeat in the text.
                if (!string.IsNullOrEmpty(g.Qualifica) && !categorieConQualifiche[g.Categoria].Contains(g.Qualifica))
                    categorieConQualifiche[g.Categoria].Add(g.Qualifica);
            }

            // Costruisci la descrizione come "24 3 4 e 2" oppure "22"
            var descrizioniCategorie = new List<string>();

            foreach (var kvp in categorieConQualifiche)
            {
                string categoria = kvp.Key;
                string qualifiche = kvp.Value.Count > 0 ? string.Join(" ", kvp.Value) : "";
                if (!string.IsNullOrEmpty(qualifiche))
                    descrizioniCategorie.Add("C. " + categoria + " Q. " + qualifiche);
                else
                    descrizioniCategorie.Add("C. " + categoria);
            }

            // Unisci tutte le categorie in una stringa
            string _premiriservati = $"Premi Riservati " + string.Join(" e ", descrizioniCategorie);

            // Gestione per lunghezza massima di 100 caratteri
            if (_premiriservati.Length > 100)
            {
                _premiriservati = _premiriservati.Substring(0, 100);

                // Evita di tagliare a metà una parola
                int lastSpace = _premiriservati.LastIndexOf(' ');
                if (lastSpace > 0)
                    _premiriservati = _premiriservati.Substring(0, lastSpace);

                _premiriservati += "...";
            }

            return _premiriservati;
        }

        /// <summary>
        /// Writes one premi row per row of dtPremiRiservati, each with its selection string and
        /// amounts. Every row shares the reserved group number xGruppo, while each row gets its own
        /// Gruppo number, xPremioR. Afterwards it lets the controller recompute the per-row counts
        /// and rebinds the grid.
        /// </summary>
        private bool _01_ScriviPremiRiservati(string Riservato)
        {
            int temp, a;
            if (!int.TryParse(tNumeroPremiRiservati.Text, out temp))
            {
                MessageBox.Show("Valore Numero Premi Errato");
                return false;
            }

            // The withholding rate is converted with the current culture and stored unchanged on
            // every row.
            decimal b = Convert.ToDecimal(tAliquotaRiservati.Text);
            int xPremioR = 0;
            int xGruppo = 0;

            string xSql = "";

            // (21/12/2025) Cancella eventuali premi riservati precedenti
            if (tGruppoPremioRiservato.Text != "")
            {
                // When a reserved group already exists, all its premi rows are deleted first, so
                // saving again replaces the whole set instead of adding to it.
                xSql = "delete from gestgaredb.premi where Anno = " + Convert.ToInt32(tAnno.Text).ToString() + " and Gara = " + Convert.ToInt32(tGara.Text).ToString() + " and GruppoPremioRiservato = " + Convert.ToInt32(tGruppoPremioRiservato.Text).ToString();
                MainWindow._controller.EseguiQueryGenerica(xSql);
            }

            // Lo scopo principale è ripartire dalla dtPremiRiservati e scrivere i premi riservati
            //Descrizione	ID	Gruppo	NumeroPremi	Cat	Qual	Selezioni (cat-qual)	Vince	NumeroPremiRiservato
            // Cat e Qual sono i singoli record. Selezioni è la stringa che poi divideremo in Cat e Qual
            for (int x = 0; x < dtPremiRiservati.Rows.Count; x++)
            {
                // Column 3 of dtPremiRiservati is the row's prize count. It becomes Numero_Premi
                // and the multiplier for the gross amount.
                int conta = Convert.ToInt32(dtPremiRiservati.Rows[x][3].ToString().Trim());
                int xPremioRiservato = Convert.ToInt32(tNumeroPremiRiservati.Text);

                xSql = "";
                if (tGruppoPremioRiservato.Text =="")
                {
                    xSql = "Select GruppoPremioRiservato, Gruppo from gestgaredb.premi where Anno = " + Convert.ToInt32(tAnno.Text).ToString() + " and Gara = " + Convert.ToInt32(tGara.Text).ToString() + " order by GruppoPremioRiservato desc limit 0,1";
                    DataTable dtGruppo = MainWindow._controller.EseguiQuery(xSql);
                    if (dtGruppo.Rows.Count > 0)
                    {
                        // The highest GruppoPremioRiservato plus one gives the new reserved group;
                        // a NULL, read as an empty string, counts as 0, so it yields 1.
                        xGruppo = Convert.ToInt32(dtGruppo.Rows[0][0].ToString().Trim()=="" ? "0" : dtGruppo.Rows[0][0].ToString().Trim()) + 1;
                    }
                    xSql = "Select  Gruppo from gestgaredb.premi where Anno = " + Convert.ToInt32(tAnno.Text).ToString() + " and Gara = " + Convert.ToInt32(tGara.Text).ToString() + " order by Gruppo desc limit 0,1";
                    DataTable dtNorm = MainWindow._controller.EseguiQuery(xSql);
                    if (dtNorm.Rows.Count > 0)
                    {
                        // The first row's Gruppo is the highest ordinary Gruppo plus one, so it
                        // follows the prize groups already stored.
                        xPremioR = Convert.ToInt32(dtNorm.Rows[0][0].ToString().Trim()) + 1;
                    }
                }
                else
                {
                    if (x!=0)
                        xPremioR = Convert.ToInt32(tGruppoPremioR.Text)+1;
                    if (x == 0)
                        xPremioR = Convert.ToInt32(tGruppoPremioR.Text);
                    xGruppo = Convert.ToInt32(tGruppoPremioRiservato.Text);
                    // questa query la uso per ogni interazione della griglia con gli import dei riservati
                    // devo riservarli sia nel record del riservato (quindi sempre uno) sia nel record di ogni singola cat e qual che vince
                    xSql = "Select  GruppoPremioRiservato from gestgaredb.premi where Anno = " + Convert.ToInt32(tAnno.Text).ToString() + " and Gara = " + Convert.ToInt32(tGara.Text).ToString() + " and GruppoPremioRiservato = " + Convert.ToInt32(tGruppoPremioRiservato.Text).ToString() + " order by Gruppo  desc";
                    // Reads the reserved group back from premi; the filter equals the box value,
                    // so when rows are found xGruppo does not change.
                    DataTable dtPrem = MainWindow._controller.EseguiQuery(xSql);
                    if (dtPrem.Rows.Count > 0)
                    {
                        xGruppo = Convert.ToInt32(dtPrem.Rows[0][0].ToString().Trim());
                    }
                }

                // Ricreo la struttura dei premi senza trasferire sulle stesse tabelle
                // col sistema 02...
                string xSelezioni = dtPremiRiservati.Rows[x]["Selezioni"].ToString().Trim();

                DataTable dt_premi = new DataTable();
                dt_premi.Columns.Add("IDGara", typeof(int));        // 0
                dt_premi.Columns.Add("Anno", typeof(int));          // 1
                dt_premi.Columns.Add("Gara", typeof(int));          // 2
                dt_premi.Columns.Add("Gruppo", typeof(int));        // 3
                dt_premi.Columns.Add("Numero_Premi", typeof(int));  // 4
                dt_premi.Columns.Add("Descrizione", typeof(string));// 5
                dt_premi.Columns.Add("Importo_Lordo", typeof(decimal));// 6
                dt_premi.Columns.Add("Ritenuta_Acconto", typeof(decimal));// 7
                dt_premi.Columns.Add("Reintegro", typeof(decimal)); // 8
                dt_premi.Columns.Add("Ripartizione_Percentuale", typeof(string));   // 9
                dt_premi.Columns.Add("ContaReiscritti",typeof(string)); // 10
                dt_premi.Columns.Add("Consolazione",typeof(int));   // 11
                dt_premi.Columns.Add("TipoFinale",typeof(string));  // 12
                dt_premi.Columns.Add("ClaSpe",typeof(string));  // 13
                dt_premi.Columns.Add("Tipo", typeof(string)); // 14
                dt_premi.Columns.Add("Riservato",typeof(string));   // 15
                dt_premi.Columns.Add("GruppoPremioRiservato", typeof(int)); // 16
                dt_premi.Columns.Add("NumeroPremiRiservato", typeof(int)); // 17
                dt_premi.Columns.Add("Importo_Lordo_Riservati", typeof(decimal)); // 18

                DataRow dr1 = dt_premi.NewRow();

                dr1[0] = MainWindow.glo.idgara;
                dr1[1] = MainWindow.glo.anno;
                dr1[2] = MainWindow.glo.gara;
                dr1[3] = xPremioR;
                dr1[4] = conta;
                dr1[5] = _Ricava_Descrizione_Premi_Riservati(xSelezioni);
                // Gross amount is count times the unit amount, for example 3 × 50 = 150. The
                // string is converted into the decimal column by the DataTable.
                dr1[6] = ((Decimal)conta * Convert.ToDecimal(tImportoPremiRiservati.Text)).ToString();
                dr1[7] = b;
                dr1[8] = 0;
                dr1[9] = "N";
                // Same ContaReiscritti rule as the ordinary save: "S" only for a reserved write
                // with the checkbox ticked.
                dr1[10] = Riservato == "N" ? "N" : cbEscludiPremiAssegnati.IsChecked == true ? "S" : "N";
                dr1[11] = "0";    // Consolazioni
                // Final type, ClaSpe and Tipo are left blank for reserved rows.
                dr1[12] = "";
                dr1[13] = "";
                dr1[14] = "";
                dr1[15] = Riservato;
                var _tipo = 0;
                dr1[16] = xGruppo;
                // Every row stores the same total reserved count from the text box, next to its
                // own count in column 4.
                dr1[17] = xPremioRiservato;
                dr1[18] = Convert.ToDecimal(tImportoPremiRiservati.Text);
                dt_premi.Rows.Add(dr1);

                // Memorizza i premi riservati
                if (!MainWindow._controller._01C_ScriviPremi(dt_premi))
                {
                    MessageBox.Show("Errore nella memorizzazione dei premi");
                    return false;
                }

                // il riservato assume il valore della prima interazione
                tGruppoPremioRiservato.Text = xGruppo.ToString();
                tGruppoPremioR.Text = xPremioR.ToString();

                // Memorizza le categorie e qualifiche
                DataTable dt_cat_qua = new DataTable();
                dt_cat_qua.Columns.Add("IDPremi");
                dt_cat_qua.Columns.Add("Selezioni");

                DataRow dr2 = dt_cat_qua.NewRow();
                // The new row is found again by Gruppo, so Gruppo must be unique within the race
                // for Rows[0] to be the row just written.
                xSql = "select ID from gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + xPremioR.ToString();
                DataTable dt = MainWindow._controller.EseguiQuery(xSql);
                dr2[0] = dt.Rows[0][0].ToString();
                dr2[1] = xSelezioni;
                dt_cat_qua.Rows.Add(dr2);

                if (!MainWindow._controller._01C_ScriviCatQuaPremio(dt_cat_qua))
                {
                    MessageBox.Show("Errore nel salvataggio delle categorie e qualifiche");
                    return false;
                }

                // Memorizza l'import dei premi (premi_importi)
                DataTable dt_importi_premi = new DataTable();
                dt_importi_premi.Columns.Add("IDPremi");
                dt_importi_premi.Columns.Add("Premi");

                DataRow dr3 = dt_importi_premi.NewRow();
                dr3[0] = dt.Rows[0][0].ToString();
                // The amounts string is "count|amount|count|" with a dot as decimal separator. For
                // example a count of 2 with "50,00" gives "2|50.00|2|"; column 3 is the same value
                // as conta.
                dr3[1] = conta.ToString() + "|" + tImportoPremiRiservati.Text.Replace(',', '.') + "|" + dtPremiRiservati.Rows[x][3].ToString().Trim() + "|";
                dt_importi_premi.Rows.Add(dr3);

                if (!MainWindow._controller._01C_ScriviImportiPremio(dt_importi_premi))
                {
                    MessageBox.Show("Errore nel salvataggio degli importi");
                    return false;
                }
            }

            // The controller recalculates counts for the whole reserved group xGruppo from the
            // total entered, and its result replaces dtPremiRiservati. In the result, column 0 is
            // the premi ID and "NumeroPremi" is the new count.
            dtPremiRiservati = MainWindow._controller._01_CalcolaPremiRiservati(Convert.ToInt32(tNumeroPremiRiservati.Text), xGruppo.ToString(), MainWindow.glo.anno, MainWindow.glo.gara);
            for (int x = 0; x < dtPremiRiservati.Rows.Count; x++)
            {
                // The amount is read with the current culture and written with the invariant one,
                // so "50,00" reaches SQL as "50.00". Importo_Lordo is then computed in SQL as
                // count times amount.
                string xImporto = Convert.ToDecimal(tImportoPremiRiservati.Text.Trim()).ToString(CultureInfo.InvariantCulture);
                xSql = "update gestgaredb.premi set Numero_Premi = "+ dtPremiRiservati.Rows[x]["NumeroPremi"].ToString().Trim() +",Importo_Lordo = " + dtPremiRiservati.Rows[x]["NumeroPremi"].ToString().Trim() + " * " + xImporto +", Importo_Lordo_Riservati = " + xImporto + " where id = " + dtPremiRiservati.Rows[x][0].ToString().Trim();
                MainWindow._controller.EseguiQuery(xSql);
                // premi_importi gets the same recomputed count, keeping it in line with
                // Numero_Premi.
                xSql = "update gestgaredb.premi_importi set NumeroPremi = " + dtPremiRiservati.Rows[x]["NumeroPremi"].ToString().Trim() + " where IdPremi = " + dtPremiRiservati.Rows[x][0].ToString().Trim();
                MainWindow._controller.EseguiQuery(xSql);
            }

            // Adegua la colonne della griglia dei premi
            
            for (int i = dtPremiRiservati.Columns.Count - 6; i >= 0; i--)
            {
                dtPremiRiservati.Columns.RemoveAt(i);
            }

            // The prize list is refreshed before the trimmed table is bound to dgPremiRiservati.
            _01_ElencoPremi();
            
            dgPremiRiservati.ItemsSource = dtPremiRiservati.DefaultView;

            return true;
        }
    }
}
