/*
 * Saves reserved prizes and predefined-team criteria for the current competition from the page's
 * fields, and fills a grid counting entries by category and qualification. A reserved prize is
 * written as one premi row per row of dtPremiRiservati. Each premi row gets premi_catqua and
 * premi_importi rows keyed by the premi ID read back after the insert. Then the controller
 * recomputes the prize counts and they are written over those rows. The two group text boxes of
 * the reserved prize also carry state between loop iterations. A team criterion is stored as a
 * criterion, a header (testata) and rows per group and per category-qualification pair, either
 * added under a new header or replacing the rows of an existing one.
 */
using GestGareC_Controller;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ServiceProcess;
using System.Net.Http.Headers;
using System.Net.Http;
using GestGareC_Model;
using System.Data.OleDb;
using Utility;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Drawing.Drawing2D;
using System.Drawing;
using MailKit.Net.Smtp;
using MailKit;
using MimeKit;
using MimeKit.Cryptography;


using Image = System.Windows.Controls.Image;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Programma.xaml
    /// </summary>
    public partial class Programma : Page, GestGareC_Controller.Interface1
    {

        #region ========================================== MANAGEMENT PREMI RISERVATI NUOVI ========================================================




        // Riservato = S | A | N 
        // cbEscludiPremiAssegnatiNew
        private bool _01_ScriviPremiRiservatiNew (string Riservato)
        {
            // Riservato becomes the Riservato column of each premi row written, and when it is "N"
            // ContaReiscritti is stored as "N" whatever the checkbox says. Returns false on the
            // first bad input, on a receipt already issued or on a failed write; rows written by
            // earlier iterations are not removed here. On success the form is cleared, the prize
            // list reloaded and the grid rebound to the recomputed table.
            string szQuery = "";
            int iGruppo = 0;
            // Starting values matter only when premi has no rows for this Anno and Gara: then the
            // first new reserved prize gets GruppoPremioRiservato 1 and Gruppo stays 0.
            int iGruppoR = 1;

            // The count is only validated here; the loop converts the same text again with
            // Convert.ToInt32.
            if (!int.TryParse(tNumeroPremiRiservatiNew.Text, out int iNumeroPremiRiservato))
            {
                MessageBox.Show("Valore Numero Premi Errato");
                return false;
            }
            // The rate is stored unchanged as Ritenuta_Acconto of every row written.
            if (!decimal.TryParse(tAliquotaRiservatiNew.Text, out decimal dAliquota))
            {
                MessageBox.Show("Valore Aliquota Errato");
                return false;
            }


            // Se il campo del gruppo del premio riservato è pieno, devo aggiungere i premi a un premio riservato già esistente
            // Prima, però, devo cancellare i premi precedenti
            if (tGruppoPremioRiservatoNew.Text != "") // sto modificando un riservato già assegnato
            {
                // Controllo se ci sono premi già assegnati in ricevutepremi, in tal caso non permetto la variazione
                szQuery = "SELECT * FROM gestgaredb.ricevutepremi where AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = @p0";
                // Receipts are matched on the prize group (tGruppoPremioRNew), not on the
                // reserved-prize group, so an edit is refused as soon as that prize has a receipt.
                if (MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tGruppoPremioRNew.Text)).Rows.Count > 0)
                {
                    MessageBox.Show("Sono state già generate le ricevute premi per questo premio. Impossibile continuare");
                    return false;
                }
                // The old rows of the reserved prize are deleted before the loop so that the loop
                // can write the whole set again under the same GruppoPremioRiservato.
                szQuery = "delete from gestgaredb.premi where Anno = @p0 and Gara = @p1 and GruppoPremioRiservato = @p2";
                MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tAnno.Text), Convert.ToInt32(tGara.Text), Convert.ToInt32(tGruppoPremioRiservatoNew.Text));
            }

            // Per ogni riga di combinazioni catqua nella tabella sottostante

            for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
            {

                // Column 3 of the row is the number of prizes for that category-qualification
                // selection. It becomes Numero_Premi, the multiplier of Importo_Lordo and the
                // third field of the premi_importi string.
                int iGruppoR2 = Convert.ToInt32(dtPremiRiservati.Rows[i][3].ToString().Trim());
                int iNumeroPremiRiservato2 = Convert.ToInt32(tNumeroPremiRiservatiNew.Text);

                szQuery = "";
                // Calcolo il numero progressivo in premi, gruppo a massimo, e il numero di premio in premiriservati, gruppo a 1

                // Se il gruppo del premio riservato è vuoto

                if (tGruppoPremioRiservatoNew.Text == "")
                {

                    szQuery = "Select GruppoPremioRiservato, Gruppo from gestgaredb.premi where Anno = @p0 and Gara = @p1 order by GruppoPremioRiservato desc limit 0,1";
                    DataTable dtgg = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tAnno.Text), Convert.ToInt32(tGara.Text));
                    if (dtgg.Rows.Count > 0)
                    {
                        // An empty (NULL) top value counts as 0. For example, if the highest
                        // GruppoPremioRiservato is 3, the new reserved prize gets 4. If it is
                        // NULL, the new one gets 1.
                        iGruppoR = Convert.ToInt32(dtgg.Rows[0][0].ToString().Trim() == "" ? "0" : dtgg.Rows[0][0].ToString().Trim()) + 1;
                    }
                    szQuery = "Select  Gruppo from gestgaredb.premi where Anno = @p0 and Gara = @p1 order by Gruppo desc limit 0,1";
                    DataTable dtgp = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tAnno.Text), Convert.ToInt32(tGara.Text));
                    if (dtgp.Rows.Count > 0)
                    {
                        // The new premi row takes the next free prize group after the highest
                        // Gruppo of the competition.
                        iGruppo = Convert.ToInt32(dtgp.Rows[0][0].ToString().Trim()) + 1;
                    }
                }
                else
                {
                    // tGruppoPremioRNew holds the group written in the previous iteration, so each
                    // row after the first gets the next number. For example, with group 13 and
                    // three rows the groups are 13, 14, 15. When an existing prize is edited, row
                    // 0 reuses the group in the text box.
                    if (i != 0) iGruppo = Convert.ToInt32(tGruppoPremioRNew.Text) + 1;
                    if (i == 0) iGruppo = Convert.ToInt32(tGruppoPremioRNew.Text);

                    // Controllo se ci sono premi già assegnati in ricevutepremi, in tal caso non permetto la variazione
                    szQuery = "SELECT * FROM gestgaredb.ricevutepremi where AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = @p0";
                    DataTable dtPremiAssegnati = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tGruppoPremioRNew.Text));
                    if (dtPremiAssegnati.Rows.Count > 0)
                    {
                        MessageBox.Show("Sono state già generate le ricevute premi per questo premio. Impossibile continuare");
                        return false;
                    }

                    // Problemi utilizzando numero massimo del gruppo premi a causa della cancellazione dei premi riservati. Devo utilizzare il valore dei premi

                    szQuery = "Select  GruppoPremioRiservato from gestgaredb.premi where Anno = @p0 and Gara = @p1 and GruppoPremioRiservato = @p2 order by Gruppo  desc";
                    DataTable dtgpp = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tAnno.Text), Convert.ToInt32(tGara.Text), Convert.ToInt32(tGruppoPremioRiservatoNew.Text));
                    if (dtgpp.Rows.Count > 0)
                    {
                        iGruppoR = Convert.ToInt32(dtgpp.Rows[0][0].ToString().Trim());
                    }
                    else
                    {
                        iGruppoR = Convert.ToInt32(tGruppoPremioRiservatoNew.Text);
                    }
                }

                // Creo il record per la tabella premi


                string szCatQua = dtPremiRiservati.Rows[i]["Selezioni"].ToString().Trim();


                // Values are set by column index below, so column order here must stay in step
                // with drPremio[0] to drPremio[18].
                DataTable dtPremi = new DataTable();
                dtPremi.Columns.Add("IDGara", typeof(int));
                dtPremi.Columns.Add("Anno", typeof(int));
                dtPremi.Columns.Add("Gara", typeof(int));
                dtPremi.Columns.Add("Gruppo", typeof(int));
                dtPremi.Columns.Add("Numero_Premi", typeof(int));
                dtPremi.Columns.Add("Descrizione", typeof(string));
                dtPremi.Columns.Add("Importo_Lordo", typeof(decimal));
                dtPremi.Columns.Add("Ritenuta_Acconto", typeof(decimal));
                dtPremi.Columns.Add("Reintegro", typeof(decimal));
                dtPremi.Columns.Add("Ripartizione_Percentuale", typeof(string));
                dtPremi.Columns.Add("ContaReiscritti", typeof(string));
                dtPremi.Columns.Add("Consolazione", typeof(int));
                dtPremi.Columns.Add("TipoFinale", typeof(string));
                dtPremi.Columns.Add("ClaSpe", typeof(string));
                dtPremi.Columns.Add("Tipo", typeof(string));
                dtPremi.Columns.Add("Riservato", typeof(string));
                dtPremi.Columns.Add("GruppoPremioRiservato", typeof(int));
                dtPremi.Columns.Add("NumeroPremiRiservato", typeof(int));

                dtPremi.Columns.Add("Importo_Lordo_Riservati", typeof(decimal));

                DataRow drPremio = dtPremi.NewRow();

                drPremio[0] = MainWindow.glo.idgara;
                drPremio[1] = MainWindow.glo.anno;
                drPremio[2] = MainWindow.glo.gara;
                drPremio[3] = iGruppo;
                drPremio[4] = iGruppoR2;
                // The description is derived from the selection string by
                // _Ricava_Descrizione_Premi_Riservati.
                drPremio[5] = _Ricava_Descrizione_Premi_Riservati(szCatQua);

                // Calcolo l'importo totale che somma a premi l'importo premi passato come parametro
                drPremio[6] = (iGruppoR2 * Convert.ToDecimal(tImportoPremiRiservatiNew.Text)).ToString();

                drPremio[7] = dAliquota;
                drPremio[8] = 0;
                drPremio[9] = "N";
                // The exclude-already-awarded checkbox only counts when Riservato is not "N".
                drPremio[10] = Riservato == "N"? "N" : (cbEscludiPremiAssegnatiNew.IsChecked.Value? "S" : "N");
                drPremio[11] = "0";
                drPremio[12] = "";
                drPremio[13] = "";
                drPremio[14] = "";
                drPremio[15] = Riservato;

                // All rows of one reserved prize share iGruppoR, while NumeroPremiRiservato is the
                // count typed in the form, not the per-row count in column 3.
                drPremio[16] = iGruppoR;
                drPremio[17] = iNumeroPremiRiservato2;
                drPremio[18] = Convert.ToDecimal(tImportoPremiRiservatiNew.Text) ;


                dtPremi.Rows.Add(drPremio);

                // Scrivo il premio
                if (!MainWindow._controller._01C_ScriviPremi(dtPremi))
                {
                    System.Windows.MessageBox.Show("Errore nella memorizzazione dei premi");
                    return false;
                }

                // Scrivo la tabella premi_catqua


                tGruppoPremioRiservatoNew.Text = iGruppoR.ToString();
                tGruppoPremioRNew.Text = iGruppo.ToString();


                DataTable dtPremiCategorieQualifiche = new DataTable();
                dtPremiCategorieQualifiche.Columns.Add("IDPremi");
                dtPremiCategorieQualifiche.Columns.Add("Selezioni");

                DataRow dr = dtPremiCategorieQualifiche.NewRow();

                // Devo risalire all'IDpremi appena scritto
                szQuery = "select ID from gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString() +
                    " and Gara = " + MainWindow.glo.gara.ToString() +
                    " and Gruppo = " + iGruppo.ToString();
                DataTable dtIDpremi = MainWindow._controller.EseguiQuery(szQuery);
                dr[0] = dtIDpremi.Rows[0][0].ToString();
                dr[1] = szCatQua;
                dtPremiCategorieQualifiche.Rows.Add(dr);

                if (!MainWindow._controller._01C_ScriviCatQuaPremio(dtPremiCategorieQualifiche))
                {
                    MessageBox.Show("Errore nel salvataggio delle categorie e qualifiche");
                    return false;
                }

                // Scrivo la tabella premi_importi
                DataTable dtPremiImporti = new DataTable();
                dtPremiImporti.Columns.Add("IDPremi");
                dtPremiImporti.Columns.Add("Premi");

                DataRow dr2 = dtPremiImporti.NewRow();

                dr2[0] = dtIDpremi.Rows[0][0].ToString();
                // Fields are joined with "|" and the amount's comma is turned into a dot. For
                // example, 2 prizes at "12,50" give "2|12.50|2|".
                dr2[1] = iGruppoR2 + "|" + tImportoPremiRiservatiNew.Text.Replace(',','.') + "|" + dtPremiRiservati.Rows[i][3].ToString().Trim() + "|";
                dtPremiImporti.Rows.Add(dr2);

                // Scrivo il tutto
                if (!MainWindow._controller._01C_ScriviImportiPremio(dtPremiImporti))
                {
                    MessageBox.Show("Errore nel salvataggio degli importi");
                    return false;
                }


            }

            // Dopo aver fatto tutto questo, devo controllare che il gruppo del premio riservato che cambia, non abbia già assegnato premi mettendo la x su escludi premi assegnati.
            // Devo fare un ricalcolo manuale: escludendo dal calcolo delle classifiche i nuovi premi riservati e ( a seconda della x ) anche gli atleti che li hanno già vinti

            dtPremiRiservati = MainWindow._controller._01_CalcolaPremiRiservati(Convert.ToInt32(tNumeroPremiRiservatiNew.Text), iGruppoR.ToString(), MainWindow.glo.anno, MainWindow.glo.gara);

            for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
            {
                // Aggiorno la tabella premi

                szQuery = "update gestgaredb.premi set Numero_Premi = " + dtPremiRiservati.Rows[i]["NumeroPremi"].ToString().Trim() +
                    "," +
                    "Importo_Lordo = " + dtPremiRiservati.Rows[i]["NumeroPremi"].ToString().Trim() + " * @p0" +
                    ", Importo_Lordo_Riservati = @p0" +
                    " where id = " + dtPremiRiservati.Rows[i][0].ToString().Trim();

                // The amount is read with a dot and the invariant culture, so "12,50" and "12.50"
                // both give 12.50 whatever the machine culture.
                MainWindow._controller.Seleziona(szQuery, decimal.Parse(tImportoPremiRiservatiNew.Text.Trim().Replace(",", "."), CultureInfo.InvariantCulture));


                // The count in premi_importi is updated to match the new Numero_Premi of the same
                // prize.
                szQuery = "update gestgaredb.premi_importi set NumeroPremi = " + dtPremiRiservati.Rows[i]["NumeroPremi"].ToString().Trim() +
                    " where IdPremi = " + dtPremiRiservati.Rows[i][0].ToString().Trim();
                MainWindow._controller.EseguiQuery(szQuery);

            }


            // -------- pulisco per un'altra scrittura

            // prima di pulire, prendo la lista dei premi per trovare il permio riservato appena inserito e visualizzarlo..
            // Le altre colonne sono inutili, in aggiunta le elimino quando trovo il premio

            for (int i = dtPremiRiservati.Columns.Count - 6; i >= 0; i--)
            {
                dtPremiRiservati.Columns.RemoveAt(i);
            }

            // The fields are cleared and the prize list reloaded before the trimmed table is bound
            // to the grid.
            pulisci_premio_riservato();
            _01_ElencoPremi();

            dgPremiRiservatiNew.ItemsSource = dtPremiRiservati.DefaultView;

            return true;

        }

        private void dgPerCategoriaQualifica_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Styles only the last row. With the ordering built in percategoriaqualifica, that row
            // is the rollup total.
            DataGrid objdgenti = (DataGrid)sender;

            int rowCount = objdgenti.Items.Count - 1; //
            if (e.Row.GetIndex() == rowCount)
            {
                e.Row.Background = System.Windows.Media.Brushes.GreenYellow;
                e.Row.Foreground = System.Windows.Media.Brushes.Blue;
                e.Row.FontWeight = FontWeights.Bold;
            }
        }
        private void percategoriaqualifica()
        {
            // Builds a pivot with one row per qualification and one column per category, counting
            // entries of the current competition. Both grids are bound to the result; if the
            // category query returns null or no rows, they keep their previous source.
            string szQuery = "";
            szQuery = "select distinct Categoria from gestgaredb.iscrizioni where Categoria <> '' and  Anno = " + MainWindow.glo.anno.ToString().Trim() +
                " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";

            DataTable dtCategorie = MainWindow._controller.EseguiQuery(szQuery);

            if (dtCategorie == null) return;

            if (dtCategorie.Rows.Count > 0)
            {
                // One column for each category of the competition's entries, its value as a parameter.
                string colonneCategorie = "";
                // Each category name is passed as parameter @pN, with N matching its position in
                // this array, so the array order must follow the column order built in the same
                // loop.
                object[] categorie = new object[dtCategorie.Rows.Count];
                for (int i = 0; i < dtCategorie.Rows.Count; i++)
                {
                    categorie[i] = dtCategorie.Rows[i][0].ToString().Trim();
                    // Backticks in a category name are doubled so the name stays inside its quoted
                    // alias. For example, category A yields a column named "Cat A" that sums
                    // Conteggio where Categoria = @p0.
                    colonneCategorie = colonneCategorie + "\r\n                    SUM(CASE WHEN Categoria = @p" + i + " THEN Conteggio ELSE 0 END) AS `Cat " + categorie[i].ToString().Replace("`", "``") + "`,";
                }
                // The inner query counts entries per category and qualification, with a NULL
                // qualification turned into ''. The outer query pivots them and ROLLUP adds a row
                // whose Qualifica is NULL, shown as 'Tot'. Rows are ordered '' first, then other
                // qualifications by name, then the total. Entries with an empty category match no
                // category column but still count in Tot.
                szQuery = "SELECT \r\n                    COALESCE(Qualifica, 'Tot') AS Qua," + colonneCategorie + "\r\n                    SUM(Conteggio) AS Tot\r\n                FROM (\r\n                    SELECT \r\n                        IFNULL(Qualifica, '') AS Qualifica, \r\n                        Categoria, \r\n                        COUNT(*) AS Conteggio\r\n                    FROM gestgaredb.iscrizioni\r\n                    WHERE Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + "\r\n                    GROUP BY Categoria, Qualifica\r\n                ) AS sottoquery\r\n                GROUP BY Qualifica WITH ROLLUP\r\n                ORDER BY\r\n                    -- 1) prima le qualifiche vuote (''), poi le altre\r\n                    CASE \r\n                        WHEN Qualifica = '' THEN 0\r\n                        WHEN Qualifica IS NULL THEN 2   -- la riga del Totale alla fine\r\n                        ELSE 1\r\n                    END,\r\n                    Qualifica;\r\n                "
                ;

                DataTable dt = MainWindow._controller.Seleziona(szQuery, categorie);
                if (dt == null) return;

                // Both grids get the same DataView instance.
                dgPerCategoriaQualifica.ItemsSource = dt.DefaultView;
                dgPerCategoriaQualificaNew.ItemsSource = dt.DefaultView;


            }
        }
        private void dgPerCategoriaQualifica_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {

            // Every generated text column gets centred cells; the first generated column also gets
            // blue text.
            if (e.Column is DataGridTextColumn textColumn)
            {

                var style = new Style(typeof(System.Windows.Controls.TextBlock));

                style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, TextAlignment.Center));
                style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
                style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center));

                DataGrid objdgenti = (DataGrid)sender;
                // Columns are added to the grid after this event, so a count of 0 means the column
                // being generated is the first, the qualification column.
                int icolonne = objdgenti.Columns.Count;
                if (icolonne == 0)
                {
                    style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.ForegroundProperty, System.Windows.Media.Brushes.Blue));
                }

                textColumn.ElementStyle = style;

            }
        }

        #endregion

        #region ================================= SCRITTURA GRUPPI PREFISSATO =============================================================================

        /// <summary>
        /// Scrive il criterio e il gruppo delle squadre prefissate e poi pulisce i campi del gruppo
        /// </summary>
        private bool _01_ScriviGruppoSquadraPrefissate ( string Anno, string Gara)
        {
            // Adds a new header with its groups when no group number is shown, otherwise rewrites
            // the header and its rows. Every path that saves anything ends by clearing the group
            // fields with _01_PulisciGruppoCriteri and returns true; validation failures return
            // false with a message. The description is checked first, then the numeric fields.
            if (tDescrizioneGruppoCriterioPrefissate.Text.Trim() == "")
            {
                System.Windows.MessageBox.Show("Descrizione obbligatoria!");
                return false;
            }
            // The numbers typed for the criterion and its groups go to the SQL as the ints their columns take: one that is not a whole number stops the save
            bool numeriErrati = (tIdCriterioPrefissate.Text != "" && !int.TryParse(tIdCriterioPrefissate.Text, out _)) || (tGruppoCriterioPrefissate.Text != "" && !int.TryParse(tGruppoCriterioPrefissate.Text, out _));
            // Columns 2 and 3 of each group row may be empty but otherwise must be whole numbers.
            // Empty ones are later replaced by 0 and by the component count.
            for (int t = 0; t < dtgruppicriteriprefissate.Rows.Count; t++)
            {
                if ((dtgruppicriteriprefissate.Rows[t][2].ToString() != "" && !int.TryParse(dtgruppicriteriprefissate.Rows[t][2].ToString(), out _)) || (dtgruppicriteriprefissate.Rows[t][3].ToString() != "" && !int.TryParse(dtgruppicriteriprefissate.Rows[t][3].ToString(), out _))) numeriErrati = true;
            }
            if (numeriErrati)
            {
                System.Windows.MessageBox.Show("Valore numerico errato!");
                return false;
            }

            // An empty group number means a new header is being added under the criterion.
            if (tGruppoCriterioPrefissate.Text == "") // Aggiungendo il gruppo    
            {
                if (int.TryParse(tNumeroComponentiPrefissate.Text, out int iNumComponenti))
                {
                    string szIDCriterioPrefissato = "";
                    string szQuery = "";
                    // scrivo il record nella tabella dei criteri squadre prefissate
                    if (tIdCriterioPrefissate.Text != "")
                    {
                        // With a criterion number present, the existing criterion for this Anno
                        // and Gara is updated. Rows[0] then needs that criterion to exist.
                        szIDCriterioPrefissato = tIdCriterioPrefissate.Text;
                        szQuery = "update gestgaredb.criterisquadreprefissate set N_Componenti = @p0, AccettaCategorieInferiori = " +
                            (cbAccettaCategorieInferioriPrefissate.IsChecked == true ? "1" : "0") + ", Descrizione = @p1 where Anno = @p2" +
                            " and Gara = @p3 and IDCriterio = @p4";

                        MainWindow._controller.Seleziona(szQuery, iNumComponenti, tDescrizioneGruppoCriterioPrefissate.Text, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text));

                        szQuery = "select ID from gestgaredb.criterisquadreprefissate where  Anno = @p0 and Gara = @p1" +
                             " and IDCriterio = @p2";
                        szIDCriterioPrefissato = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text)).Rows[0]["ID"].ToString().Trim();

                    }
                    else
                    {
                        // A new criterion takes the highest IDCriterio of the competition plus
                        // one, or 0 when there is none. For example, if 2 is the highest, the new
                        // one is 3.
                        szIDCriterioPrefissato = "0";
                        szQuery = "Select IDCriterio from criterisquadreprefissate where  Anno = @p0 and Gara = @p1 order by IDCriterio desc limit 0,1";
                        DataTable dtn = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara));
                        if (dtn.Rows.Count > 0)
                        {
                            szIDCriterioPrefissato = (Convert.ToInt32(dtn.Rows[0][0].ToString().Trim()) + 1).ToString().Trim();
                        }

                        // The checkbox is put into the SQL as the literal 1 or 0; the other values
                        // go as parameters.
                        szQuery = "insert into gestgaredb.criterisquadreprefissate (Anno, Gara, IDCriterio,N_Componenti, AccettaCategorieInferiori, Descrizione) values (" +
                            "@p0 , @p1 , @p2, @p3" +
                            ", " + (cbAccettaCategorieInferioriPrefissate.IsChecked == true ? "1" : "0") + ", @p4 )";
                        MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(szIDCriterioPrefissato), iNumComponenti, tDescrizioneGruppoCriterioPrefissate.Text);

                        DataTable dtgetidcriterio = MainWindow._controller.EseguiQuery("select id from gestgaredb.criterisquadreprefissate order by id desc limit 0,1;");
                        // The text box now holds the criterion number, which the subqueries below
                        // use to find the criterion's table ID.
                        tIdCriterioPrefissate.Text = szIDCriterioPrefissato;

                    }

                    // Scrive la testata per testata in criterisquadreprefissate_testata
                    if (tDescrizioneCriterioSquadraPrefissate.Text.Trim() != "")
                    {
                        // Nothing past the criterion is written when the header description is
                        // empty; that includes the group rows.
                        szQuery = "select * from gestgaredb.criterisquadreprefissate_testata where IdCriterio = (Select ID from gestgaredb.criterisquadreprefissate " +
                            " where Anno = @p0 and Gara = @p1 and IDCriterio = @p2" +
                            ") order by IDTestata DESC limit 0,1";

                        DataTable dtTestata = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text));

                        string IdTestata = "0";

                        if (dtTestata.Rows.Count != 0)
                        {
                            // The new header takes the criterion's highest IDTestata plus one, or
                            // 0 for its first header.
                            IdTestata = (Convert.ToInt32(dtTestata.Rows[0]["IDTestata"].ToString().Trim()) + 1).ToString().Trim();
                        }

                        // Values are positional, so they must follow the column order of
                        // criterisquadreprefissate_testata: criterion ID, IDTestata, description.
                        szQuery = "insert into gestgaredb.criterisquadreprefissate_testata values ( (Select ID from gestgaredb.criterisquadreprefissate " +
                            " where Anno = @p0 and Gara = @p1 and IDCriterio = @p2)  , @p3 ,  @p4)";
                        MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text), Convert.ToInt32(IdTestata), tDescrizioneCriterioSquadraPrefissate.Text);

                        // Scrive le righe dei gruppi e dei gruppi categorie qualifiche con IDTestata = idtestata
                        for (int i = 0; i < dtgruppicriteriprefissate.Rows.Count; i++)
                        {
                            szQuery = "insert into gestgaredb.criterisquadreprefissate_gruppi values " +
                            "((Select ID from gestgaredb.criterisquadreprefissate  where Anno = @p0 and Gara = @p1 and IDCriterio = @p2" +
                            ") , @p3 ,@p4, @p5, @p6)";
                                // An empty column 2 is stored as 0, and an empty column 3 takes
                                // the criterion's component count.
                                MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text), Convert.ToInt32(IdTestata), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][0].ToString()), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][2].ToString() =="" ? "0" : dtgruppicriteriprefissate.Rows[i][2].ToString()), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][3].ToString() == "" ? tNumeroComponentiPrefissate.Text : dtgruppicriteriprefissate.Rows[i][3].ToString()));


                            // Column 1 holds "category;qualification" pairs, each closed by '|'.
                            // For example, "A;S|B;J|" splits into "A;S", "B;J" and a final empty
                            // item.
                            string[] arrcq = dtgruppicriteriprefissate.Rows[i][1].ToString().Split('|');

                            // Stopping at Length-1 skips the empty item after the trailing '|'.
                            // Each pair gives one catqua row with the category first and the
                            // qualification second.
                            for (int k = 0; k < arrcq.Length - 1; k++)
                            {
                                string[] arrcq2 = arrcq[k].Split(';');
                                szQuery = "insert into gestgaredb.criterisquadreprefissate_catqua values " +
                                "((Select ID from gestgaredb.criterisquadreprefissate  where Anno = @p0 and Gara = @p1 and IDCriterio = @p2" +
                                    ") , @p3, @p4 , @p5, @p6)";
                                MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text), Convert.ToInt32(IdTestata), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][0].ToString()), arrcq2[0], arrcq2[1]);

                            }
                        }

                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Valore Numero Componenti Errato");
                    return false;
                }
            }
            else // Eliminare e reinserire
            {
                if (!int.TryParse(tNumeroComponentiPrefissate.Text, out _) || (tIdCriterioPrefissate.Text != "" && !int.TryParse(tIdCriterioPrefissate.Text, out _)))
                {
                    System.Windows.MessageBox.Show("Valore Numero Componenti Errato");
                    return false;
                }

                string idIDCriterioPrefissato = "";
                string szQuery = "";

                    // scrivo il record nella tabella dei criteri squadre prefissate
                    if (tIdCriterioPrefissate.Text != "")
                    {
                        idIDCriterioPrefissato = tIdCriterioPrefissate.Text;
                        // Same update as in the add branch; afterwards the criterion's table ID is
                        // read back and reused for the inserts below.
                        szQuery = "update gestgaredb.criterisquadreprefissate set N_Componenti = @p0  , AccettaCategorieInferiori = " +
                            (cbAccettaCategorieInferioriPrefissate.IsChecked == true ? "1" : "0") + ", Descrizione = @p1  where Anno = @p2" +
                            " and Gara = @p3 and IDCriterio = @p4";

                        MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(tNumeroComponentiPrefissate.Text), tDescrizioneGruppoCriterioPrefissate.Text, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text));

                        szQuery = "select ID from gestgaredb.criterisquadreprefissate where  Anno = @p0 and Gara = @p1" +
                             " and IDCriterio = @p2";
                        idIDCriterioPrefissato = MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text)).Rows[0]["ID"].ToString().Trim();

                    }
                    else
                    {

                        // As in the add branch, a new criterion number is the highest plus one, or
                        // 0 when none exists. This insert does not include Descrizione in its
                        // column list.
                        string szIDCriterio = "0";
                        DataTable dtn = MainWindow._controller.Seleziona("Select IDCriterio from gestgaredb.criterisquadreprefissate where  Anno = @p0 and Gara = @p1 order by IDCriterio desc limit 0,1", Convert.ToInt32(Anno), Convert.ToInt32(Gara));
                        if (dtn.Rows.Count > 0) szIDCriterio = (Convert.ToInt32(dtn.Rows[0][0].ToString().Trim()) + 1).ToString().Trim();

                        szQuery = "insert into gestgaredb.criterisquadreprefissate (Anno, Gara, IDCriterio,N_Componenti, AccettaCategorieInferiori) values (" +
                            "@p0 , @p1 , @p2, @p3" +
                            ", " + (cbAccettaCategorieInferioriPrefissate.IsChecked == true ? "1" : "0") + " )";
                        MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(szIDCriterio), Convert.ToInt32(tNumeroComponentiPrefissate.Text));

                        // Ritorno l'idcriterio appena inserito
                        DataTable dtgetidcriterio = MainWindow._controller.Seleziona("select ID from gestgaredb.criterisquadreprefissate where  Anno = @p0 and Gara = @p1 and IDCriterio = @p2", Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(szIDCriterio));
                        idIDCriterioPrefissato = dtgetidcriterio.Rows[0][0].ToString().Trim();

                        // The form now shows the new criterion number, while
                        // idIDCriterioPrefissato keeps its table ID.
                        tIdCriterioPrefissate.Text = szIDCriterio;

                    }
                    // Scrive la testata per testata in criterisquadreprefissate_testata
                    if (tGruppoCriterioPrefissate.Text != "") // devo modificare
                    {
                        // The outer else is reached only with a group number filled in, so this
                        // block always runs. The header keeps its IDTestata and only its
                        // description is updated.
                        szQuery = "update gestgaredb.criterisquadreprefissate_testata set   Descrizione = @p0" +
                            " where IDCriterio = (Select ID from gestgaredb.criterisquadreprefissate " +
                            " where Anno = @p1 and Gara = @p2 and IDCriterio = @p3" +
                            ") and IDTestata = @p4";
                            
                        MainWindow._controller.Seleziona(szQuery, tDescrizioneCriterioSquadraPrefissate.Text, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text), Convert.ToInt32(tGruppoCriterioPrefissate.Text));


                        // The header's group and category-qualification rows are deleted and then
                        // inserted again from the grid, so rows removed in the grid disappear from
                        // the database.
                        szQuery = "delete from gestgaredb.criterisquadreprefissate_gruppi where IdCriterio =(Select ID from gestgaredb.criterisquadreprefissate " +
                            " where Anno = @p0 and Gara = @p1 and IDCriterio = @p2" +
                            ") and IDTestata =  @p3";

                        MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text), Convert.ToInt32(tGruppoCriterioPrefissate.Text));


                        szQuery = "delete from gestgaredb.criterisquadreprefissate_catqua where IdCriterio = (Select ID from gestgaredb.criterisquadreprefissate " +
                            " where Anno = @p0 and Gara = @p1 and IDCriterio = @p2" +
                            ") and IDTestata =  @p3";

                        MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterioPrefissate.Text), Convert.ToInt32(tGruppoCriterioPrefissate.Text));


                        // Scrive le righe dei gruppi e dei gruppi categorie qualifiche con IDTestata = idtestata
                        for (int i = 0; i < dtgruppicriteriprefissate.Rows.Count; i++)
                        {
                            szQuery = "insert into gestgaredb.criterisquadreprefissate_gruppi values " +
                            "(@p0 , @p1 ,@p2, @p3, @p4)";
                            // Here the criterion's table ID is passed directly instead of being
                            // looked up by subquery. The group number from the text box is the
                            // IDTestata, and the same defaults for empty columns 2 and 3 apply.
                            MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(idIDCriterioPrefissato), Convert.ToInt32(tGruppoCriterioPrefissate.Text), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][0].ToString()), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][2].ToString() == "" ? "0" : dtgruppicriteriprefissate.Rows[i][2].ToString()), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][3].ToString() == "" ? tNumeroComponentiPrefissate.Text : dtgruppicriteriprefissate.Rows[i][3].ToString()));


                            string[] arrcq = dtgruppicriteriprefissate.Rows[i][1].ToString().Split('|');

                            for (int k = 0; k < arrcq.Length - 1; k++)
                            {
                                string[] arrcq2 = arrcq[k].Split(';');
                                szQuery = "insert into gestgaredb.criterisquadreprefissate_catqua values " +
                                 "(@p0 , @p1, @p2 , @p3, @p4)";
                                MainWindow._controller.Seleziona(szQuery, Convert.ToInt32(idIDCriterioPrefissato), Convert.ToInt32(tGruppoCriterioPrefissate.Text), Convert.ToInt32(dtgruppicriteriprefissate.Rows[i][0].ToString()), arrcq2[0], arrcq2[1]);

                            }
                        }



                    }
            }

            // The group fields are cleared only after a save path has finished; validation
            // failures return before this point.
            _01_PulisciGruppoCriteri();
            return true;
        }

        #endregion
    }
}
