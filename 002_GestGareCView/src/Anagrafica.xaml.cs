/*
 * Edits one member record, keyed by a card number, in a WPF window. The constructor keeps the card
 * number. Window_Loaded sets the Italian culture, localizes the labels and fills the card-type and
 * nationality lists, then popolaanagrafica loads the record. When no anagrafica row exists,
 * popolaanagrafica takes the name, tax code and birth date from the tiratoritestata table instead.
 * Button_Click checks the required fields, escapes each text value with eu and sends one INSERT …
 * ON DUPLICATE KEY UPDATE, closing the window only when that succeeds. Every query in the window
 * goes through the static MainWindow._controller.
 */
using System;
using System.Windows;

namespace GestGareC_View
{
    using GestGareC_Controller;
    using System.Windows.Controls;

    public partial class Anagrafica : Window
    {
        /// <summary>
        /// Card number given to the constructor; popolaanagrafica reads it on load to pick the
        /// record and to fill the card field.
        /// </summary>
        public string tt = "";
        private UserController _controller;

        public Anagrafica(string Tessera)
        {
            tt = Tessera;
            InitializeComponent();
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Gender and card type count as missing when nothing is selected (SelectedIndex below
            // zero), since an empty text check would not catch that.
            if (tCognome.Text == "" || tNome.Text == "" || dtDataNascita.Text == "" || tCF.Text == "" || cbSesso.SelectedIndex<0 || cbTipoTessera.SelectedIndex<0|| tTessera.Text == "")
            {
                MessageBox.Show("Tessera, Tipo Tessera, Cognome, Nome, Data di Nascita, Codice Fiscale e Sesso sono dati obbligatori");
                return;
            }
            // Recupera i valori di input
            string TipoTessera = eu(cbTipoTessera.Text.Split('-')[0].Trim());
            string Cognome = eu(tCognome.Text);
            string Nome = eu(tNome.Text);
            string Tessera = eu(tTessera.Text);
            // Only two choices exist: index 0 stores "M" and any other selected index stores "F".
            string Sesso = cbSesso.SelectedIndex == 0 ? "M" : "F";
            // The date goes out as yyyy-MM-dd no matter which culture is shown; with no selected
            // date the value becomes an empty string.
            string DataNascita = dtDataNascita.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
            string ComuneNascita = eu(tComuneNascita.Text);
            string CodiceFiscale = eu(tCF.Text);
            string IndirizzoResidenza = eu(tIndirizzo.Text);
            string Presso = eu(tPresso.Text);
            string CAP = eu(tCAP.Text);
            string ComuneResidenza = eu(tCitta.Text);
            string ProvinciaResidenza = eu(tProvincia.Text);
            string Nazionalita = eu(cbNazionalita.Text.Split('-')[0].Trim());
            string Telefono = eu(tTelefono.Text);
            string Cellulare = eu(tCellulare.Text);
            string Email = eu(tEmail.Text);
            string IBAN = eu(tIban.Text);

            // Crea la query
            string sql = $@"
                    INSERT INTO anagrafica (
                        tipotessera, cognome, nome, tessera, sesso, datanascita, comunenascita, codicefiscale,
                        indirizzoresidenza, presso, cap, comuneresidenza, provinciaresidenza, nazionalita,
                        telefono, cellulare, email, iban
                    )
                    VALUES (
                        '{TipoTessera}', '{Cognome}', '{Nome}', '{Tessera}', '{Sesso}', '{DataNascita}', '{ComuneNascita}', '{CodiceFiscale}',
                        '{IndirizzoResidenza}', '{Presso}', '{CAP}', '{ComuneResidenza}', '{ProvinciaResidenza}', '{Nazionalita}',
                        '{Telefono}', '{Cellulare}', '{Email}', '{IBAN}'
                    )
                    ON DUPLICATE KEY UPDATE
                        tipotessera = '{TipoTessera}',
                        cognome = '{Cognome}',
                        nome = '{Nome}',
                        sesso = '{Sesso}',
                        datanascita = '{DataNascita}',
                        comunenascita = '{ComuneNascita}',
                        indirizzoresidenza = '{IndirizzoResidenza}',
                        presso = '{Presso}',
                        cap = '{CAP}',
                        comuneresidenza = '{ComuneResidenza}',
                        provinciaresidenza = '{ProvinciaResidenza}',
                        nazionalita = '{Nazionalita}',
                        telefono = '{Telefono}',
                        cellulare = '{Cellulare}',
                        email = '{Email}',
                        iban = '{IBAN}'
                    ;";

            // Esegui la query
            bool ok = MainWindow._controller.EseguiQueryGenerica(sql);
            // On failure the window stays open with the input intact, so the user can try again.
            if (!ok)
            {
                MessageBox.Show("Errore durante il salvataggio dei dati");
                return;
            }

            this.Close(); // Chiudi la finestra dopo il salvataggio
        }
        /// <summary>
        /// Backslashes are doubled first so the ones added later are not doubled again; single
        /// quotes become two, e.g. O'Neil becomes O''Neil; null becomes an empty string.
        /// </summary>
        internal static string eu(string value) => value?.Replace("\\", "\\\\").Replace("\"", "''").Replace("'", "''") ?? "";
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same CultureInfo instance is on the thread, so changing its ShortDatePattern
            // afterwards still affects the date pickers, giving dd/MM/yyyy.
            System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo("it");

            System.Threading.Thread.CurrentThread.CurrentUICulture = cul;
            System.Threading.Thread.CurrentThread.CurrentCulture = cul;
            cul.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lTipoTessera.Content = GestGareC_View.Resources.Resource.Tipo_Tessera;
            lCognome.Content = GestGareC_View.Resources.Resource.Cognome;
            lTessera.Content = GestGareC_View.Resources.Resource.Tessera;
            lDatadiNascita.Content = GestGareC_View.Resources.Resource.Data_di_Nascita;
            lCF.Content = GestGareC_View.Resources.Resource.CF;
            lNome.Content = GestGareC_View.Resources.Resource.Nome;
            lSesso.Content = GestGareC_View.Resources.Resource.Sesso;
            lComunediNascita.Content = GestGareC_View.Resources.Resource.Comune_di_Nascita;

            TabResidenza.Header = GestGareC_View.Resources.Resource.Residenza;
            lIndirizzo.Content = GestGareC_View.Resources.Resource.Indirizzo;
            lPresso.Content = GestGareC_View.Resources.Resource.Presso;
            lCAP.Content = GestGareC_View.Resources.Resource.CAP;
            lCittà.Content = GestGareC_View.Resources.Resource.Città;
            lProv.Content = GestGareC_View.Resources.Resource.Prov;
            lNazionalità.Content = GestGareC_View.Resources.Resource.Nazionalità;

            TabRecapitieIBAN.Header = GestGareC_View.Resources.Resource.Recapiti_e_IBAN;
            lTelefono.Content = GestGareC_View.Resources.Resource.Telefono;
            lCellulare.Content = GestGareC_View.Resources.Resource.Cellulare;


            bConferma.Content = GestGareC_View.Resources.Resource.Conferma;
            // Order matters: the nationality list must be filled before popolaanagrafica, which
            // selects a nationality by looking through cbNazionalita's items.
            popolatipotessera();
            popolanazioni();
            popolaanagrafica();
        }

