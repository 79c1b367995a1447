/*
 * Edits one shooting-order setup row: nine text and background colour pairs, scroll speed, heat
 * range, the first-series and automatic-size flags, and the grid font. Window_Loaded sets the
 * captions and fills the type combo with inCarica raised. Window_ContentRendered then loads the
 * row for the chosen type into lstElencoOggetti and the controls, and clears inCarica so that
 * later combo changes reload. Double-clicking a grid cell edits a colour in memory, and btnFont
 * replaces FontDefault. SalvaDati writes everything back with one parameterized UPDATE and then
 * reloads. On closing, the dialog result tells the caller whether anything was saved or the types
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Documents;
using MySql.Data.MySqlClient;

// Alias necessari per evitare ambiguità
using MessageBox   = System.Windows.MessageBox;
using FontDialog   = System.Windows.Forms.FontDialog;
using ColorDialog  = System.Windows.Forms.ColorDialog;
using Cursors      = System.Windows.Input.Cursors;
// le righe della griglia dei colori, come in SetupClassifica
using ElencoOggetti = GestGare25_VS.SetupClassifica.ElencoOggetti;

namespace GestGare25_VS
{
    /// <summary>
    /// Colori, carattere e velocità del tabellone dell'ordine di tiro (FormVisOrdiniTiro): la riga di
    /// visgare.SETUP_ORDINE_TIRO della tipologia scelta in ImpostazioniOrdineDiTiro, come SetupClassifica
    /// per SETUP_CLASSIFICA.
    /// </summary>
    public partial class SetupOrdineTiro : System.Windows.Window
    {
        // ── Campi privati ─────────────────────────────────────────────────────
        private int ID_SETUP;
        /// <summary>
        /// This is the font shown in txtCarattereGriglia and written by SalvaDati. It comes from
        /// the loaded row, is replaced only when the font dialog returns OK, and stays null until a
        /// row has been loaded.
        /// </summary>
        private Font FontDefault;
        /// <summary>
        /// Starting colour of the colour dialog. It keeps the last colour picked, whichever cell it
        /// went to, and begins as the default Color value.
        /// </summary>
        private System.Drawing.Color ColorDefault;

        private bool inCarica = false;
        /// <summary>
        /// This becomes true after any successful save, or a change of the setup types, and is
        /// returned as the dialog result on close.
        /// </summary>
        private bool inModifica = false;
        /// <summary>
        /// Components of the last picked colour. Each OK in the colour dialog overwrites them
        /// before they are joined into the stored string.
        /// </summary>
        private byte colorA =255, colorR =255, colorG =255, colorB =255;

        /// <summary>
        /// Captions for the OGGETTO column. SettaLingua overwrites them before the first load, so
        /// the list copies whichever language is current.
        /// </summary>
        private string sGridOggettoTitolo          ="TITOLO";
        private string sGridOggettoTestata         ="TESTATA";
        private string sGridOggettoCampo           ="CAMPO";
        private string sGridOggettoTestataBatteria ="TESTATA BATTERIA";
        private string sGridOggettoTestataSquadra  ="TESTATA SQUADRA";
        private string sGridOggettoTestataSerie    ="TESTATA SERIE";
        private string sGridOggettoPettorale       ="PETTORALE";
        private string sGridOggettoNominativo      ="NOMINATIVO";
        private string sGridOggettoCategoria       ="CATEGORIA";

        /// <summary>
        /// The grid rows. They are cleared and rebuilt on every load, and SalvaDati reads them by
        /// position.
        /// </summary>
        private List<ElencoOggetti> lstElencoOggetti = new List<ElencoOggetti>();

        // ── Costruttore ───────────────────────────────────────────────────────
        public SetupOrdineTiro(int IdSetup)
        {
            // The type ID to open with; Window_Loaded selects it in the combo once the list of
            // types is filled.
            ID_SETUP = IdSetup;
            InitializeComponent();
        }

        // ── Window_Loaded ─────────────────────────────────────────────────────
        private void Window_Loaded(object sender,
            System.Windows.RoutedEventArgs e)
        {
            // inCarica is raised first so that neither the combo fill nor the selection of
            // ID_SETUP triggers a load. The single first load runs in Window_ContentRendered.
            inCarica = true;
            SettaLingua();
            cmbTabSupport_Loaded();
            // This overrides the type with ID 1 that cmbTabSupport_Loaded selects.
            cmbTabSupport.SelectedValue = ID_SETUP;
        }

        private void SettaLingua()
        {
            // Language 4 gets Italian captions and every other code gets English. The column
            // headers set here are the texts the double-click handler compares with the clicked
            // column.
            if (App.iLingua == 4)
            {
                Title="Setup Ordine di Tiro [Parametri e Colori]";
                lblTitle.Content="SETUP ORDINE DI TIRO";
                lblFiltraNome.Content="Tipologia Setup:";
                lblTitleColor.Content="Colori Griglia";
                lblTitleParametri.Content="Parametri Griglia";
                lblTitleVelocitaScorrimento.Content="Velocità scorrimento:";
                lblTitleBattIni.Content="Dalla batteria:";
                lblTitleBattFin.Content="Alla batteria:";
                lblTitlePrimaSerie.Content="Solo la prima serie del campo:";
                lblTitleCarattereGriglia.Content="Carattere Griglia:";
                lblTitleGrandezzaFont.Content="Grandezza Font Automatica:";
                rbPrimaSerieSI.Content="SI";
                rbGrandezzaFontSI.Content="SI";
                dbGridElenco.Columns[1].Header="OGGETTO";
                dbGridElenco.Columns[2].Header="TESTO";
                dbGridElenco.Columns[4].Header="SFONDO";
                sGridOggettoTitolo="TITOLO";
                sGridOggettoTestata="TESTATA";
                sGridOggettoCampo="CAMPO";
                sGridOggettoTestataBatteria="TESTATA BATTERIA";
                sGridOggettoTestataSquadra="TESTATA SQUADRA";
                sGridOggettoTestataSerie="TESTATA SERIE";
                sGridOggettoPettorale="PETTORALE";
                sGridOggettoNominativo="NOMINATIVO";
                sGridOggettoCategoria="CATEGORIA";
                btnOK.Content="Salva";
                btnOKEsci.Content="Salva/Esci";
                btnChiudi.Content="Annulla/Chiudi";
            }
            else
            {
                Title="Shooting Order Setup [Parameters and Colors]";
                lblTitle.Content="SHOOTING ORDER SETUP";
                lblFiltraNome.Content="Setup Type:";
                lblTitleColor.Content="Grid Colors";
                lblTitleParametri.Content="Grid parameters";
                lblTitleVelocitaScorrimento.Content="Scroll speed:";
                lblTitleBattIni.Content="From heat:";
                lblTitleBattFin.Content="To heat:";
                lblTitlePrimaSerie.Content="Only the field's first series:";
                lblTitleCarattereGriglia.Content="Grid font:";
                lblTitleGrandezzaFont.Content="Automatic Font Size:";
                rbPrimaSerieSI.Content="YES";
                rbGrandezzaFontSI.Content="YES";
                dbGridElenco.Columns[1].Header="OBJECT";
                dbGridElenco.Columns[2].Header="TEXT";
                dbGridElenco.Columns[4].Header="BACKGROUND";
                // The object names are display text only; SalvaDati finds the items by list
                // position, not by name.
                sGridOggettoTitolo="TITLE";
                sGridOggettoTestata="HEADER";
                sGridOggettoCampo="FIELD";
                sGridOggettoTestataBatteria="HEAT HEADER";
                sGridOggettoTestataSquadra="SQUAD HEADER";
                sGridOggettoTestataSerie="SERIES HEADER";
                sGridOggettoPettorale="BIB";
                sGridOggettoNominativo="NAME";
                sGridOggettoCategoria="CATEGORY";
                btnOK.Content="Save";
                btnOKEsci.Content="Save/Exit";
                btnChiudi.Content="Close";
            }
        }

        // ── LoadSetup_OrdineTiro() ────────────────────────────────────────────
        private void LoadSetup_OrdineTiro()
        {
            // The wait cursor is reset on both the success path and the error path.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            // Clearing first means the rebuilt list holds only the items of the type now selected.
            lstElencoOggetti.Clear();
            try
            {
                // The selected value is converted to an int before it goes into the SQL text. A
                // null selection throws here and ends in the message box below.
                string sSelectTable =
                    " select * FROM visgare.SETUP_ORDINE_TIRO where ID_TAB_CONFIGURAZIONE_ORDINE_TIRO= " +
                    Convert.ToInt32(cmbTabSupport.SelectedValue.ToString()).ToString();

                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dtTabSchema = GestGareC_Controller.UserController.EseguiQuery_VS(sSelectTable);

                // Normally one row matches. If more did, each would add nine more items and the
                // controls would show the last row, while SalvaDati reads only the first nine
                // items. With no row, the list stays empty and the other controls keep their
                // earlier values.
                for (int i = 0; i < dtTabSchema.Rows.Count; i++)
                {
                    // Each database row adds the nine grid items in a fixed order. SalvaDati
                    // reads them back by list position (index 0 is TITOLO, index 8 is CATEGORIA).
                    // The ID values 1 to 9 are what the double-click handler uses to find the item
                    // to recolour.
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=1, OGGETTO=sGridOggettoTitolo,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TITOLO_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TITOLO_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=2, OGGETTO=sGridOggettoTestata,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TESTATA_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TESTATA_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=3, OGGETTO=sGridOggettoCampo,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_CAMPO_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_CAMPO_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=4, OGGETTO=sGridOggettoTestataBatteria,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TESTATA_BATT_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TESTATA_BATT_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=5, OGGETTO=sGridOggettoTestataSquadra,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TESTATA_SQUADRA_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TESTATA_SQUADRA_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=6, OGGETTO=sGridOggettoTestataSerie,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TESTATA_SERIE_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TESTATA_SERIE_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=7, OGGETTO=sGridOggettoPettorale,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_PETTORALE_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_PETTORALE_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=8, OGGETTO=sGridOggettoNominativo,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_NOMINATIVO_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_NOMINATIVO_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=9, OGGETTO=sGridOggettoCategoria,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_CATEGORIA_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_CATEGORIA_S"].ToString()
                    });
                    // FREQUENZA, BATT_INI and BATT_FIN are shown exactly as stored; the digit
                    // filters act only on typing.
                    txtFrequenza.Text=dtTabSchema.Rows[i]["FREQUENZA"].ToString();
                    txtBattIni.Text=dtTabSchema.Rows[i]["BATT_INI"].ToString();
                    txtBattFin.Text=dtTabSchema.Rows[i]["BATT_FIN"].ToString();
                    // Only the exact text SI selects the SI option, as FormVisOrdiniTiro reads it.
                    if (dtTabSchema.Rows[i]["PRIMA_SERIE"].ToString()=="SI")
                        rbPrimaSerieSI.IsChecked=true;
                    else
                        rbPrimaSerieNO.IsChecked=true;
                    if (dtTabSchema.Rows[i]["FONT_AUTOMATICO"].ToString()=="SI")
                        rbGrandezzaFontSI.IsChecked=true;
                    else
                        rbGrandezzaFontNO.IsChecked=true;
                    // Setting Text to empty removes the previous inlines. The font name, size and
                    // bold flag are then added again, each value in bold and ended by a carriage
                    // return.
                    txtCarattereGriglia.Text="";
                    txtCarattereGriglia.Inlines.Add("Font: ");
                    txtCarattereGriglia.Inlines.Add(
                        new Run(dtTabSchema.Rows[i]["CARATTERE_FONT"].ToString()+"\r")
                        { FontWeight=System.Windows.FontWeights.Bold });
                    txtCarattereGriglia.Inlines.Add("Dimensione: ");
                    txtCarattereGriglia.Inlines.Add(
                        new Run(dtTabSchema.Rows[i]["CARATTERE_DIMENSIONE"].ToString()+"\r")
                        { FontWeight=System.Windows.FontWeights.Bold });
                    txtCarattereGriglia.Inlines.Add("Grassetto: ");
                    txtCarattereGriglia.Inlines.Add(
                        new Run(dtTabSchema.Rows[i]["CARATTERE_GRASSETTO"].ToString()+"\r")
                        { FontWeight=System.Windows.FontWeights.Bold });
                    // The bold flag is taken from the row as FormVisOrdiniTiro reads it, so a
                    // save without a new font choice keeps CARATTERE_GRASSETTO.
                    FontDefault = new Font(
                        dtTabSchema.Rows[i]["CARATTERE_FONT"].ToString(),
                        Convert.ToInt32(
                            Convert.ToDecimal(dtTabSchema.Rows[i]["CARATTERE_DIMENSIONE"].ToString())),
                        dtTabSchema.Rows[i]["CARATTERE_GRASSETTO"].ToString().ToUpper()=="TRUE"
                            ? System.Drawing.FontStyle.Bold
                            : System.Drawing.FontStyle.Regular);
                }

                // The same list instance is assigned every time, so the Items.Refresh call is what
                // makes the grid read the cleared and refilled list again.
                dbGridElenco.ItemsSource=lstElencoOggetti;
                dbGridElenco.Items.Refresh();
                // The cells are coloured again after the rows have been rebound.
                SetupClassifica.ColoraCelle(dbGridElenco);
                System.Windows.Input.Mouse.OverrideCursor=null;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor=null;
                MessageBox.Show(ex.Message.ToString(),
                    "Load Table SETUP_ORDINE_TIRO",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
                return;
            }
            finally { }
        }

        /// <summary>
        /// The grid is filled and coloured only after the window content has rendered, because
        /// ColoraCelle needs the generated row and cell containers.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            LoadSetup_OrdineTiro();
            // inCarica is cleared only after the first load, so from now on a type chosen in the
            // combo reloads the row.
            inCarica=false;
        }

        private void Window_Closing(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            // This runs on every close path, including Save/Exit and the Close button, so the
            // caller learns of changes however the window is left.
            DialogResult=new bool?(inModifica);
        }

        // ── cmbTabSupport_Loaded() ────────────────────────────────────────────
        private void cmbTabSupport_Loaded()
        {
            System.Windows.Input.Mouse.OverrideCursor=Cursors.Wait;
            try
            {
                // Types are listed by ID. DataColumn.ToString gives the column name, so the combo
                // displays TIPOLOGIA and returns ID as its value.
                string sSelectTable =
                    " SELECT T1.ID as ID,T1.DESCRIZIONE AS TIPOLOGIA  " +
                    "FROM visgare.TAB_CONFIGURAZIONE_ORDINE_TIRO T1  ORDER BY T1.ID";

                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dtTabSchema = GestGareC_Controller.UserController.EseguiQuery_VS(sSelectTable);

                cmbTabSupport.ItemsSource    = dtTabSchema.DefaultView;
                cmbTabSupport.DisplayMemberPath = dtTabSchema.Columns["TIPOLOGIA"].ToString();
                cmbTabSupport.SelectedValuePath = dtTabSchema.Columns["ID"].ToString();
                // When any types exist, the type whose ID is 1 is selected. Window_Loaded then
                // overrides it, while the reload after the types dialog keeps it.
                cmbTabSupport.SelectedValue     = dtTabSchema.Rows.Count > 0 ? 1 : 0;

                System.Windows.Input.Mouse.OverrideCursor=null;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor=null;
                MessageBox.Show(ex.Message.ToString(),
                    "Load Table DB TAB_CONFIGURAZIONE_ORDINE_TIRO ",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
                return;
            }
            finally { }
        }

        private void rbGrandezzaFontSI_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // Next, Return and Tab step forward, and PageUp or Prior step back. The handlers
            // together form the chain: frequency, first heat, last heat, first-series NO option,
            // Save. Both font-size options also go on to Save, and PageUp from them returns to the
            // first-series NO option.
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                rbPrimaSerieNO.Focus();
        }

        private void rbGrandezzaFontNO_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                rbPrimaSerieNO.Focus();
        }

        private void rbPrimaSerieSI_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // Both first-series options move on to Save and step back to the last-heat box.
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtBattFin.Focus();
        }

        private void rbPrimaSerieNO_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtBattFin.Focus();
        }

        private void btnFont_Click(object sender,
            System.Windows.RoutedEventArgs e)
        {
            // The dialog is pre-filled from FontDefault whenever the summary shows text, so it
            // opens on the current grid font.
            var fontDialog = new FontDialog();
            if (txtCarattereGriglia.Text!="")
                fontDialog.Font=new Font(
                    FontDefault.Name, FontDefault.Size, FontDefault.Style);
            if (fontDialog.ShowDialog()==System.Windows.Forms.DialogResult.OK)
            {
                Font font = fontDialog.Font;
                txtCarattereGriglia.Text="";
                txtCarattereGriglia.Inlines.Add("Font: ");
                txtCarattereGriglia.Inlines.Add(
                    new Run(font.Name.ToString()+"\r")
                    { FontWeight=System.Windows.FontWeights.Bold });
                txtCarattereGriglia.Inlines.Add("Dimensione: ");
                txtCarattereGriglia.Inlines.Add(
                    new Run(font.Size.ToString()+"\r")
                    { FontWeight=System.Windows.FontWeights.Bold });
                txtCarattereGriglia.Inlines.Add("Grassetto: ");
                // font.Bold prints True or False, the same text LoadSetup_OrdineTiro upper-cases
                // and compares with TRUE.
                txtCarattereGriglia.Inlines.Add(
                    new Run(font.Bold.ToString()+"\r")
                    { FontWeight=System.Windows.FontWeights.Bold });
                // Only the font in memory changes here; nothing is stored until SalvaDati runs.
                FontDefault=fontDialog.Font;
            }
        }

        /// <summary>
        /// Save keeps the window open; Save/Exit saves and then closes it.
        /// </summary>
        private void btnOK_Click(object sender,
            System.Windows.RoutedEventArgs e) => SalvaDati();

        /// <summary>
        /// Close runs even when the save failed and showed its message. The dialog result then
        /// reflects only earlier successful saves or type changes.
        /// </summary>
        private void btnOKEsci_Click(object sender,
            System.Windows.RoutedEventArgs e) { SalvaDati(); Close(); }

        private void btnChiudi_Click(object sender,
            System.Windows.RoutedEventArgs e) => Close();

        private void txtFrequenza_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // From the frequency box, PageUp jumps to Save, which closes the loop of the key
            // chain.
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                txtBattIni.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                btnOK.Focus();
        }

        private void txtFrequenza_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtFrequenza.Background=System.Windows.Media.Brushes.White;

        /// <summary>
        /// The box with focus turns yellow and returns to white when it loses focus, like the other
        /// inputs.
        /// </summary>
        private void txtFrequenza_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtFrequenza.Background=System.Windows.Media.Brushes.Yellow;

        private void txtFrequenza_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            // Digits only for the scroll speed: the board waits FREQUENZA × 10 ms a step.
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | false))
                e.Handled=true;
        }

        private void txtBattIni_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                txtBattFin.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtFrequenza.Focus();
        }

        private void txtBattIni_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtBattIni.Background=System.Windows.Media.Brushes.White;

        private void txtBattIni_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtBattIni.Background=System.Windows.Media.Brushes.Yellow;

        private void txtBattIni_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            // Input gets through only if its last character is a digit. Typing 7 is accepted; a
            // letter or a minus sign is discarded.
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | false))
                e.Handled=true;
        }

        private void txtBattFin_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // The last-heat box hands on to the NO option of the first-series group.
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                rbPrimaSerieNO.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtBattIni.Focus();
        }

        private void txtBattFin_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtBattFin.Background=System.Windows.Media.Brushes.White;

        private void txtBattFin_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtBattFin.Background=System.Windows.Media.Brushes.Yellow;

        private void txtBattFin_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            // Same digit-only filter as for the first heat: typing 3 is accepted and a letter is
            // discarded.
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | false))
                e.Handled=true;
        }

        private void dbGridElenco_MouseDoubleClick(object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicks are ignored while the grid is hidden.
            if (dbGridElenco.Visibility!=System.Windows.Visibility.Visible)
                return;
            if (dbGridElenco.SelectedIndex<0)
            {
                if (App.iLingua==4)
                    MessageBox.Show("Nessuna riga selezionata", "Attenzione",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation,
                        System.Windows.MessageBoxResult.OK);
                else
                    MessageBox.Show("No row selected", "Caution",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation,
                        System.Windows.MessageBoxResult.OK);
                return;
            }
            string sColonna = "";
            // The item's ID (1 to 9) picks the list entry to recolour; the column comes from the
            // cell under the mouse.
            int id=((ElencoOggetti)dbGridElenco.SelectedItem).ID;
            // The loop walks up the visual tree from the clicked element to its DataGridCell. A
            // click outside any cell ends at the check below, without opening the colour dialog.
            System.Windows.DependencyObject depObj =(System.Windows.DependencyObject)e.OriginalSource;
            while (depObj!=null &&
                   !(depObj is System.Windows.Controls.DataGridCell))
                depObj=System.Windows.Media.VisualTreeHelper.GetParent(depObj);
            if (depObj==null) return;
            if (depObj is System.Windows.Controls.DataGridCell)
            {
                var dataGridCell=depObj as System.Windows.Controls.DataGridCell;
                dataGridCell.Focus();
                sColonna=dataGridCell.Column.Header.ToString();
            }
            // The dialog opens on the last colour picked, not on the cell's current colour.
            var colorDialog=new ColorDialog();
            colorDialog.Color=ColorDefault;
            if (colorDialog.ShowDialog()==System.Windows.Forms.DialogResult.OK)
            {
                // The colour is remembered even when the clicked column is neither text nor
                // background, for example OGGETTO. In that case no item changes.
                ColorDefault=colorDialog.Color;
                colorA=colorDialog.Color.A;
                colorR=colorDialog.Color.R;
                colorG=colorDialog.Color.G;
                colorB=colorDialog.Color.B;
                for (int index=0; index<lstElencoOggetti.Count; index++)
                {
                    // An opaque red is stored as 255;255;0;0; which is the A;R;G;B; text that
                    // clsFunction.EstraiColore reads once it is split on ';'.
                    if (lstElencoOggetti[index].ID==id)
                    {
                        // The clicked column's header is compared with the header text that
                        // SettaLingua set for the current language.
                        if (sColonna=="TESTO" || sColonna=="TEXT")
                            lstElencoOggetti[index].COLOR_TESTO=
                                colorA+";"+colorR+";"+colorG+";"+colorB+";";
                        else if (sColonna=="SFONDO" || sColonna=="BACKGROUND")
                            lstElencoOggetti[index].COLOR_SFONDO=
                                colorA+";"+colorR+";"+colorG+";"+colorB+";";
                    }
                }
                // The cells are recoloured at once. The new string lives only in lstElencoOggetti
                // until SalvaDati writes it, and a reload drops it.
                SetupClassifica.ColoraCelle(dbGridElenco);
            }
        }

        // ── SalvaDati() ───────────────────────────────────────────────────────
        private void SalvaDati()
        {
            // A radio group with neither option checked is saved as SI, as in SetupClassifica.
            string sPrimaSerie = rbPrimaSerieNO.IsChecked==true ? "NO" : "SI";
            string sFontAutomatico = rbGrandezzaFontNO.IsChecked==true ? "NO" : "SI";
            try
            {
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                // The list is indexed 0 to 8 directly, so this needs the nine items that
                // LoadSetup_OrdineTiro builds. With an empty list, the indexing throws and the
                // catch reports it.
                string executeQuery=
                    "update visgare.SETUP_ORDINE_TIRO set " +
                    " COLORE_TITOLO_T=@COLORE_TITOLO_T, COLORE_TITOLO_S=@COLORE_TITOLO_S, " +
                    " COLORE_TESTATA_T=@COLORE_TESTATA_T, COLORE_TESTATA_S=@COLORE_TESTATA_S, " +
                    " COLORE_CAMPO_T=@COLORE_CAMPO_T, COLORE_CAMPO_S=@COLORE_CAMPO_S, " +
                    " COLORE_TESTATA_BATT_T=@COLORE_TESTATA_BATT_T, COLORE_TESTATA_BATT_S=@COLORE_TESTATA_BATT_S, " +
                    " COLORE_TESTATA_SQUADRA_T=@COLORE_TESTATA_SQUADRA_T, COLORE_TESTATA_SQUADRA_S=@COLORE_TESTATA_SQUADRA_S, " +
                    " COLORE_TESTATA_SERIE_T=@COLORE_TESTATA_SERIE_T, COLORE_TESTATA_SERIE_S=@COLORE_TESTATA_SERIE_S, " +
                    " COLORE_PETTORALE_T=@COLORE_PETTORALE_T, COLORE_PETTORALE_S=@COLORE_PETTORALE_S, " +
                    " COLORE_NOMINATIVO_T=@COLORE_NOMINATIVO_T, COLORE_NOMINATIVO_S=@COLORE_NOMINATIVO_S, " +
                    " COLORE_CATEGORIA_T=@COLORE_CATEGORIA_T, COLORE_CATEGORIA_S=@COLORE_CATEGORIA_S, " +
                    " FREQUENZA=@FREQUENZA, BATT_INI=@BATT_INI, BATT_FIN=@BATT_FIN, PRIMA_SERIE=@PRIMA_SERIE, " +
                    " CARATTERE_FONT=@CARATTERE_FONT, CARATTERE_DIMENSIONE=@CARATTERE_DIMENSIONE, " +
                    " CARATTERE_GRASSETTO=@CARATTERE_GRASSETTO, FONT_AUTOMATICO=@FONT_AUTOMATICO " +
                    " where ID_TAB_CONFIGURAZIONE_ORDINE_TIRO=@ID_TAB_CONFIGURAZIONE_ORDINE_TIRO";
                // The connection is opened just before the statement runs and is closed when the
                // using block ends.
                using (MySqlConnection connessione = new MySqlConnection(GestGareC_Controller.UserController.glo.connectionString))
                {
                    // All values go in as parameters, and the colour strings are written exactly
                    // as the list holds them.
                    MySqlCommand comando = new MySqlCommand(executeQuery, connessione);
                    // Positions 0 to 8 follow the fixed order in which LoadSetup_OrdineTiro adds
                    // the items, so the Add calls and these indexes must change together.
                    comando.Parameters.AddWithValue("@COLORE_TITOLO_T", lstElencoOggetti[0].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_TITOLO_S", lstElencoOggetti[0].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_T", lstElencoOggetti[1].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_S", lstElencoOggetti[1].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_CAMPO_T", lstElencoOggetti[2].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_CAMPO_S", lstElencoOggetti[2].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_BATT_T", lstElencoOggetti[3].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_BATT_S", lstElencoOggetti[3].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_SQUADRA_T", lstElencoOggetti[4].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_SQUADRA_S", lstElencoOggetti[4].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_SERIE_T", lstElencoOggetti[5].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_TESTATA_SERIE_S", lstElencoOggetti[5].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_PETTORALE_T", lstElencoOggetti[6].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_PETTORALE_S", lstElencoOggetti[6].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_NOMINATIVO_T", lstElencoOggetti[7].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_NOMINATIVO_S", lstElencoOggetti[7].COLOR_SFONDO);
                    comando.Parameters.AddWithValue("@COLORE_CATEGORIA_T", lstElencoOggetti[8].COLOR_TESTO);
                    comando.Parameters.AddWithValue("@COLORE_CATEGORIA_S", lstElencoOggetti[8].COLOR_SFONDO);
                    // Empty boxes take the defaults of the board and of Supporto's default row.
                    comando.Parameters.AddWithValue("@FREQUENZA", string.IsNullOrEmpty(txtFrequenza.Text) ? "20" : txtFrequenza.Text);
                    comando.Parameters.AddWithValue("@BATT_INI", string.IsNullOrEmpty(txtBattIni.Text) ? "1" : txtBattIni.Text);
                    comando.Parameters.AddWithValue("@BATT_FIN", string.IsNullOrEmpty(txtBattFin.Text) ? "999" : txtBattFin.Text);
                    comando.Parameters.AddWithValue("@PRIMA_SERIE", sPrimaSerie);
                    // The name, size and bold flag come from FontDefault, so what is saved is the
                    // font from the last load or from the last font-dialog choice.
                    comando.Parameters.AddWithValue("@CARATTERE_FONT", FontDefault.Name);
                    // The size is kept between 10 and 50. A chosen 8 is stored as 10, 72 as 50,
                    // and 14.25 stays 14.25.
                    comando.Parameters.AddWithValue("@CARATTERE_DIMENSIONE",
                        FontDefault.Size<10 ? 10 : FontDefault.Size>50 ? 50 : FontDefault.Size);
                    // The flag is stored as True or False, which the load upper-cases and compares
                    // with TRUE.
                    comando.Parameters.AddWithValue("@CARATTERE_GRASSETTO", FontDefault.Bold.ToString());
                    comando.Parameters.AddWithValue("@FONT_AUTOMATICO", sFontAutomatico);
                    // Only the row of the type selected in the combo is updated. If that type has
                    // no row, nothing changes and no error is raised.
                    comando.Parameters.AddWithValue("@ID_TAB_CONFIGURAZIONE_ORDINE_TIRO", cmbTabSupport.SelectedValue);
                    connessione.Open();
                    comando.ExecuteNonQuery();
                }
                // This is set only after the UPDATE ran without an exception.
                inModifica=true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Save SETUP_ORDINE_TIRO",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
                // On failure the success message and the reload are skipped, so the edited values
                // stay on screen.
                return;
            }
            finally { }
            // The success message follows the same language rule as the captions.
            if (App.iLingua==4)
                MessageBox.Show("Salvataggio Effettuato!", "Informazione",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
            else
                MessageBox.Show("Saving made!", "Information",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
            btnChiudi.Focus();
            // The reload shows the values as they were stored, for example a font size raised to
            // 10.
            LoadSetup_OrdineTiro();
        }

        private void cmbTabSupport_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => cmbTabSupport.Background=System.Windows.Media.Brushes.White;

        private void cmbTabSupport_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => cmbTabSupport.Background=System.Windows.Media.Brushes.Yellow;

        private void cmbTabSupport_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // From the combo, both the forward keys and the backward keys go to Save.
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                btnOK.Focus();
        }

        private void cmbTabSupport_SelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The flag is raised during the window load and during the types reload, so the
            // explicit LoadSetup_OrdineTiro calls are the only loads then. A type chosen by the
            // user reloads the row and discards unsaved colour and font edits.
            if (inCarica) return;
            LoadSetup_OrdineTiro();
        }

        private void btnTipologia_Click(object sender,
            System.Windows.RoutedEventArgs e)
        {
            // The Supporto header follows the language rule: code 4 gets the Italian text, any
            // other code the English one.
            string sLabelIntestazione = "Tipologia Setup Ordine di Tiro";
            if (App.iLingua!=4) sLabelIntestazione="Shooting Order Setup Type";
            // A new type also gets its default SETUP_ORDINE_TIRO row (Supporto).
            bool? nullable =
                new Supporto("TAB_CONFIGURAZIONE_ORDINE_TIRO",
                    sLabelIntestazione).ShowDialog();
            bool? flag=nullable;
            // The combo is reloaded unless the dialog returned false.
            if (flag.GetValueOrDefault() || !flag.HasValue)
            {
                // The types changed: ImpostazioniOrdineDiTiro reloads its combo on close.
                inModifica=true;
                inCarica=true;
                // inCarica keeps the rebinding from triggering a load, so the row is loaded once,
                // by the explicit call. cmbTabSupport_Loaded selects the type with ID 1 again, so
                // the window then shows that type rather than the one chosen before.
                cmbTabSupport_Loaded();
                LoadSetup_OrdineTiro();
                inCarica=false;
            }
        }
    }
}
