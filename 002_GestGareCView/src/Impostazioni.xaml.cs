/*
 * Settings page that loads the company data, print options, enrollment and receipt rules, startup
 * menu, language and federation credentials, and writes them back. Page_Loaded sets up the culture
 * and localized labels, then fills the nation list before reading the values, so the stored
 * nationality can match an existing item. Values come from three places: the single Impostazioni
 * record returned by LeggiImpostazioni, the gestgarecstampe.ini and gestgarec.ini files, and the
 * quariza.fitavapi table. Each of those sources is saved by its own button or picker, not all
 * together. All database and ini access goes through the static MainWindow._controller.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Impostazioni.xaml
    /// </summary>
    public partial class Impostazioni : Page, Interface1
    {
        public class ErrorResponse
        {
            public List<string> errors { get; set; }
        }

        /// <summary>
        /// Language in effect when the settings were read. Lingua_Checked compares a new radio
        /// selection against it so the restart notice appears once per actual change.
        /// </summary>
        private string linguaCorrente;
        private UserController _controller;

        public Impostazioni()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Adds the first column of every TabNazioni row, ordered by Codice, as a plain string
        /// item. cNazioni_SelectionChanged later looks the selected string up again by Codice to
        /// show its description.
        /// </summary>
        private void _00_LeggiNazioni()
        {
            DataTable dt = new DataTable();
            dt = MainWindow._controller.EseguiQuery("select * from TabNazioni order by Codice");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cNazionalita.Items.Add(dt.Rows[i][0].ToString().Trim());
            }
        }

        private void NumericTextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Usa una Regex per accettare solo numeri
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // The pattern matches any run of non-digit characters, so input such as "7a" or "-" is
            // swallowed and only 0–9 reaches the box.
            e.Handled = regex.IsMatch(e.Text) || e.Text.Contains(" "); // Blocca se non è un numero o se è uno spazio
        }

        /// <summary>
        /// Works alongside the text-input filter above by stopping the space key when it is
        /// pressed, before it can reach the box.
        /// </summary>
        private void NumericTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Blocca la barra spaziatrice
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }

        private void _00_LeggiImpostazioni()
        {
            String opzioneCorrente;
            String query;
            DataTable dtprog;

            // Sets the baseline before the language radio buttons are changed below, so
            // Lingua_Checked can tell a user change from the value loaded here.
            linguaCorrente = MainWindow.glo.LinguaProgramma;

            // The list is cleared before refilling so that calling this method again does not
            // duplicate the printer names.
            cStampanteRicevute.Items.Clear();

            // Elenco stampanti installate
            foreach (string stampante in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cStampanteRicevute.Items.Add(stampante);
            }

            // The stored printer name is selected only when the ini key holds a value. An empty
            // key leaves the combo without a selection.
            opzioneCorrente = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "StampanteScelta");

            if (!string.IsNullOrEmpty(opzioneCorrente))
            {
                cStampanteRicevute.SelectedItem = opzioneCorrente;
            }


            opzioneCorrente = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            tStampe.Text = opzioneCorrente;

            //Percorso Logo
            opzioneCorrente = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            tLogo.Text = opzioneCorrente;

            tLogoIntestazione.Text = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "LogoIntestazione");

            DataTable dtset;
            // Every read below uses Rows[0], which needs at least one settings row. If there is
            // none, the exception reaches the catch in Page_Loaded and the remaining fields keep
            // their XAML defaults.
            dtset = MainWindow._controller.LeggiImpostazioni();

            tCodice_Societa.Text = dtset.Rows[0]["Codice_Societa"].ToString().Trim();
            tNome1.Text = dtset.Rows[0]["Nome1"].ToString().Trim();
            tNome2.Text = dtset.Rows[0]["Nome2"].ToString().Trim();
            tIndirizzo.Text = dtset.Rows[0]["Indirizzo"].ToString().Trim();
            tCAP.Text = dtset.Rows[0]["Cap"].ToString().Trim();
            tLocalita.Text = dtset.Rows[0]["Localita"].ToString().Trim();
            tProvincia.Text = dtset.Rows[0]["Provincia"].ToString().Trim();
            tCodiceFiscale.Text = dtset.Rows[0]["CodiceFiscale"].ToString().Trim();
            tPartitaIva.Text = dtset.Rows[0]["PartitaIva"].ToString().Trim();
            tIndirizzo_Email.Text = dtset.Rows[0]["Indirizzo_Email"].ToString().Trim();
            cNazionalita.Text = dtset.Rows[0]["Nazionalita"].ToString().Trim();

            // A Lingua value of "0" or empty selects Italian and "1" selects English. The block
            // further down then sets both buttons again from the running program language.
            italiano.IsChecked = dtset.Rows[0]["Lingua"].ToString().Trim() == "0" || dtset.Rows[0]["Lingua"].ToString().Trim() == "" ? true : false;
            inglese.IsChecked = dtset.Rows[0]["Lingua"].ToString().Trim() == "1" ? true : false;


            // The S/N flags follow one pattern: an empty column leaves the checkbox as it is, "S"
            // checks it, and any other value clears it.
            if (dtset.Rows[0]["Statino_Prefincato"].ToString().Trim() != "")
            {
                ccStatino_Prefincato.IsChecked = dtset.Rows[0]["Statino_Prefincato"].ToString().Trim() == "S" ? true : false;
            }

            if (dtset.Rows[0]["LogoStatino"].ToString().Trim() != "")
            {
                ccLogoStatino.IsChecked = dtset.Rows[0]["LogoStatino"].ToString().Trim() == "S" ? true : false;
            }

            tStatiniPagina.Text = dtset.Rows[0]["Statini_Pagina"].ToString().Trim();
            tIscrCopieStatino.Text = dtset.Rows[0]["IscrCopieStatino"].ToString().Trim();
            tAggiornareClassificaMinuti.Text = dtset.Rows[0]["AggiornareClassificaMinuti"].ToString().Trim();

            if (dtset.Rows[0]["StampeOris"].ToString().Trim() != "")
            {
                ccStampeOris.IsChecked = dtset.Rows[0]["StampeOris"].ToString().Trim() == "S" ? true : false;
            }
            if (dtset.Rows[0]["ElfipaTxt_Csv"].ToString().Trim() != "")
            {
                ccElfipaTxt_Csv.IsChecked = dtset.Rows[0]["ElfipaTxt_Csv"].ToString().Trim() == "S" ? true : false;
            }
            if (dtset.Rows[0]["AbilIdShooting"].ToString().Trim() != "")
            {
                ccAbilIdShooting.IsChecked = dtset.Rows[0]["AbilIdShooting"].ToString().Trim() == "S" ? true : false;
            }

            tMinutiCalcoloPremiRiservati.Text = dtset.Rows[0]["MinutiCalcoloPremiRiservati"].ToString().Trim();

            // "M" maps to item 0 and "A" to item 1. bMemorizza_Click saves the first character of
            // the displayed text, so the round trip works only while the items keep that order and
            // those initials.
            if (dtset.Rows[0]["ModoEstrazioneClassifica"].ToString().Trim() != "")
            {
                switch (dtset.Rows[0]["ModoEstrazioneClassifica"].ToString().Trim())
                {
                    case "M":
                        cModoEstrazioneClassifica.SelectedIndex = 0;
                        break;

                    case "A":
                        cModoEstrazioneClassifica.SelectedIndex = 1;
                        break;
                }
            }

            // Codes 0, 1 and 2 select one of the three radio buttons. Any other value leaves all
            // three unchecked, and saving then stores "0".
            switch (dtset.Rows[0]["IscrStatino"].ToString().Trim())
            {
                case "0":
                    oIscrStatino0.IsChecked = true;
                    break;

                case "1":
                    oIscrStatino1.IsChecked = true;
                    break;

                case "2":
                    oIscrStatino2.IsChecked = true;
                    break;
            }

            switch (dtset.Rows[0]["AbilStaRicevute"].ToString().Trim())
            {
                case "0":
                    oIscrRicevutaMai.IsChecked = true;
                    break;

                case "1":
                    oIscrRicevutaConferma.IsChecked = true;
                    break;

                case "2":
                    oIscrRicevutaSempre.IsChecked = true;
                    break;
            }

            // "B" means printing on the payment slip and "A" means the plain receipt. Other values
            // leave the checkbox as it is.
            switch (dtset.Rows[0]["TipoStaRicevute"].ToString().Trim())
            {
                case "A":
                    chBollettino.IsChecked = false;
                    break;

                case "B":
                    chBollettino.IsChecked = true;
                    break;
            }

            query = "select * from quariza.fitavapi";

            DataTable dtled;
            dtled = MainWindow._controller.EseguiQuery(query);

            // Column order of the credential row is user, encrypted password, PC name, client ID.
            // The password is decrypted with the same key that bMemorizzaFitav_Click uses to
            // encrypt it.
            if (dtled.Rows.Count > 0)
            {
                tUtenteFitav.Text = dtled.Rows[0][0].ToString();
                tPasswordFitav.Password = MainWindow._controller.decripta(dtled.Rows[0][1].ToString(), "DECRYPTION_KEY_PLACEHOLDER");
                tNomePCFitav.Text = dtled.Rows[0][2].ToString();
                tClientID.Text = dtled.Rows[0][3].ToString();
            }

            tCellulare.Text = dtset.Rows[0]["Telefono"].ToString().Trim();

            int anno;
            int progRice;

            anno = DateTime.Now.Year;
            progRice = 1;
            tAnnoRicevuta.Text = anno.ToString();

            // Reads the receipt counter for the current year and shows the next number. A stored
            // 41 displays 42, and a missing row for the year displays 1. A non-numeric value makes
            // Convert.ToInt32 throw, which is caught in Page_Loaded.
            query = "select ricevuteIscrizioni from gestgaredb.progressivi where Anno='" + anno.ToString() + "'";

            dtprog = MainWindow._controller.EseguiQuery(query);

            if (dtprog.Rows.Count > 0)
            {
                progRice = Convert.ToInt32(dtprog.Rows[0][0].ToString()) + 1;
            }

            tProgressivoRicevuta.Text = progRice.ToString();

            // Any MenuScelto value other than "Completo" is shown as the quick menu.
            if (MainWindow.MenuScelto == "Completo")
            {
                MenuCompleto.IsChecked = true;
                MenuVeloce.IsChecked = false;
            }
            else
            {
                MenuCompleto.IsChecked = false;
                MenuVeloce.IsChecked = true;
            }

            // Overrides the radio buttons set from the Lingua column: the page shows the language
            // the program is running in. Any value other than "it" is treated as English.
            if (MainWindow.glo.LinguaProgramma == "it")
            {
                italiano.IsChecked = true;
                inglese.IsChecked = false;
            }
            else
            {
                italiano.IsChecked = false;
                inglese.IsChecked = true;
            }

            if (dtset.Rows[0]["AbilStampaStatino"].ToString().Trim() != "")
            {
                ccAbilStampaStatino.IsChecked = dtset.Rows[0]["AbilStampaStatino"].ToString().Trim() == "S" ? true : false;
            }

            // An empty FormatoData leaves the combo at its XAML default instead of clearing it.
            if (dtset.Rows[0]["FormatoData"].ToString().Trim() != "")
            {
                cbFormatoData.Text = dtset.Rows[0]["FormatoData"].ToString().Trim();
            }

        }

        /// <summary>
        /// Handles both language radio buttons. It only warns that a restart is needed; the actual
        /// saving happens in bMemorizza_Click.
        /// </summary>
        private void Lingua_Checked(object sender, RoutedEventArgs e)
        {
            // Checked events raised while the page is still being built are ignored.
            if (!this.IsLoaded)
                return;

            string nuovaLingua = italiano.IsChecked == true ? "it" : "en";

            if (nuovaLingua == linguaCorrente)
                return;

            linguaCorrente = nuovaLingua;

            MessageBox.Show("Memorizza le impostazioni e riavviare il programma\n\nSave the settings and restart the program",
                "Informazione / Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #region EVENTI

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The CultureInfo created with new is writable, so changing ShortDatePattern after
            // assigning it still affects the thread's date formatting.
            var culture = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            // All captions are set from the resource class after the thread culture has been
            // changed just above.
            TabSocietà.Header = GestGareC_View.Resources.Resource.Societa;
            lCodiceSocietà.Content = GestGareC_View.Resources.Resource.Codice_Società;
            lIndirizzo.Content = GestGareC_View.Resources.Resource.Indirizzo;
            lCap_Città_Prov.Content = GestGareC_View.Resources.Resource.Cap__Città__Prov;
            lCodiceFiscale.Content = GestGareC_View.Resources.Resource.Codice_Fiscale;
            lPartitaIva.Content = GestGareC_View.Resources.Resource.Partita_IVA;
            lIndirizzoEmail.Content = GestGareC_View.Resources.Resource.Indirizzo_Email;
            lCellulare.Content = GestGareC_View.Resources.Resource.Cellulare;
            lNazione.Content = GestGareC_View.Resources.Resource.Nazione;
            lLogo.Content = GestGareC_View.Resources.Resource.Logo;
            lNuovaPassword.Content = GestGareC_View.Resources.Resource.Nuova_Password;
            lRipetiPassword.Content = GestGareC_View.Resources.Resource.Ripeti_Password;
            lProceduraStampe.Content = GestGareC_View.Resources.Resource.Procedura_Stampe;
            bMemorizza.Content = GestGareC_View.Resources.Resource.Memorizza;
            bConfigurazione.Content = GestGareC_View.Resources.Resource.Genera_File_Configurazione_per_Visual_Campi___GestgareVS;
            TabImpostazioniGenerali.Header = GestGareC_View.Resources.Resource.Impostazioni_Generali;
            TabMODALITASTAMPASTATINI.Header = GestGareC_View.Resources.Resource.MODALITà_STAMPA_STATINI;
            ccStatino_Prefincato.Content = GestGareC_View.Resources.Resource.Stampa_Statini_su_Carta_Prefincata;
            ccLogoStatino.Content = GestGareC_View.Resources.Resource.Stampa_Logo_su_Statini;
            lStatiniperpagina.Content = GestGareC_View.Resources.Resource.Statini_per_pagina;
            TabISCRIZIONI_STAMPA_STATINO.Header = GestGareC_View.Resources.Resource.ISCRIZIONI__STAMPA_STATINO;

            lStampastatinoacompletamentosquadra.Content = GestGareC_View.Resources.Resource.Stampa_statino_a_completamento_squadra;
            oIscrStatino0.Content = GestGareC_View.Resources.Resource.Mai;
            oIscrStatino1.Content = GestGareC_View.Resources.Resource.Su_Conferma;
            oIscrStatino2.Content = GestGareC_View.Resources.Resource.Sempre;
            lN_CopieStatino.Content = GestGareC_View.Resources.Resource.N__Copie_Statino;
            TabISCRIZIONI_STAMPA_RICEVUTA.Header = GestGareC_View.Resources.Resource.ISCRIZIONI__STAMPA_RICEVUTA;
            lStampaRicevutaIscrizioni.Content = GestGareC_View.Resources.Resource.Stampa_Ricevuta_Iscrizioni;
            oIscrRicevutaMai.Content = GestGareC_View.Resources.Resource.Mai;
            oIscrRicevutaConferma.Content = GestGareC_View.Resources.Resource.Su_Conferma;
            oIscrRicevutaSempre.Content = GestGareC_View.Resources.Resource.Sempre;
            chBollettino.Content = GestGareC_View.Resources.Resource.Stampa_su_Bollettino;
            lProgressivo.Content = GestGareC_View.Resources.Resource.Progressivo;
            lAnno.Content = GestGareC_View.Resources.Resource.Anno;
            lStampante.Content = GestGareC_View.Resources.Resource.Stampante;
            TabALTREIMPOSTAZIONI.Header = GestGareC_View.Resources.Resource.ALTRE_IMPOSTAZIONI;
            lEsecuzioneclassificaogni.Content = GestGareC_View.Resources.Resource.Esecuzione_classifica_ogni___;
            ccStampeOris.Content = GestGareC_View.Resources.Resource.Stampe_secondo_standard_ORIS;
            ccElfipaTxt_Csv.Content = GestGareC_View.Resources.Resource.Esporta_il_file_Elfipa_txt__piattelli_acquisiti__in_Campoxx_csv;
            TabVARIE.Header = GestGareC_View.Resources.Resource.VARIE;
            ccAbilIdShooting.Content = GestGareC_View.Resources.Resource.Abilita_ID_Shooting_Data_in_Iscrizioni;
            lMin_Esecuzione_Ricalcolo_Premi_Riservati.Content= GestGareC_View.Resources.Resource.Min__Esecuzione_Ricalcolo_Premi_Riservati;
            lModalitàestrazioneClassificheOnline.Content= GestGareC_View.Resources.Resource.Modalità_estrazione_Classifica_Online;
            TabSTAMPASTATINOCONRISULTATIINAUTOMATICO.Header = GestGareC_View.Resources.Resource.STAMPA_STATINO_CON_RISULTATI_IN_AUTOMATICO;
            ccAbilStampaStatino.Content = GestGareC_View.Resources.Resource.Abilita_stampa_Statino_in_automatico_con_Risultati_alla_ricezione;
            TabFORMATODATA.Header = GestGareC_View.Resources.Resource.FORMATO_DATA;
            lFormatoData.Content = GestGareC_View.Resources.Resource.Formato_Data_m;
            TabSCELTAMENùAVVIO.Header = GestGareC_View.Resources.Resource.SCELTA_MENù_AVVIO;
            MenuCompleto.Content = GestGareC_View.Resources.Resource.Menù_completo;
            MenuVeloce.Content = GestGareC_View.Resources.Resource.Menù_Veloce;
            TabLINGUAPREDEFINITA.Header = GestGareC_View.Resources.Resource.LINGUA_PREDEFINITA;

            italiano.Content = GestGareC_View.Resources.Resource.Italiano;
            inglese.Content  = GestGareC_View.Resources.Resource.Inglese;

            TabFederazione.Header = GestGareC_View.Resources.Resource.Federazione;
            lIndirizzo2.Content = GestGareC_View.Resources.Resource.Indirizzo;
            lNomePC.Content = GestGareC_View.Resources.Resource.Nome_PC;
            bMemorizzaFitav.Content = GestGareC_View.Resources.Resource.Memorizza;
            TabLicenze.Header = GestGareC_View.Resources.Resource.Licenze;
            // Each loader has its own try block, so a failure while reading nations does not stop
            // the settings from loading. Errors from either one are discarded without a message.
            try
            {
                _00_LeggiNazioni();
            }
            catch (Exception error)
            {
            }

            try
            {
                _00_LeggiImpostazioni();
            }
            catch (Exception error)
            {
            }
        }

        private void cNazioni_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataTable dt = new DataTable();
            // The selected string is passed through Safe before being placed in the query. The
            // second column of the matching row is the description shown next to the combo.
            dt = MainWindow._controller.EseguiQuery("select * from TabNazioni where Codice = '" + MainWindow._controller.Safe(cNazionalita.Items[cNazionalita.SelectedIndex].ToString().Trim()) + "' order by Codice");
            if (dt.Rows.Count > 0)
            {
                tNazionalita.Text = dt.Rows[0][1].ToString().Trim();
            }
        }

        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            bool risposta;

            // Nothing is saved unless the two password boxes hold identical text. Two empty boxes
            // count as matching.
            if (tPassword.Password != tCopiaPassword.Password)
            {
                MessageBox.Show("Le password non coincidono");
            }
            else
            {
                // The in-memory table mirrors the Impostazioni columns and is the input for
                // EseguiUpdateGenerico.
                DataTable dt = new DataTable();
                dt.Columns.Add("Codice_Societa", typeof(String));
                dt.Columns.Add("Nome1", typeof(String));
                dt.Columns.Add("Nome2", typeof(String));
                dt.Columns.Add("Indirizzo", typeof(String));
                dt.Columns.Add("CAP", typeof(String));
                dt.Columns.Add("Localita", typeof(String));
                dt.Columns.Add("Provincia", typeof(String));
                dt.Columns.Add("CodiceFiscale", typeof(String));
                dt.Columns.Add("PartitaIVA", typeof(String));
                dt.Columns.Add("Nazionalita", typeof(String));
                dt.Columns.Add("Logo");
                dt.Columns.Add("Statino_Prefincato", typeof(String));
                dt.Columns.Add("LogoStatino", typeof(String));
                dt.Columns.Add("Statini_Pagina", typeof(String));
                dt.Columns.Add("IscrStatino", typeof(String));
                dt.Columns.Add("IscrCopieStatino", typeof(String));
                dt.Columns.Add("AggiornareClassificaMinuti", typeof(String));
                dt.Columns.Add("StampeOris", typeof(String));
                dt.Columns.Add("ElfipaTxt_Csv", typeof(String));
                dt.Columns.Add("AbilIdShooting", typeof(String));
                dt.Columns.Add("MinutiCalcoloPremiRiservati", typeof(String));
                dt.Columns.Add("ModoEstrazioneClassifica", typeof(String));
                dt.Columns.Add("AbilStampaStatino", typeof(String));
                dt.Columns.Add("FormatoData", typeof(String));
                dt.Columns.Add("Indirizzo_Email", typeof(String));
                dt.Columns.Add("Telefono", typeof(String));
                dt.Columns.Add("Rec", typeof(int));
                dt.Columns.Add("AbilStaRicevute", typeof(String));
                dt.Columns.Add("TipoStaRicevute", typeof(String));
                dt.Columns.Add("Lingua", typeof(int));

                var row = dt.NewRow();

                // The row is filled by position, so each index must follow the order of the
                // Columns.Add calls above. Inserting a column shifts every later index, up to
                // Lingua at 29.
                row[0] = tCodice_Societa.Text;
                row[1] = tNome1.Text;
                row[2] = tNome2.Text;
                row[3] = tIndirizzo.Text;
                row[4] = tCAP.Text;
                row[5] = tLocalita.Text;
                row[6] = tProvincia.Text;
                row[7] = tCodiceFiscale.Text;
                row[8] = tPartitaIva.Text;
                row[9] = cNazionalita.Text;
                row[10] = tLogo.Text;
                row[11] = ccStatino_Prefincato.IsChecked == true ? "S" : "N";
                row[12] = ccLogoStatino.IsChecked == true ? "S" : "N";
                // Empty numeric fields are replaced with defaults: one statino per page, one copy,
                // and five minutes for the classification refresh and the reserved-prize
                // recalculation.
                row[13] = tStatiniPagina.Text == "" ? "1" : tStatiniPagina.Text;
                row[14] = oIscrStatino0.IsChecked == true ? "0" : oIscrStatino1.IsChecked == true ? "1" : oIscrStatino2.IsChecked == true ? "2" : "0";
                row[15] = tIscrCopieStatino.Text == "" ? "1" : tIscrCopieStatino.Text;
                row[16] = tAggiornareClassificaMinuti.Text == "" ? "5" : tAggiornareClassificaMinuti.Text;
                row[17] = ccStampeOris.IsChecked == true ? "S" : "N";
                row[18] = ccElfipaTxt_Csv.IsChecked == true ? "S" : "N";
                row[19] = ccAbilIdShooting.IsChecked == true ? "S" : "N";
                row[20] = tMinutiCalcoloPremiRiservati.Text == "" ? "5" : tMinutiCalcoloPremiRiservati.Text;
                // Stores only the first letter of the chosen mode, "M" or "A", as expected by
                // _00_LeggiImpostazioni. An empty combo stores an empty string.
                row[21] = cModoEstrazioneClassifica.Text != "" ? cModoEstrazioneClassifica.Text.Substring(0, 1) : "";
                row[22] = ccAbilStampaStatino.IsChecked == true ? "S" : "N";
                row[23] = cbFormatoData.Text;
                row[24] = tIndirizzo_Email.Text;
                row[25] = tCellulare.Text;
                // Rec is the record key and is always 1. The dtpk table below repeats the same
                // value.
                row[26] = 1;
                row[27] = oIscrRicevutaMai.IsChecked == true ? "0" : oIscrRicevutaConferma.IsChecked == true ? "1" : oIscrRicevutaSempre.IsChecked == true ? "2" : "0";
                row[28] = chBollettino.IsChecked == true ? "B" : "A";
                row[29] = italiano.IsChecked == true ? 0 : 1;

                // Copies the chosen options into the global state so the rest of the program uses
                // them without reloading the settings.
                if (oIscrStatino0.IsChecked == true) MainWindow.glo.iscrStatino = 0;
                if (oIscrStatino1.IsChecked == true) MainWindow.glo.iscrStatino = 1;
                if (oIscrStatino2.IsChecked == true) MainWindow.glo.iscrStatino = 2;

                if (oIscrRicevutaMai.IsChecked == true) MainWindow.glo.abilStaRicevute = 0;
                if (oIscrRicevutaConferma.IsChecked == true) MainWindow.glo.abilStaRicevute = 1;
                if (oIscrRicevutaSempre.IsChecked == true) MainWindow.glo.abilStaRicevute = 2;

                if (chBollettino.IsChecked == true) MainWindow.glo.tipoStaRicevute = "B";
                else
                    MainWindow.glo.tipoStaRicevute = "A";

                dt.Rows.Add(row);

                // Key-only table holding Rec = 1. It goes to the delete, and the full row then
                // goes to the update, in that order.
                DataTable dtpk;
                dtpk = new DataTable();
                dtpk.Columns.Add("Rec", typeof(int));
                var rowpk = dtpk.NewRow();
                rowpk[0] = 1;
                dtpk.Rows.Add(rowpk);

                risposta = MainWindow._controller.EseguiDeleteGenerico("Impostazioni", dtpk);
                risposta = MainWindow._controller.EseguiUpdateGenerico("Impostazioni", dt);

                // The printer choice is written only when one is selected. Otherwise the ini keeps
                // its previous value.
                if (cStampanteRicevute.SelectedItem != null)
                {
                    string stampanteScelta = cStampanteRicevute.SelectedItem.ToString();
                    MainWindow._controller.scrivi_ini_File("gestgarecstampe.ini", "Generale", "StampanteScelta", stampanteScelta);
                }

                // When neither menu option is checked, MenuScelto keeps its current value and that
                // value is written back.
                if (MenuCompleto.IsChecked == true) MainWindow.MenuScelto = "Completo";
                else
                if (MenuVeloce.IsChecked == true) MainWindow.MenuScelto = "Veloce";

                MainWindow._controller.scrivi_ini_File("gestgarec.ini", "Menu", "TipoMenu", MainWindow.MenuScelto);

                // 0=IT 1=ing
                if (italiano.IsChecked == true) MainWindow.glo.LinguaProgramma = "it";
                else
                    if (inglese.IsChecked == true) MainWindow.glo.LinguaProgramma = "en";

                MainWindow._controller.scrivi_ini_File("gestgarec.ini", "Lingua", "LinguaPredefinita", MainWindow.glo.LinguaProgramma);

                MessageBox.Show("Impostazioni salvate");
            }
        }

        /// <summary>
        /// Lets the user choose the print executable. The path is written to the ini at once,
        /// independently of the Memorizza button.
        /// </summary>
        private void bStampe_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Executable Files (*.exe)|*.exe";
            dlg.Title = "Seleziona GestGareC Stampe";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                tStampe.Text = dlg.FileName;
                MainWindow._controller.scrivi_ini_File("gestgarecstampe.ini", "Generale", "Path", tStampe.Text);
            }
        }

        private void bLogo_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Seleziona il logo";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;

                try
                {
                // The file is opened only to check its size. A file that is not a readable image
                // makes FromFile throw and ends in the generic message. An image wider than 549 or
                // taller than 398 pixels, for example 600 × 300, is rejected.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(fileName))
                using (Bitmap bmp = new Bitmap(120, 120, PixelFormat.Format32bppArgb))
                {
                    if (img.Width > 549 || img.Height > 398)
                    {
                        System.Windows.MessageBox.Show("Il formato immagine non è corretto." +
                                                       " Dimensioni Massime:  549 x 398 px");
                        // Returning from inside the using block still disposes the image, and it
                        // skips the assignment and ini write below.
                        return;
                    }
                }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("Il formato immagine non è corretto.");
                    return;
                }

                // Only the path is stored. The image stays where the user picked it and is not
                // copied.
                tLogo.Text = dlg.FileName;

                MainWindow._controller.scrivi_ini_File("gestgarecstampe.ini", "Generale", "Logo", tLogo.Text);
            }
        }

        private void bConfigurazione_Click(object sender, RoutedEventArgs e)
        {
            // The relative "Config" folder is resolved against the process's current directory.
            if (!System.IO.Directory.Exists("Config"))
            {
                System.IO.Directory.CreateDirectory("Config");
            }

            String LocalIPv4 = GetLocalIPv4();

            if (MainWindow._controller.ip_server() != "localhost" && MainWindow._controller.ip_server() != "127.0.0.1")
            {
                LocalIPv4 = MainWindow._controller.ip_server();
            }
            else
                LocalIPv4 = GetLocalIPv4();

            // Both targets are deleted first because File.Copy without the overwrite flag throws
            // when the destination already exists.
            if (System.IO.File.Exists("Config/GestGareCMySQL.ini"))
            {
                System.IO.File.Delete("Config/GestGareCMySQL.ini");
            }

            if (System.IO.File.Exists("Config/GG25Cli.key"))
            {
                System.IO.File.Delete("Config/GG25Cli.key");
            }
            MainWindow._controller.scrivi_conf(LocalIPv4, "Config/GestGareCMySQL.ini");

            // The .key file is a byte-for-byte copy of the .ini just written.
            System.IO.File.Copy("Config/GestGareCMySQL.ini", "Config/GG25Cli.key");
            System.Windows.MessageBox.Show("File creato nella cartella Config");
        }

        /// <summary>
        /// Returns the first IPv4 address in the order DNS lists them for this host, or "Non
        /// trovato" if there is none. IPv6 entries are skipped.
        /// </summary>
        static String GetLocalIPv4()
        {
            string localIP = "Non trovato";

            foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }

            return localIP;
        }

        #endregion EVENTI

        /// <summary>
        /// Converts the body of a successful registration reply. The caller reads clientId from the
        /// returned ClientReg.
        /// </summary>
        public ClientReg registraClient(string response)
        {
            JJ jj = new JJ();
            jj.response = response;
            return jj.hh;
        }

        private async void bMemorizzaFitav_Click(object sender, RoutedEventArgs e)
        {
            String sql;


            // Deleting every row before the insert leaves the table with a single credential row,
            // which is what _00_LeggiImpostazioni reads as Rows[0].
            sql = "delete from quariza.fitavapi";
            MainWindow._controller.EseguiQueryGenerica(sql);

            // The password is encrypted with the same key used to decrypt it on load. The text
            // fields go through Safe.
            sql = "insert into quariza.fitavapi values ('" + MainWindow._controller.Safe(tUtenteFitav.Text) + "' , '" + MainWindow._controller.cripta(tPasswordFitav.Password, "DECRYPTION_KEY_PLACEHOLDER") + "' , '" + MainWindow._controller.Safe(tNomePCFitav.Text) + "' , '" + MainWindow._controller.Safe(tClientID.Text) + "')";

            MainWindow._controller.EseguiQueryGenerica(sql);

            // Registration with the federation service runs only when no client ID is stored yet.
            // A filled field skips straight to the final message.
            if (tClientID.Text == "")
            {
                String user = tUtenteFitav.Text;
                String password = tPasswordFitav.Password;
                // The PC name field is what the service receives as clientName.
                String clientid = tNomePCFitav.Text;


                String url = "https://fidis.fitav.it:9090/auth/clientRegistration";

                // JSON da inviare
                string json = $"{{\"username\": \"{user}\", \"password\": \"{password}\", \"clientName\": \"{clientid}\"}}";

                using (var client = new System.Net.Http.HttpClient())
                {
                    var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    System.Net.Http.HttpResponseMessage response;
                    string responseString;
                    // On a network or transport error, the message is shown and the method returns
                    // before "Procedura completata". The credentials saved above stay in the
                    // table.
                    try
                    {
                        response = await client.PostAsync(url, content);
                        responseString = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }

                    // Se arriva 400, responseString sarà già il JSON
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        MessageBox.Show(responseString);
                        return;
                    }
                    else
                    {
                        ClientReg ha = registraClient(responseString);
                        clientid = ha.clientId;
                        // No WHERE clause is needed because the table holds only the row inserted
                        // above. The new ID is also shown in the field so a second click skips
                        // registration.
                        sql = "Update quariza.FitavAPI set IDClient = '" + MainWindow._controller.Safe(ha.clientId) + "'";
                        MainWindow._controller.EseguiQueryGenerica(sql);

                        tClientID.Text = ha.clientId;
                    }
                }
            }

            MessageBox.Show("Procedura completata");
        }

        private void chGM_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing the shared value first means a password entered in an earlier dialog cannot
            // satisfy this check.
            MainWindow.password = "";
            PasswordBox pb = new PasswordBox();

            pb.ShowDialog();

            // On a wrong password the box is unchecked again and StampeGiochi is left untouched.
            // Only a match sets it to 1.
            if (MainWindow.password != "PASSWORD_PLACEHOLDER")
            {
                MessageBox.Show("Password errata");
                chGM.IsChecked = false;
            }
            else
            {
                String sql;

                sql = "update gestgaredb.impostazioni set StampeGiochi = 1";

                MainWindow._controller.EseguiQueryGenerica(sql);
            }
        }

        /// <summary>
        /// Unchecking writes StampeGiochi = 0 with no password check.
        /// </summary>
        private void chGM_Unchecked(object sender, RoutedEventArgs e)
        {
            String sql;

            sql = "update gestgaredb.impostazioni set StampeGiochi = 0";

            MainWindow._controller.EseguiQueryGenerica(sql);
        }

        /// <summary>
        /// Reads only the pixel dimensions and disposes the image before returning. Embedded color
        /// management is turned off for this load.
        /// </summary>
        public static System.Drawing.Size GetSize(string path)
        {
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(path, useEmbeddedColorManagement: false))
                return new System.Drawing.Size(img.Width, img.Height);
        }

        /// <summary>
        /// Draws the whole source into a 120 × 120 bitmap at 96 DPI without keeping the aspect
        /// ratio, so only square sources keep their proportions.
        /// </summary>
        public static void ResizeTo120(string inputPath, string outputPath)
        {
            using (System.Drawing.Image src = System.Drawing.Image.FromFile(inputPath))
            using (Bitmap dst = new Bitmap(120, 120, PixelFormat.Format32bppArgb))
            {
                Console.WriteLine($"Originale: {src.Width} x {src.Height}");
                dst.SetResolution(96, 96);

                using (Graphics g = Graphics.FromImage(dst))
                {
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                    using (var ia = new System.Drawing.Imaging.ImageAttributes())
                    {
                        // Mirrored wrapping gives bicubic sampling real pixels past the source
                        // edges, which avoids a faint border in the scaled image.
                        ia.SetWrapMode(WrapMode.TileFlipXY);

                        g.DrawImage(
                            src,
                            new Rectangle(0, 0, 120, 120),
                            0, 0, src.Width, src.Height,
                            GraphicsUnit.Pixel,
                            ia
                        );
                    }
                }

                // Scegli formato in base all'estensione di outputPath
                string ext = System.IO.Path.GetExtension(outputPath).ToLowerInvariant();
                // The extension is lower-cased first, so ".PNG" selects PNG. Extensions other than
                // png, gif and bmp, including ".jpg", save as JPEG.
                ImageFormat fmt = ext switch
                {
                    ".png" => ImageFormat.Png,
                    ".gif" => ImageFormat.Gif,
                    ".bmp" => ImageFormat.Bmp,
                    _ => ImageFormat.Jpeg
                };

                dst.Save(outputPath, fmt);
            }
        }

        /// <summary>
        /// Picks the header logo, requires a square image, and stores a 120 × 120 copy instead of
        /// the original file.
        /// </summary>
        private void bLogoIntestazione_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Seleziona il logo";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;

                try
                {
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(fileName))
                using (Bitmap bmp = new Bitmap(120, 120, PixelFormat.Format32bppArgb))
                {
                    // Only the width-to-height equality is checked. A 300 × 300 image passes,
                    // while 300 × 200 is rejected.
                    if (img.Width != img.Height)
                    {
                        System.Windows.MessageBox.Show("Il formato immagine non è corretto." +
                                                       " La lunghezza immagine è diversa dall'altezza.");
                        return;
                    }
                }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("Il formato immagine non è corretto.");
                    return;
                }

                // Crea nome file nuovo: dataora_nomeSorgente nella stessa cartella del sorgente
                string dir = System.IO.Path.GetDirectoryName(fileName);
                string nome = System.IO.Path.GetFileName(fileName);
                // The timestamp prefix gives each resize a new name, so the original is never
                // overwritten. For example, logo.png becomes a name in the form
                // yyyyMMdd_HHmmss_logo.png in the same folder.
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string nuovoNome = System.IO.Path.Combine(dir, $"{timestamp}_{nome}");

                // The copy keeps the source extension, so ResizeTo120 saves it in the matching
                // format. This call runs outside the try above, so errors while writing the copy
                // are not caught here.
                ResizeTo120(fileName, nuovoNome);

                tLogoIntestazione.Text = nuovoNome;

                // The ini points at the resized copy, not at the file the user chose.
                MainWindow._controller.scrivi_ini_File("gestgarecstampe.ini", "Generale", "LogoIntestazione", nuovoNome);
            }
        }
    }
}