        void popolanazioni()
        {
            // Column 0 is read as the code and column 1 as the description, forming the "code -
            // description" entries that Button_Click splits.
            string sq = "Select * from tabnazioni order by Descrizione";
            System.Data.DataTable ts = MainWindow._controller.EseguiQuery(sq);
            cbTipoTessera.Items.Add("");
            for (int i = 0; i < ts.Rows.Count; i++)
            {
                string riga = ts.Rows[i][0].ToString().Trim() + " - " + ts.Rows[i][1].ToString().Trim();
                cbNazionalita.Items.Add(riga);
            }
        }
        void popolaanagrafica()
        {
            try
            {
                tTessera.Text = tt;
                // At most the first matching row is used; if none is found, the else branch
                // pre-fills what it can from tiratoritestata.
                System.Data.DataTable ts = MainWindow._controller.EseguiQuery("select * from gestgaredb.anagrafica where Tessera = '" + eu(tt) + "'");
                if (ts.Rows.Count != 0)
                {
                    tCognome.Text = ts.Rows[0]["Cognome"].ToString().Trim();
                    tNome.Text = ts.Rows[0]["Nome"].ToString().Trim();
                    // Any stored value other than "M" selects the second gender entry.
                    if (ts.Rows[0]["Sesso"].ToString().Trim() == "M") cbSesso.SelectedIndex = 0; else cbSesso.SelectedIndex = 1;
                    tCF.Text = ts.Rows[0]["CodiceFiscale"].ToString().Trim();
                    bool x; DateTime ddn;
                    // TryParse uses the Italian culture set on load; if parsing fails, the date
                    // picker is left empty instead of throwing.
                    x = DateTime.TryParse(ts.Rows[0]["DataNascita"].ToString().Trim(),out ddn);
                    if (x) dtDataNascita.SelectedDate =ddn;
                    tComuneNascita.Text = ts.Rows[0]["ComuneNascita"].ToString().Trim();
                    tIndirizzo.Text = ts.Rows[0]["IndirizzoResidenza"].ToString().Trim();
                    tPresso.Text = ts.Rows[0]["Presso"].ToString().Trim();
                    tCAP.Text = ts.Rows[0]["CAP"].ToString().Trim();
                    tCitta.Text = ts.Rows[0]["ComuneResidenza"].ToString().Trim();
                    tProvincia.Text = ts.Rows[0]["ProvinciaResidenza"].ToString().Trim();
                    // The selection is cleared first so that, when no code matches, no nationality
                    // stays selected.
                    cbNazionalita.SelectedIndex = -1;
                    if (ts.Rows[0]["Nazionalita"].ToString().Trim() != "")
                    {
                        for (int i = 0; i < cbNazionalita.Items.Count; i++)
                        {
                            // Compares only the code before '-' in each entry with the stored
                            // nationality code.
                            if (cbNazionalita.Items[i].ToString().Trim().Split('-')[0].Trim() == ts.Rows[0]["Nazionalita"].ToString().Trim())
                            {
                                cbNazionalita.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                    tEmail.Text = ts.Rows[0]["EMail"].ToString().Trim();
                    tTelefono.Text = ts.Rows[0]["Telefono"].ToString().Trim();
                    tCellulare.Text = ts.Rows[0]["Cellulare"].ToString().Trim();
                    tIban.Text = ts.Rows[0]["IBAN"].ToString().Trim();
                }
                else
                {
                    //go by tirTestata
                    System.Data.DataTable rt = MainWindow._controller.EseguiQuery("select * from quariza.tiratoritestata where Tessera = '" + eu(tt) + "'");
                    // When tiratoritestata has no row for this card, a second lookup also filters
                    // by the current year and race held in MainWindow.glo, taking at most one row.
                    if (rt.Rows.Count == 0)
                    {
                        System.Data.DataTable rt1 = MainWindow._controller.EseguiQuery("select * from quariza.tiratoritestata where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Tessera = '" + eu(tt) + "' limit 0,1");
                        if (rt1.Rows.Count > 0)
                        {
                            // Cognome_Nome is split on spaces. The last word becomes Nome and the
                            // earlier words are joined into Cognome, e.g. "DE LUCA ANNA" gives
                            // Nome "ANNA" and Cognome "DE LUCA".
                            tNome.Text = rt1.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ')[rt1.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ').Length - 1];
                            for (int k = 0; k < rt1.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ').Length - 1; k++)
                            {
                                // Each word is appended after a space and the result is trimmed,
                                // so there is no leading space before the first word.
                                tCognome.Text = (tCognome.Text + " " + rt1.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ')[k]).Trim();
                            }
                        }

                    }
                    else
                    {
                        // Same name split as above, applied to the row found by card number alone.
                        tNome.Text = rt .Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ')[rt.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ').Length - 1];
                        for (int k = 0; k < rt.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ').Length - 1; k++)
                        {
                            tCognome.Text = (tCognome.Text + " " + rt.Rows[0]["Cognome_Nome"].ToString().Trim().Split(' ')[k]).Trim();
                        }
                        tCF.Text = rt.Rows[0]["Codice_Fiscale"].ToString().Trim();
                        // Convert.ToDateTime throws on a value it cannot read. The catch below
                        // then shows the message, but the name and tax code already set stay
                        // filled.
                        dtDataNascita.SelectedDate = Convert.ToDateTime(rt.Rows[0]["Data_Nascita"].ToString().Trim());
                    }
                }
            }catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        void popolatipotessera()
        {
            string sq = "Select * from tabtipotessera order by Descrizione";
            System.Data.DataTable ts = MainWindow._controller.EseguiQuery(sq);
            // The blank first entry lets the card type be left unselected.
            cbTipoTessera.Items.Add("");
            for (int i = 0; i < ts.Rows.Count; i++)
            {
                // Each entry is "code - description"; Button_Click stores only the code.
                string riga = ts.Rows[i][0].ToString().Trim() + " - " + ts.Rows[i][1].ToString().Trim();
                cbTipoTessera.Items.Add(riga);
            }
        }
    }
}
