/*
 * Shows and edits one ranking display setup row from visgare.SETUP_CLASSIFICA, picked in a combo
 * box filled from TAB_CONFIGURAZIONE_CLASSIFICA. Window_Loaded sets the interface language and
 * fills the combo, then Window_ContentRendered reads the chosen row into eleven grid rows of
 * colours plus text boxes, radio buttons and a font description, and ColoraCelle paints each row's
 * text and background cells from "A;R;G;B" strings. A double-click on a colour cell opens a colour
 * picker and rewrites that row's colour string in memory only. SalvaDati writes everything back in
 * one UPDATE and reloads. The inCarica flag stops combo selection changes from reloading while the
 * window sets the combo itself, and inModifica becomes the dialog result on close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

// Alias necessari per evitare ambiguità
using MessageBox   = System.Windows.MessageBox;
using FontDialog   = System.Windows.Forms.FontDialog;
using ColorDialog  = System.Windows.Forms.ColorDialog;
using Cursors      = System.Windows.Input.Cursors;
using Cursor       = System.Windows.Input.Cursor;
using Button       = System.Windows.Controls.Button;

namespace GestGare25_VS
{
    public partial class SetupClassifica : System.Windows.Window
    {
        // ── Campi privati ─────────────────────────────────────────────────────
        private int ID_SETUP;
        /// <summary>
        /// Font shown in the description block and written by SalvaDati; LoadSetup_Classifica
        /// builds it from the stored name and size, and btnFont_Click replaces it with the dialog's
        /// choice.
        /// </summary>
        private Font FontDefault;
        /// <summary>
        /// Last colour accepted in the colour dialog, used to preselect the dialog on the next
        /// double-click so repeated edits start from the previous pick.
        /// </summary>
        private System.Drawing.Color ColorDefault;

        /// <summary>
        /// True while the window sets the combo selection in code, so
        /// cmbTabSupport_SelectionChanged skips its reload; Window_ContentRendered and
        /// btnTipologia_Click clear it after their own single load.
        /// </summary>
        private bool inCarica = false;
        /// <summary>
        /// Becomes true after the first successful SalvaDati and stays true; Window_Closing hands
        /// it back as the dialog result.
        /// </summary>
        private bool inModifica = false;
        /// <summary>
        /// These hold the last picked colour, which the double-click handler writes into the
        /// clicked row.
        /// </summary>
        private byte colorA =255, colorR =255, colorG =255, colorB =255;

        /// <summary>
        /// Labels shown in the OGGETTO column, one per grid row; these starting values are always
        /// overwritten by SettaLingua before any load, so the language chosen there decides the
        /// text.
        /// </summary>
        private string sGridOggettoTitolo       ="TITOLO";
        private string sGridOggettoTestata      ="TESTATA";
        private string sGridOggettoTestataClassifica="TESTATA CLASSIFICA";
        private string sGridOggettoSpecialita   ="SPECIALITA'";
        private string sGridOggettoPosizione    ="POSIZIONE'";
        private string sGridOggettoPettorale    ="PETTORALE";
        private string sGridOggettoNominativo   ="NOMINATIVO";
        private string sGridOggettoCategoria    ="CATEGORIA";
        private string sGridOggettoTotali       ="TOTALI";
        private string sGridOggettoSerie        ="SERIE";
        private string sGridOggettoPettoralePremio="PETTORALE (A PREMIO)";

        /// <summary>
        /// Items source of the grid and the only in-memory copy of the colours; SalvaDati reads it
        /// by position 0 to 10, so the order built in LoadSetup_Classifica is part of the save
        /// contract.
        /// </summary>
        private List<ElencoOggetti> lstElencoOggetti = new List<ElencoOggetti>();

        // ── Costruttore ───────────────────────────────────────────────────────
        public SetupClassifica(int IdSetup)
        {
            // Stored before the window is built and read only in Window_Loaded to preselect this
            // configuration in the combo.
            ID_SETUP = IdSetup;
            InitializeComponent();
        }

        // ── Window_Loaded ─────────────────────────────────────────────────────
        private void Window_Loaded(object sender,
            System.Windows.RoutedEventArgs e)
        {
            // Raised before the combo is filled and selected so neither step triggers a load; the
            // one load happens in Window_ContentRendered.
            inCarica = true;
            SettaLingua();
            // Fills the combo and selects ID 1 by default; the next line then replaces that
            // default with the requested configuration.
            cmbTabSupport_Loaded();
            cmbTabSupport.SelectedValue = ID_SETUP;
        }

        private void SettaLingua()
        {
            // Value 4 picks Italian texts; any other value falls to English.
            if (App.iLingua == 4)
            {
                Title="Setup Classifica [Parametri e Colori]";
                lblTitle.Content="SETUP CLASSIFICHE";
                lblFiltraNome.Content="Tipologia Setup:";
                lblTitleColor.Content="Colori Griglia";
                lblTitleParametri.Content="Parametri Griglia";
                lblTitleVelocitaScorrimento.Content="Velocità scorrimento:";
                lblTitleRitardoScorrimento.Content="Ritardo inizio scorrimento:";
                lblTitleVisDettaglioSquadre.Content="Visualizza dettaglio squadre:";
                lblTitleVisSquadre8.Content="Visualizza 8 serie:";
                lblTitleVisPrimiN.Content="Solo i primi n tiratori:";
                lblTitleVisPrimiN_.Content="(0=Tutti)";
                lblTitleCarattereGriglia.Content="Carattere Griglia:";
                lblTitleGrandezzaFont.Content="Grandezza Font Automatica:";
                rbDetSquadreSI.Content="SI";
                rbZ8SerieSI.Content="SI";
                rbGrandezzaFontSI.Content="SI";
                rbVisPettoraleSI.Content="SI";
                // Header texts are compared literally in dbGridElenco_MouseDoubleClick
                // ("TESTO"/"SFONDO" here, "TEXT"/"BACKGROUND" in the English branch), so changing
                // them here without changing those comparisons stops colour edits from being
                // stored.
                dbGridElenco.Columns[1].Header="OGGETTO";
                dbGridElenco.Columns[2].Header="TESTO";
                dbGridElenco.Columns[4].Header="SFONDO";
                // Reset for each language because LoadSetup_Classifica copies these strings into
                // the OGGETTO column on every load.
                sGridOggettoTitolo="TITOLO";
                sGridOggettoTestata="TESTATA";
                sGridOggettoTestataClassifica="TESTATA CLASSIFICA";
                sGridOggettoSpecialita="SPECIALITA'";
                sGridOggettoPosizione="POSIZIONE'";
                sGridOggettoPettorale="PETTORALE";
                sGridOggettoNominativo="NOMINATIVO";
                sGridOggettoCategoria="CATEGORIA";
                sGridOggettoTotali="TOTALI";
                sGridOggettoSerie="SERIE";
                sGridOggettoPettoralePremio="PETTORALE (A PREMIO)";
                btnOK.Content="Salva";
                btnOKEsci.Content="Salva/Esci";
                btnChiudi.Content="Annulla/Chiudi";
            }
            else
            {
                Title="Ranking Setup [Parameters and Colors]";
                lblTitle.Content="CLASSIFICATION SETUP";
                lblFiltraNome.Content="Setup Type:";
                lblTitleColor.Content="Grid Colors";
                lblTitleParametri.Content="Grid parameters";
                lblTitleVelocitaScorrimento.Content="Scroll speed:";
                lblTitleRitardoScorrimento.Content="Scroll start delay:";
                lblTitleVisDettaglioSquadre.Content="View team details:";
                lblTitleVisSquadre8.Content="View 8 series:";
                lblTitleVisPrimiN.Content="Only the first n. Shooters:";
                lblTitleVisPrimiN_.Content="(0=All)";
                lblTitleCarattereGriglia.Content="Grid font:";
                lblTitleGrandezzaFont.Content="Automatic Font Size:";
                rbDetSquadreSI.Content="YES";
                rbZ8SerieSI.Content="YES";
                rbGrandezzaFontSI.Content="YES";
                rbVisPettoraleSI.Content="YES";
                // Must stay in step with the English comparisons in dbGridElenco_MouseDoubleClick,
                // which decide whether a double-click edits the text or the background colour.
                dbGridElenco.Columns[1].Header="OBJECT";
                dbGridElenco.Columns[2].Header="TEXT";
                dbGridElenco.Columns[4].Header="BACKGROUND";
                sGridOggettoTitolo="TITLE";
                sGridOggettoTestata="HEADER";
                sGridOggettoTestataClassifica="CLASSIFICATION HEAD";
                sGridOggettoSpecialita="SPECIALTY";
                sGridOggettoPosizione="POSITION'";
                sGridOggettoPettorale="CHEST";
                sGridOggettoNominativo="NAME";
                sGridOggettoCategoria="CATEGORY";
                sGridOggettoTotali="TOTAL";
                sGridOggettoSerie="SERIES";
                sGridOggettoPettoralePremio="PECTORAL (AWARD)";
                btnOK.Content="Save";
                btnOKEsci.Content="Save/Exit";
                btnChiudi.Content="Close";
            }
        }

        // ── LoadSetup_Classifica() ────────────────────────────────────────────
        private void LoadSetup_Classifica()
        {
            // Wait cursor is cleared on both the success path and in the catch, so an exception
            // does not leave it stuck.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            // Cleared first so a reload after saving or after a combo change replaces the rows
            // instead of appending to them.
            lstElencoOggetti.Clear();
            try
            {
                // The selected value goes through ToString and Convert.ToInt32, so a null or
                // non-numeric selection throws here and is reported by the catch below.
                string sSelectTable =
                    " select * FROM visgare.SETUP_CLASSIFICA where ID_TAB_CONFIGURAZIONE_CLASSIFICA= " +
                    Convert.ToInt32(cmbTabSupport.SelectedValue.ToString()).ToString();

                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dtTabSchema = GestGareC_Controller.UserController.EseguiQuery_VS(sSelectTable);

                // Each returned row appends eleven items; with one matching row the grid has
                // eleven rows, with none it stays empty and the text boxes and radio buttons keep
                // their earlier values.
                for (int i = 0; i < dtTabSchema.Rows.Count; i++)
                {
                    // IDs 1 to 11 follow a fixed order, one item per display element, each pairing
                    // a text colour column (_T) with a background colour column (_S);
                    // dbGridElenco_MouseDoubleClick finds a row by this ID and SalvaDati writes
                    // the items back by list position in the same order.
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
                        ID=3, OGGETTO=sGridOggettoTestataClassifica,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TESTATA_CLASS_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TESTATA_CLASS_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=4, OGGETTO=sGridOggettoSpecialita,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_SPECIALITA_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_SPECIALITA_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=5, OGGETTO=sGridOggettoPosizione,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_POSIZIONE_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_POSIZIONE_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=6, OGGETTO=sGridOggettoPettorale,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_PETTORALE_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_PETTORALE_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=7, OGGETTO=sGridOggettoNominativo,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_NOMINATIVO_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_NOMINATIVO_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=8, OGGETTO=sGridOggettoCategoria,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_CATEGORIA_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_CATEGORIA_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=9, OGGETTO=sGridOggettoTotali,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_TOTALI_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_TOTALI_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=10, OGGETTO=sGridOggettoSerie,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_SERIE_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_SERIE_S"].ToString()
                    });
                    lstElencoOggetti.Add(new ElencoOggetti()
                    {
                        ID=11, OGGETTO=sGridOggettoPettoralePremio,
                        TESTO="", COLOR_TESTO=dtTabSchema.Rows[i]["COLORE_PETTORALE_PREMIO_T"].ToString(),
                        SFONDO="", COLOR_SFONDO=dtTabSchema.Rows[i]["COLORE_PETTORALE_PREMIO_S"].ToString()
                    });
                    txtFrequenza.Text=dtTabSchema.Rows[i]["FREQUENZA"].ToString();
                    // An empty multiplier column is shown as "1", the same value SalvaDati writes
                    // when the box is left empty.
                    txtMoltiplicatoreVelocita.Text=string.IsNullOrEmpty(
                        dtTabSchema.Rows[i]["MOLTIPLICATORE_VELOCITA"].ToString())
                        ? "1"
                        : dtTabSchema.Rows[i]["MOLTIPLICATORE_VELOCITA"].ToString();
                    txtRitardoSco.Text=dtTabSchema.Rows[i]["RITARDO_SCO"].ToString();
                    txtZPrimi.Text=dtTabSchema.Rows[i]["N_PRIMI"].ToString();
                    // Only the exact string "SI" checks the YES button; any other stored value,
                    // empty included, checks NO.
                    if (dtTabSchema.Rows[i]["DET_SQUADRE"].ToString()=="SI")
                        rbDetSquadreSI.IsChecked=true;
                    else
                        rbDetSquadreNO.IsChecked=true;
                    if (dtTabSchema.Rows[i]["VIS_8SERIE"].ToString()=="SI")
                        rbZ8SerieSI.IsChecked=true;
                    else
                        rbZ8SerieNO.IsChecked=true;
                    if (dtTabSchema.Rows[i]["FONT_AUTOMATICO"].ToString()=="SI")
                        rbGrandezzaFontSI.IsChecked=true;
                    else
                        rbGrandezzaFontNO.IsChecked=true;
                    // Unlike the other flags, an empty value here also counts as YES, so rows that
                    // have never stored this column show the bib number.
                    if (dtTabSchema.Rows[i]["VISUALIZZA_PETTORALE"].ToString()=="SI" ||
                        dtTabSchema.Rows[i]["VISUALIZZA_PETTORALE"].ToString()=="")
                        rbVisPettoraleSI.IsChecked=true;
                    else
                        rbVisPettoraleNO.IsChecked=true;
                    // Setting Text to empty clears the earlier inlines, so each load rebuilds the
                    // four label/value lines instead of adding to them; the "\r" at the end of
                    // each value breaks the lines.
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
                    txtCarattereGriglia.Inlines.Add("Corsivo: ");
                    txtCarattereGriglia.Inlines.Add(
                        new Run(dtTabSchema.Rows[i]["CARATTERE_CORSIVO"].ToString()+"\r")
                        { FontWeight=System.Windows.FontWeights.Bold });
                    // Only name and size go into this font. The size is parsed as a decimal with
                    // the current culture and rounded to the nearest integer, ties to even: a
                    // stored 12 gives 12, 10.5 gives 10 and 11.5 gives 12.
                    FontDefault = new Font(
                        dtTabSchema.Rows[i]["CARATTERE_FONT"].ToString(),
                        Convert.ToInt32(
                            Convert.ToDecimal(dtTabSchema.Rows[i]["CARATTERE_DIMENSIONE"].ToString())));
                }

                dbGridElenco.ItemsSource=lstElencoOggetti;
                // Refresh is needed because the same list instance may already be the items
                // source, and its items raise no change notifications.
                dbGridElenco.Items.Refresh();
                // Runs after the items source is set so there are rows whose cells can be painted.
                ColoraCelle(dbGridElenco);
                System.Windows.Input.Mouse.OverrideCursor=null;
            }
            catch (Exception ex)
            {
                // Any failure, from the query or from a missing column name, leaves the grid with
                // whatever rows were added before the exception.
                System.Windows.Input.Mouse.OverrideCursor=null;
                MessageBox.Show(ex.Message.ToString(),
                    "Load Table SETUP_CLASSIFICA",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
                return;
            }
            finally { }
        }

        // ── Metodi celle griglia ──────────────────────────────────────────────
        private static T GetVisualChild<T>(
            System.Windows.Media.Visual parent)
            where T : System.Windows.Media.Visual
        {
            // Depth-first search: each child is tested itself before its own subtree is searched,
            // and the first match ends the loop; null comes back when no descendant has type T.
            T childReturn = null;
            int numVisuals =
                System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i=0; i<numVisuals; i++)
            {
                System.Windows.Media.Visual child =
                    (System.Windows.Media.Visual)
                    System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                childReturn = child as T;
                if (childReturn==null) childReturn = GetVisualChild<T>(child);
                if (childReturn!=null) break;
            }
            return childReturn;
        }

        /// <summary>
        /// Goes from the row container to its cells presenter to the cell at the given column
        /// index; the row container exists only for rows the grid has generated, which is why
        /// ColoraCelle scrolls each row into view first.
        /// </summary>
        public static System.Windows.Controls.DataGridCell GetCell(
            int rowIndex, int columnIndex,
            System.Windows.Controls.DataGrid dg)
        {
            var row = dg.ItemContainerGenerator.ContainerFromIndex(rowIndex)
                as System.Windows.Controls.DataGridRow;
            var presenter =
                GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex)
                as System.Windows.Controls.DataGridCell;
            return cell;
        }

        /// <summary>
        /// Paints the TESTO colour cell (column 2) and the SFONDO colour cell (column 4) of every
        /// row from the item's colour strings. These locals are separate from the instance fields
        /// of the same names; being static, this method cannot reach those fields.
        /// </summary>
        internal static void ColoraCelle(System.Windows.Controls.DataGrid dbGridElenco)
        {
            byte a, r, g, b;
            byte colorA;
            byte colorR;
            byte colorG;
            byte colorB;
            // Fallback colour for rows without a usable colour string: white with alpha 200.
            a=200; r=255; g=255; b=255;
            try
            {
                System.Windows.Media.Color color =
                    System.Windows.Media.Color.FromArgb(a, r, g, b);
                System.Windows.Media.SolidColorBrush brush =
                    new System.Windows.Media.SolidColorBrush(color);
                // Scrolls to the top and forces layout so the first rows' containers exist before
                // GetCell asks for them.
                if (dbGridElenco.Items.Count>0)
                    dbGridElenco.ScrollIntoView(dbGridElenco.Items[0]);
                dbGridElenco.UpdateLayout();
                for (int i=0; i<dbGridElenco.Items.Count; i++)
                {
                    // Scrolling each row into view makes the grid generate its container, so
                    // GetCell finds the cell even for rows that were off screen.
                    dbGridElenco.ScrollIntoView(dbGridElenco.Items[i]);
                    var cell = GetCell(i, 2, dbGridElenco);
                    // Stored strings look like "255;0;128;0;", which splits into five parts with
                    // an empty last one; parts 0 to 3 are read as A, R, G, B, giving opaque green
                    // here.
                    string[] ColorePartsTesto =
                        ((ElencoOggetti)dbGridElenco.Items[i])
                        .COLOR_TESTO.ToString().Split(';');
                    // A string with no ';', including an empty one, has a single part and takes
                    // the fallback colour; a part outside 0 to 255 or not numeric makes
                    // Convert.ToByte throw, reported by the catch.
                    if (ColorePartsTesto.Length>1)
                    {
                        colorA=Convert.ToByte(ColorePartsTesto[0]);
                        colorR=Convert.ToByte(ColorePartsTesto[1]);
                        colorG=Convert.ToByte(ColorePartsTesto[2]);
                        colorB=Convert.ToByte(ColorePartsTesto[3]);
                    }
                    else
                    {
                        colorA=a; colorR=r; colorG=g; colorB=b;
                    }
                    color=System.Windows.Media.Color.FromArgb(colorA, colorR, colorG, colorB);
                    brush=new System.Windows.Media.SolidColorBrush(color);
                    // Background and foreground get the same brush, so the cell shows as a plain
                    // colour swatch.
                    cell.Background=brush; cell.Foreground=brush;
                    cell=GetCell(i, 4, dbGridElenco);
                    ColorePartsTesto=((ElencoOggetti)dbGridElenco.Items[i])
                        .COLOR_SFONDO.ToString().Split(';');
                    if (ColorePartsTesto.Length>1)
                    {
                        colorA=Convert.ToByte(ColorePartsTesto[0]);
                        colorR=Convert.ToByte(ColorePartsTesto[1]);
                        colorG=Convert.ToByte(ColorePartsTesto[2]);
                        colorB=Convert.ToByte(ColorePartsTesto[3]);
                    }
                    else
                    {
                        colorA=a; colorR=r; colorG=g; colorB=b;
                    }
                    color=System.Windows.Media.Color.FromArgb(colorA, colorR, colorG, colorB);
                    brush=new System.Windows.Media.SolidColorBrush(color);
                    cell.Background=brush; cell.Foreground=brush;
                }
            }
            catch (Exception ex)
            {
                // One bad row ends the loop, so later rows keep their previous colours.
                System.Windows.Input.Mouse.OverrideCursor=null;
                MessageBox.Show(ex.Message.ToString(),
                    "COLORA CELLE",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Loading waits until the content is rendered so the grid can produce row containers for
        /// ColoraCelle; inCarica is cleared only afterwards, making later combo changes reload.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            LoadSetup_Classifica();
            inCarica=false;
        }

        /// <summary>
        /// A ShowDialog caller gets true once any save in this window succeeded, even if the window
        /// was then closed with Annulla/Chiudi.
        /// </summary>
        private void Window_Closing(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            DialogResult=new bool?(inModifica);
        }

        // ── cmbTabSupport_Loaded() ────────────────────────────────────────────
        private void cmbTabSupport_Loaded()
        {
            // Called directly from Window_Loaded and btnTipologia_Click, not as an event handler;
            // it rebinds the combo each time.
            System.Windows.Input.Mouse.OverrideCursor=Cursors.Wait;
            try
            {
                string sSelectTable =
                    " SELECT T1.ID as ID,T1.DESCRIZIONE AS TIPOLOGIA  " +
                    "FROM visgare.TAB_CONFIGURAZIONE_CLASSIFICA T1  ORDER BY T1.ID";

                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dtTabSchema = GestGareC_Controller.UserController.EseguiQuery_VS(sSelectTable);

                cmbTabSupport.ItemsSource    = dtTabSchema.DefaultView;
                // A DataColumn's ToString gives its name, so these set the paths to "TIPOLOGIA"
                // for display and "ID" for the value.
                cmbTabSupport.DisplayMemberPath = dtTabSchema.Columns["TIPOLOGIA"].ToString();
                cmbTabSupport.SelectedValuePath = dtTabSchema.Columns["ID"].ToString();
                // Selects ID 1 when any rows exist; if no row has ID 1 nothing is selected.
                // Window_Loaded overrides this with the requested ID afterwards.
                cmbTabSupport.SelectedValue     = dtTabSchema.Rows.Count > 0 ? 1 : 0;

                System.Windows.Input.Mouse.OverrideCursor=null;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor=null;
                MessageBox.Show(ex.Message.ToString(),
                    "Load Table DB TAB_CONFIGURAZIONE_CLASSIFICA ",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
                return;
            }
            finally { }
        }

        /// <summary>
        /// Lets through a digit, or a single decimal point when the box has none yet: with "12" a
        /// "." is accepted, with "1.2" a second "." is rejected.
        /// </summary>
        private void txtZPrimi_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            bool flag=false;
            if (e.Text==".")
                flag=!((System.Windows.Controls.TextBox)sender).Text.Contains(".");
            // Only the last character of the composed text is tested; Handled=true discards the
            // input.
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | flag))
                e.Handled=true;
        }

        private void txtZPrimi_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // Key.Next and Key.PageDown share a value, as do Key.Prior and Key.PageUp, so both
            // names are checked for whichever one ToString returns. This box ends the forward
            // chain txtFrequenza, txtMoltiplicatoreVelocita, txtRitardoSco, txtZPrimi, then btnOK;
            // PageUp walks the chain backwards.
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtRitardoSco.Focus();
        }

        private void txtZPrimi_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
        {
            txtZPrimi.Background=System.Windows.Media.Brushes.White;
        }

        private void txtZPrimi_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
        {
            // Yellow marks the focused field; the LostFocus handler sets it back to white. The
            // other text boxes and the combo use the same pair.
            txtZPrimi.Background=System.Windows.Media.Brushes.Yellow;
        }

        /// <summary>
        /// Return or PageDown jumps to btnOK, while Tab or PageUp goes to rbZ8SerieNO; the NO
        /// button and both rbVisPettorale buttons behave the same way.
        /// </summary>
        private void rbGrandezzaFontSI_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return")
                btnOK.Focus();
            else if (e.Key.ToString()=="Tab")
                rbZ8SerieNO.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                rbZ8SerieNO.Focus();
        }

        private void rbGrandezzaFontNO_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return")
                btnOK.Focus();
            else if (e.Key.ToString()=="Tab")
                rbZ8SerieNO.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                rbZ8SerieNO.Focus();
        }

        private void rbVisPettoraleSI_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return")
                btnOK.Focus();
            else if (e.Key.ToString()=="Tab")
                rbZ8SerieNO.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                rbZ8SerieNO.Focus();
        }

        private void rbVisPettoraleNO_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return")
                btnOK.Focus();
            else if (e.Key.ToString()=="Tab")
                rbZ8SerieNO.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                rbZ8SerieNO.Focus();
        }

        /// <summary>
        /// Opens the Windows Forms font dialog, preset with FontDefault when a description is
        /// already shown, and on OK rewrites the four description lines and stores the chosen font
        /// for SalvaDati.
        /// </summary>
        private void btnFont_Click(object sender,
            System.Windows.RoutedEventArgs e)
        {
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
                txtCarattereGriglia.Inlines.Add(
                    new Run(font.Bold.ToString()+"\r")
                    { FontWeight=System.Windows.FontWeights.Bold });
                txtCarattereGriglia.Inlines.Add("Corsivo: ");
                // Bold and italic are shown as "True" or "False" here, the same text SalvaDati
                // stores for them.
                txtCarattereGriglia.Inlines.Add(
                    new Run(font.Italic.ToString()+"\r")
                    { FontWeight=System.Windows.FontWeights.Bold });
                // Only this assignment changes what gets saved; cancelling the dialog leaves both
                // the description and FontDefault as they were.
                FontDefault=fontDialog.Font;
            }
        }

        private void btnOK_Click(object sender,
            System.Windows.RoutedEventArgs e) => SalvaDati();

        /// <summary>
        /// Close runs whether or not the save worked, because SalvaDati reports its own errors and
        /// does not throw.
        /// </summary>
        private void btnOKEsci_Click(object sender,
            System.Windows.RoutedEventArgs e) { SalvaDati(); Close(); }

        private void btnChiudi_Click(object sender,
            System.Windows.RoutedEventArgs e) => Close();

        /// <summary>
        /// Digits only, with no decimal point, unlike txtZPrimi and txtRitardoSco.
        /// </summary>
        private void txtMoltiplicatoreVelocita_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | false))
                e.Handled=true;
        }

        /// <summary>
        /// Second step of the text box chain: forward to txtRitardoSco, back with PageUp to
        /// txtFrequenza.
        /// </summary>
        private void txtMoltiplicatoreVelocita_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                txtRitardoSco.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtFrequenza.Focus();
        }

        private void txtMoltiplicatoreVelocita_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtMoltiplicatoreVelocita.Background=System.Windows.Media.Brushes.White;

        private void txtMoltiplicatoreVelocita_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtMoltiplicatoreVelocita.Background=System.Windows.Media.Brushes.Yellow;

        /// <summary>
        /// Same rule as txtZPrimi: digits plus at most one decimal point.
        /// </summary>
        private void txtRitardoSco_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            bool flag=false;
            if (e.Text==".")
                flag=!((System.Windows.Controls.TextBox)sender).Text.Contains(".");
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | flag))
                e.Handled=true;
        }

        /// <summary>
        /// Third step: forward to txtZPrimi, back to txtMoltiplicatoreVelocita.
        /// </summary>
        private void txtRitardoSco_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                txtZPrimi.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtMoltiplicatoreVelocita.Focus();
        }

        private void txtRitardoSco_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtRitardoSco.Background=System.Windows.Media.Brushes.White;

        private void txtRitardoSco_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtRitardoSco.Background=System.Windows.Media.Brushes.Yellow;

        /// <summary>
        /// First step of the chain: forward to txtMoltiplicatoreVelocita, while PageUp wraps round
        /// to btnOK.
        /// </summary>
        private void txtFrequenza_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                txtMoltiplicatoreVelocita.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                btnOK.Focus();
        }

        private void txtFrequenza_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtFrequenza.Background=System.Windows.Media.Brushes.White;

        private void txtFrequenza_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => txtFrequenza.Background=System.Windows.Media.Brushes.Yellow;

        /// <summary>
        /// Digits only; an empty box is saved as "20" by SalvaDati.
        /// </summary>
        private void txtFrequenza_PreviewTextInput(object sender,
            System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!(char.IsDigit(e.Text, e.Text.Length-1) | false))
                e.Handled=true;
        }

        /// <summary>
        /// Return or PageDown goes to txtZPrimi and Tab to btnOK; the NO button swaps those two
        /// targets. PageUp goes to txtRitardoSco from either.
        /// </summary>
        private void rbZ8SerieSI_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return")
                txtZPrimi.Focus();
            else if (e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtRitardoSco.Focus();
        }

        private void rbZ8SerieNO_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return")
                btnOK.Focus();
            else if (e.Key.ToString()=="Tab")
                txtZPrimi.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtRitardoSco.Focus();
        }

        /// <summary>
        /// Both team-detail buttons send Return, PageDown and Tab to btnOK and PageUp to
        /// txtRitardoSco.
        /// </summary>
        private void rbDetSquadreSI_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtRitardoSco.Focus();
        }

        private void rbDetSquadreNO_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                txtRitardoSco.Focus();
        }

        /// <summary>
        /// Opens a colour picker for the double-clicked colour cell and writes the result into the
        /// selected row's text or background colour string, then repaints; nothing reaches the
        /// database until SalvaDati.
        /// </summary>
        private void dbGridElenco_MouseDoubleClick(object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dbGridElenco.Visibility!=System.Windows.Visibility.Visible)
                return;
            // A double-click with no selected row shows a warning in the current language and
            // changes nothing.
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
            // The row's ID, 1 to 11, identifies which item to update, since each load gives each
            // ID to one item per stored row.
            int id=((ElencoOggetti)dbGridElenco.SelectedItem).ID;
            // Walks up the visual tree from the clicked element to its enclosing cell to learn
            // which column was hit; if no cell encloses the click, the handler stops.
            System.Windows.DependencyObject depObj =(System.Windows.DependencyObject)e.OriginalSource;
            while (depObj!=null &&
                   !(depObj is System.Windows.Controls.DataGridCell))
                depObj=System.Windows.Media.VisualTreeHelper.GetParent(depObj);
            if (depObj==null) return;
            if (depObj is System.Windows.Controls.DataGridCell)
            {
                var dataGridCell=depObj as System.Windows.Controls.DataGridCell;
                dataGridCell.Focus();
                // The header text is the column's only identity here, so it must match the strings
                // set in SettaLingua.
                sColonna=dataGridCell.Column.Header.ToString();
            }
            var colorDialog=new ColorDialog();
            // Preselects the previous pick; on the first double-click this is the field's default
            // value.
            colorDialog.Color=ColorDefault;
            if (colorDialog.ShowDialog()==System.Windows.Forms.DialogResult.OK)
            {
                // The byte fields are kept for building the "A;R;G;B;" string below.
                ColorDefault=colorDialog.Color;
                colorA=colorDialog.Color.A;
                colorR=colorDialog.Color.R;
                colorG=colorDialog.Color.G;
                colorB=colorDialog.Color.B;
                System.Windows.Media.Color color =
                    System.Windows.Media.Color.FromArgb(
                        colorDialog.Color.A, colorDialog.Color.R,
                        colorDialog.Color.G, colorDialog.Color.B);
                System.Windows.Media.SolidColorBrush brush =
                    new System.Windows.Media.SolidColorBrush(color);
                for (int index=0; index<lstElencoOggetti.Count; index++)
                {
                    if (lstElencoOggetti[index].ID==id)
                    {
                        // Column names differ by language, so the branch follows App.iLingua; a
                        // double-click in the OGGETTO column matches neither name and only updates
                        // the remembered colour.
                        if (App.iLingua==4)
                        {
                            if (sColonna=="TESTO")
                                lstElencoOggetti[index].COLOR_TESTO=
                                    colorA+";"+colorR+";"+colorG+";"+colorB+";";
                            else if (sColonna=="SFONDO")
                                lstElencoOggetti[index].COLOR_SFONDO=
                                    colorA+";"+colorR+";"+colorG+";"+colorB+";";
                        }
                        else
                        {
                            if (sColonna=="TEXT")
                                lstElencoOggetti[index].COLOR_TESTO=
                                    colorA+";"+colorR+";"+colorG+";"+colorB+";";
                            else if (sColonna=="BACKGROUND")
                                lstElencoOggetti[index].COLOR_SFONDO=
                                    colorA+";"+colorR+";"+colorG+";"+colorB+";";
                        }
                    }
                }
                // Repaints every row, because the items raise no change notifications and the new
                // colour lives only in the string.
                ColoraCelle(dbGridElenco);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: "O'Brien"
        /// becomes "O''Brien"; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string valore)
            => valore==null ? "" : valore.Replace("'", "''");

        // ── SalvaDati() ───────────────────────────────────────────────────────
        private void SalvaDati()
        {
            string executeQuery="";
            // Only a checked NO button gives "NO"; a checked YES, or neither button checked, gives
            // "SI".
            string sDetSquadre = rbDetSquadreNO.IsChecked==true ? "NO" : "SI";
            string sVis8Serie = rbZ8SerieNO.IsChecked==true    ? "NO" : "SI";
            string sFontAutomatico = rbGrandezzaFontNO.IsChecked==true ? "NO" : "SI";
            string sVisPettorale = rbVisPettoraleNO.IsChecked==true  ? "NO" : "SI";
            try
            {
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                // One UPDATE for the selected configuration. List positions 0 to 10 map to the
                // column pairs in load order. Empty boxes default to FREQUENZA 20, RITARDO_SCO 0,
                // N_PRIMI 0 and MOLTIPLICATORE_VELOCITA 1.
                executeQuery=
                    "update visgare.SETUP_CLASSIFICA set " +
                    " COLORE_TITOLO_T='"+lstElencoOggetti[0].COLOR_TESTO +"', COLORE_TITOLO_S='"+lstElencoOggetti[0].COLOR_SFONDO +"', " +
                    " COLORE_TESTATA_T='"+lstElencoOggetti[1].COLOR_TESTO+"', COLORE_TESTATA_S='"+lstElencoOggetti[1].COLOR_SFONDO +"', " +
                    " COLORE_TESTATA_CLASS_T='"+lstElencoOggetti[2].COLOR_TESTO+"', COLORE_TESTATA_CLASS_S='"+lstElencoOggetti[2].COLOR_SFONDO +"', " +
                    " COLORE_SPECIALITA_T='"+lstElencoOggetti[3].COLOR_TESTO+"', COLORE_SPECIALITA_S='"+lstElencoOggetti[3].COLOR_SFONDO +"', " +
                    " COLORE_POSIZIONE_T='"+lstElencoOggetti[4].COLOR_TESTO+"', COLORE_POSIZIONE_S='"+lstElencoOggetti[4].COLOR_SFONDO +"', " +
                    " COLORE_PETTORALE_T='"+lstElencoOggetti[5].COLOR_TESTO+"', COLORE_PETTORALE_S='"+lstElencoOggetti[5].COLOR_SFONDO +"', " +
                    " COLORE_NOMINATIVO_T='"+lstElencoOggetti[6].COLOR_TESTO+"', COLORE_NOMINATIVO_S='"+lstElencoOggetti[6].COLOR_SFONDO +"', " +
                    " COLORE_CATEGORIA_T='"+lstElencoOggetti[7].COLOR_TESTO+"', COLORE_CATEGORIA_S='"+lstElencoOggetti[7].COLOR_SFONDO +"', " +
                    " COLORE_TOTALI_T='"+lstElencoOggetti[8].COLOR_TESTO+"', COLORE_TOTALI_S='"+lstElencoOggetti[8].COLOR_SFONDO +"', " +
                    " COLORE_SERIE_T='"+lstElencoOggetti[9].COLOR_TESTO+"', COLORE_SERIE_S='"+lstElencoOggetti[9].COLOR_SFONDO +"', " +
                    " COLORE_PETTORALE_PREMIO_T='"+lstElencoOggetti[10].COLOR_TESTO+"', COLORE_PETTORALE_PREMIO_S='"+lstElencoOggetti[10].COLOR_SFONDO +"', " +
                    " FREQUENZA='"+(string.IsNullOrEmpty(txtFrequenza.Text)     ? "20" : EscapeSql(txtFrequenza.Text))    +"', " +
                    " RITARDO_SCO='"+(string.IsNullOrEmpty(txtRitardoSco.Text)  ? "0"  : EscapeSql(txtRitardoSco.Text))   +"', " +
                    " DET_SQUADRE='"+sDetSquadre+"', VIS_8SERIE='"+sVis8Serie+"', " +
                    " N_PRIMI='"+(string.IsNullOrEmpty(txtZPrimi.Text)          ? "0"  : EscapeSql(txtZPrimi.Text))       +"', " +
                    " CARATTERE_FONT='"+EscapeSql(FontDefault.Name)+"', " +
                    string.Format(" CARATTERE_DIMENSIONE='{0}', ",
                        FontDefault.Size<10 ? 10 : FontDefault.Size>50 ? 50 : FontDefault.Size) +
                    string.Format(" CARATTERE_GRASSETTO='{0}', CARATTERE_CORSIVO='{1}', ",
                        FontDefault.Bold, FontDefault.Italic) +
                    " FONT_AUTOMATICO='"+sFontAutomatico+"', VISUALIZZA_PETTORALE='"+sVisPettorale+"', " +
                    " MOLTIPLICATORE_VELOCITA='"+(string.IsNullOrEmpty(txtMoltiplicatoreVelocita.Text) ? "1" : EscapeSql(txtMoltiplicatoreVelocita.Text))+"' " +
                    string.Format(" where ID_TAB_CONFIGURAZIONE_CLASSIFICA='{0}';",
                        cmbTabSupport.SelectedValue);
                // The result flag decides success; a false result becomes an exception so the same
                // catch reports it.
                bool esito = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(executeQuery);
                // This is set only when the update call returns true. A false esito is reported
                // by the catch below.
                if (!esito)
                    throw new Exception(App.iLingua==4 ? "Salvataggio non riuscito" : "Saving failed");
                inModifica=true;
            }
            catch (Exception ex)
            {
                // On failure the method returns before the success message and the reload, so
                // unsaved edits stay in the grid.
                MessageBox.Show(ex.Message.ToString(), "Save SETUP_CLASSIFICA",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.OK);
                return;
            }
            finally { }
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
            // After success, focus moves to the close button and the row is read back, so the grid
            // and controls show what the database now holds.
            btnChiudi.Focus();
            LoadSetup_Classifica();
        }

        private void cmbTabSupport_LostFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => cmbTabSupport.Background=System.Windows.Media.Brushes.White;

        private void cmbTabSupport_GotFocus(object sender,
            System.Windows.RoutedEventArgs e)
            => cmbTabSupport.Background=System.Windows.Media.Brushes.Yellow;

        /// <summary>
        /// Every navigation key listed, forward or back, moves focus to btnOK.
        /// </summary>
        private void cmbTabSupport_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString()=="Next" || e.Key.ToString()=="Return" ||
                e.Key.ToString()=="Tab")
                btnOK.Focus();
            else if (e.Key.ToString()=="PageUp" || e.Key.ToString()=="Prior")
                btnOK.Focus();
        }

        /// <summary>
        /// Reloads the grid and controls for the newly chosen configuration, but only once the
        /// window has finished its own loading; unsaved colour edits for the previous choice are
        /// dropped.
        /// </summary>
        private void cmbTabSupport_SelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (inCarica) return;
            LoadSetup_Classifica();
        }

        /// <summary>
        /// Opens the Supporto editor on TAB_CONFIGURAZIONE_CLASSIFICA; the label is Italian unless
        /// App.iLingua is 3.
        /// </summary>
        private void btnTipologia_Click(object sender,
            System.Windows.RoutedEventArgs e)
        {
            string sLabelIntestazione = "Tipologia Setup Classifica";
            if (App.iLingua==3) sLabelIntestazione="Classification Setup Type";
            bool? nullable =
                new Supporto("TAB_CONFIGURAZIONE_CLASSIFICA",
                    sLabelIntestazione).ShowDialog();
            bool? flag=nullable;
            // Refreshes on a true or null dialog result; only an explicit false skips it.
            if (flag.GetValueOrDefault() || !flag.HasValue)
            {
                // inCarica is raised so the selection reset while the combo is rebuilt does not
                // trigger a load of its own; the explicit load follows. The combo goes back to ID
                // 1, not to the previous choice.
                inCarica=true;
                cmbTabSupport_Loaded();
                LoadSetup_Classifica();
                inCarica=false;
            }
        }

        // ── ElencoOggetti ─────────────────────────────────────────────────────
        public class ElencoOggetti
        {
            /// <summary>
            /// Fixed 1 to 11 per display element, assigned in LoadSetup_Classifica and used by the
            /// double-click handler to find the row.
            /// </summary>
            public int    ID             { get; set; }
            public int    ID_CONFIGURAZIONE { get; set; }
            public string OGGETTO        { get; set; }
            public string TESTO          { get; set; }
            /// <summary>
            /// Colour as "A;R;G;B;" after an edit, or as stored in the database after a load;
            /// ColoraCelle falls back to white with alpha 200 when it has no ';'.
            /// </summary>
            public string COLOR_TESTO    { get; set; }
            public string SFONDO         { get; set; }
            public string COLOR_SFONDO   { get; set; }
        }
    }
}
