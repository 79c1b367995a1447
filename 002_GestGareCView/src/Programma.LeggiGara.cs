/*
 * Loads one competition ("gara") and fills the Programma page from it. The controller's LeggiGara
 * call supplies the header, series, categories, qualifications and bands tables. The method then
 * sets text boxes, check boxes and combo selections, and rebuilds several grid tables: days,
 * series, field rotation and field groups. Further queries through EseguiQuery load entry amounts,
 * team criteria, online-registration settings and field-priority groups. The method writes into
 * page fields such as dtgruppi, dtCampi, dtRotazione, dtGruppiCampi, dtgruppicriteri and
 * ElementiSequenza, and reads flags from MainWindow.glo. Any exception is logged and turns the
 * result into false.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GestGareC_Controller;
using Microsoft.Win32;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Data.OleDb;
using System.Windows.Media.Effects;
using GestGareC_View.Classi;
using System.Windows.Forms;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>

    public partial class Programma : Page, Interface1
    {
        /// <summary>
        /// Returns false when the gara is missing or when any step throws. Otherwise it returns
        /// whatever xBool last held, since the flag is reused later for the parse checks and for
        /// the field-detail read. Controls filled before an exception keep the values already set.
        /// </summary>
        private bool _01_LeggiGara(string Anno, string Gara)
        {
            // Starts false, so the "not found" branch returns false without any further
            // assignment.
            bool xBool = false;
            try
            {

                // These empty tables are passed by ref and filled by the controller. dtgruppi is a
                // page field filled by the same call.
                System.Data.DataTable dtGara = new System.Data.DataTable();
                System.Data.DataTable dtSerie = new System.Data.DataTable();
                System.Data.DataTable dtClassifiche = new System.Data.DataTable();
                System.Data.DataTable dtQualifiche = new System.Data.DataTable();
                System.Data.DataTable dtFasce = new System.Data.DataTable();

                // The lookup key comes from MainWindow.glo.anno and MainWindow.glo.gara. The Gara
                // parameter appears only in the message below, and Anno/Gara are used again for
                // LeggiGaraDettagli.
                xBool = MainWindow._controller.LeggiGara (MainWindow.glo.anno, MainWindow.glo.gara, ref dtGara, ref dtSerie, ref dtClassifiche, ref dtQualifiche, ref dtFasce, ref dtgruppi);
                if (!xBool)
                    System.Windows.MessageBox.Show("La gara " + Gara + " non esiste in archivio");
                else
                {


                    // These run before the band loop, which reads Elementi.
                    percategoriaqualifica();
                    leggigiorni();
                    // For each band row, finds the first Elementi entry whose name prefix before
                    // '-' equals the band code in column 1. It marks that entry selected and adds
                    // "code - description" to the special-prizes combo. For example, code "A" with
                    // an element named "A - Fascia A" adds "A - Fascia A". A band with no matching
                    // element adds nothing.
                    for (int x = 0; x < dtFasce.Rows.Count; x++)
                    {
                        for (int y = 0; y < Elementi.Count; y++)
                        {
                            if (Elementi[y].Nome.Split('-')[0].Trim() == dtFasce.Rows[x][1].ToString().Trim())
                            {
                                Elementi[y].Selezionato = true;
                                cbClaSpePremi.Items.Add(dtFasce.Rows[x][1].ToString().Trim() + " - " + Elementi[y].Nome.Split('-')[1].Trim());
                                break;
                            }
                        }


                    }
                    // Keying dtgruppi on "Codice Gruppo" lets rows be found by code. Duplicate
                    // codes in the loaded data make this assignment throw, and the outer catch
                    // handles it.
                    dtgruppi.PrimaryKey = new System.Data.DataColumn[] { dtgruppi.Columns["Codice Gruppo"] };
                    chPubblicaOnLine.IsChecked = true;

                    // Builds a one-row table with one column per calendar day of the event.
                    // dgSerie is bound to it here and rebound to dtestiSerie further down.
                    System.Data.DataTable dipSerie = new System.Data.DataTable();
                    // Only the date part before the first space is kept from the stored date-time
                    // text, which is expected as day/month/year.
                    string DataIni = dtGara.Rows[0]["Data_Inizio"].ToString().Split(' ')[0];
                    string DataFin = dtGara.Rows[0]["Data_Fine"].ToString().Split(' ')[0];
                    // Reiscrizione is checked only for the exact value "S".
                    chReiscrizione.IsChecked = dtGara.Rows[0]["Reiscrizione"].ToString() == "S" ? true : false;
                    // Reorders day/month/year into yyyy-MM-dd for ParseExact. Day and month must
                    // therefore be two digits, and a single-digit part such as "7" throws
                    // FormatException, which the outer catch handles.
                    DateTime dataini = DateTime.ParseExact(DataIni.Split('/')[2] + "-" + DataIni.ToString().Split('/')[1] + "-" + DataIni.Split('/')[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    DateTime datafine = DateTime.ParseExact(DataFin.Split('/')[2] + "-" + DataFin.ToString().Split('/')[1] + "-" + DataFin.Split('/')[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // Both bounds are inclusive. An event running three days creates columns
                    // "Giorno 1" to "Giorno 3", and an end date before the start creates no
                    // columns.
                    int X1 = 0;
                    for (DateTime d = dataini; d <= datafine; d = d.AddDays(1))
                    {
                        X1 = X1 + 1;
                        dipSerie.Columns.Add("Giorno " + X1.ToString());
                    }
                    // The second pass over the same days fills the single row with zero-based
                    // indexes: "0", "1", "2" for three days.
                    X1 = 0;
                    System.Data.DataRow row2 = dipSerie.NewRow();
                    // "T - Tutti i giorni" is always item 0, and index 0 is selected below.
                    cbGiornoPremio.Items.Add("T - Tutti i giorni");
                    for (DateTime d = dataini; d <= datafine; d = d.AddDays(1))
                    {
                        row2[X1] = X1.ToString();
                        X1++;
                        // One entry per day is added only when Sorteggio is "S". Otherwise the
                        // combo holds just the all-days item.
                        if (dtGara.Rows[0]["Sorteggio"].ToString().Trim() == "S")
                            cbGiornoPremio.Items.Add(X1.ToString() + " - Elabora il premio per le serie consuntivate il giorno " + X1.ToString());
                    }
                    cbGiornoPremio.SelectedIndex = 0;
                    dipSerie.Rows.Add(row2);
                    // dgSerie is bound to dipSerie here, but the series section rebinds it to
                    // dtestiSerie later in the same method.
                    dgSerie.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dipSerie });
                    // The criteria tables are bound before they are refilled by the team-criteria
                    // section, so the grids show rows added later.
                    dtCriteriDettaglio.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtgruppicriteri });
                    dtCriteriDettaglioPrefissate.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtgruppicriteriprefissate });


                    // Selects the specialty whose item text starts with the stored code before
                    // '-'. With no match the selection stays as it was.
                    for (int x = 0; x < cSpecialita.Items.Count; x++)
                    {
                        if (cSpecialita.Items[x].ToString().Trim().Split('-')[0].Trim() == dtGara.Rows[0]["Specialita"].ToString())
                        {
                            cSpecialita.SelectedIndex = x;
                            break;
                        }
                    }

                    // OrariOnLine is checked only for "1".
                    chOrarionline.IsChecked = dtGara.Rows[0]["OrariOnLine"].ToString().Trim() == "1" ? true : false;
                    tDurataSerie.Text = dtGara.Rows[0]["Durata_Serie"].ToString().Trim();
                    tDenominazione1.Text = dtGara.Rows[0]["Denominazione1"].ToString();
                    tDenominazione2.Text = dtGara.Rows[0]["Denominazione2"].ToString();
                    tCodice_Societa.Text = dtGara.Rows[0]["Codice_Societa"].ToString();
                    tNome_Societa.Text = dtGara.Rows[0]["Nome_Societa"].ToString();
                    tCAP.Text = dtGara.Rows[0]["CAP"].ToString();
                    tLocalita.Text = dtGara.Rows[0]["Localita"].ToString();
                    tProvincia.Text = dtGara.Rows[0]["Provincia"].ToString();
                    tCodiceFiscale.Text = dtGara.Rows[0]["CodiceFiscale"].ToString();
                    tLogo.Text = dtGara.Rows[0]["Logo"].ToString();
                    tCodiceEvento.Text = dtGara.Rows[0]["CodiceEvento"].ToString();
                    tData_Inizio.Text = dtGara.Rows[0]["Data_Inizio"].ToString();
                    tData_Fine.Text = dtGara.Rows[0]["Data_Fine"].ToString();
                    // Convert.ToString turns a DBNull value into an empty string, leaving the box
                    // blank.
                    tPiattelli_Ind.Text = Convert.ToString(dtGara.Rows[0]["Piattelli_Ind"]);
                    tPiattelli_Squ.Text = Convert.ToString(dtGara.Rows[0]["Piattelli_Squ"]);
                    tPiattelliSerie.Text = Convert.ToString(dtGara.Rows[0]["PiattelliSerie"]);
                    tNumero_Zeri.Text = Convert.ToString(dtGara.Rows[0]["Numero_Zeri"]);
                    tNGruppoSorteggio.Text = Convert.ToString(dtGara.Rows[0]["NGruppoSorteggio"]);
                    // FitascPosiz is shown trimmed in tNpos.
                    tNpos.Text = dtGara.Rows[0]["FitascPosiz"].ToString().Trim();

                    // An empty or non-numeric GaraSG throws inside this try, and the check box is
                    // then left unchanged.
                    try
                    {
                        if (Convert.ToInt32(dtGara.Rows[0]["GaraSG"].ToString()) == 0)
                            chGaraSG.IsChecked = false;
                        else
                            chGaraSG.IsChecked = true;
                    }
                    catch
                    { }
                    
                    // The global bibNumber flag is reset first and set only when BibNumber is
                    // exactly "1". Code reading MainWindow.glo sees the value of the loaded gara.
                    MainWindow.glo.bibNumber = false;
                    if (dtGara.Rows[0]["BibNumber"].ToString() == "1")
                        MainWindow.glo.bibNumber = true;

                   
                    if (MainWindow.glo.bibNumber)
                        chBibNumber.IsChecked = true;
                    else
                        chBibNumber.IsChecked = false;


                    tMassimo_Class_Speciali.Text = Convert.ToString(dtGara.Rows[0]["Massimo_Class_Speciali"]);

                    // These options are set from MainWindow.glo flags, not from dtGara, so the
                    // flags must already be loaded before this method runs. Each item is matched
                    // by name against arrayOpzioni positions 0 to 7. Items matching none keep
                    // their current state.
                    for (int x = 0; x < cOpzioni.Items.Count; x++)
                    {
                        MyItem a = (MyItem)cOpzioni.Items[x];
                        if (a.Nome == arrayOpzioni[0])
                            a.IsSelected = MainWindow.glo.Isc_2Giorno;
                        if (a.Nome == arrayOpzioni[1])
                            a.IsSelected = MainWindow.glo.PartGio;
                        if (a.Nome == arrayOpzioni[2])
                            a.IsSelected = MainWindow.glo.Reintegro;
                        if (a.Nome == arrayOpzioni[3])
                            a.IsSelected = MainWindow.glo.Premi_Netti;
                        if (a.Nome == arrayOpzioni[4])
                            a.IsSelected = MainWindow.glo.FlagReiClass;
                        if (a.Nome == arrayOpzioni[5])
                            a.IsSelected = MainWindow.glo.MatPom;
                        if (a.Nome == arrayOpzioni[6])
                            a.IsSelected = MainWindow.glo.ShootingData;
                        if (a.Nome == arrayOpzioni[7])
                            a.IsSelected = MainWindow.glo.MakeaBreak;
                    }
                    // Same matching for the FITASC list, using arrayFitasc positions 0 to 4 and
                    // the corresponding global flags.
                    for (int x = 0; x < cFitasc.Items.Count; x++)
                    {
                        MyItem a = (MyItem)cFitasc.Items[x];
                        if (a.Nome == arrayFitasc[0])
                            a.IsSelected = MainWindow.glo.Fitasc;
                        if (a.Nome == arrayFitasc[1])
                            a.IsSelected = MainWindow.glo.StatinoFitasc;
                        if (a.Nome == arrayFitasc[2])
                            a.IsSelected = MainWindow.glo.NomiBattPC;
                        if (a.Nome == arrayFitasc[3])
                            a.IsSelected = MainWindow.glo.TriplettoPC;
                        if (a.Nome == arrayFitasc[4])
                            a.IsSelected = MainWindow.glo.DoppiettoPC;
                    }
    
                    // The number of series is derived from the parsed text of the two boxes, not
                    // from the raw data row.
                    decimal xDecimal;
                    xBool = decimal.TryParse(tPiattelli_Ind.Text, out xDecimal);
                    if (xBool)
                    {
                        decimal xDecimal2;
                        xBool = decimal.TryParse(tPiattelliSerie.Text, out xDecimal2);
                        if (xBool)
                        {
                            // Piattelli_Ind divided by PiattelliSerie. For example, 100 / 25 gives
                            // 4 series. A zero PiattelliSerie throws DivideByZeroException, which
                            // the outer catch turns into a false result.
                            decimal xTotale = xDecimal / xDecimal2;
                            // Convert.ToInt32 rounds, so a fractional quotient fails this
                            // comparison. For example, 110 / 25 = 4.4 rounds to 4, and the message
                            // is shown with tPiattelli_Ind cleared.
                            if (Convert.ToInt32(xTotale) != xTotale)
                            {
                                System.Windows.MessageBox.Show("Totale Piattelli errato");
                                tPiattelli_Ind.Text = "";
                            }
                            // The quotient is still written and used after the warning. With 4.4
                            // the loop adds items 1 to 4, because x <= 4.4 stops at 4.
                            tTotale_Serie.Text = xTotale.ToString().Trim();
                            // Appends one unselected item per series to itemsSerie, which then
                            // becomes the source of the series-prize list.
                            for (int x = 1; x <= xTotale; x++)
                            {
                                itemsSerie.Add(new MyItem { Nome = x.ToString(), IsSelected = false });
                            }
                            cSeriePremi.ItemsSource = itemsSerie;
                        }
                        else
                        {
                            // This branch runs when Piattelli_Ind parsed but PiattelliSerie did
                            // not. In that case no series items are added.
                            System.Windows.MessageBox.Show("Indicare la specialità!");
                        }



                    }
                    // Totale_Giorni is displayed as stored. The day columns above come from the
                    // start and end dates instead.
                    tTotale_Giorni.Text = Convert.ToString(dtGara.Rows[0]["Totale_Giorni"]);

                    //SERIE
                    System.Data.DataTable dtestiSerie = new System.Data.DataTable();
                    // One column per series row, named "Giorno " plus column 1. Two rows with the
                    // same value would give a duplicate column name, and Columns.Add would throw.
                    for (int x = 0; x < dtSerie.Rows.Count; x++)
                    {
                        dtestiSerie.Columns.Add("Giorno " + dtSerie.Rows[x][1].ToString().Trim());
                    }
                    // The single row holds column 2 of each series row, in the same order as the
                    // columns.
                    System.Data.DataRow rowt = dtestiSerie.NewRow();
                    for (int x = 0; x < dtSerie.Rows.Count; x++)
                    {
                        rowt[x] = dtSerie.Rows[x][2].ToString().Trim();
                    }
                    dtestiSerie.Rows.Add(rowt);

                    // Replaces the dipSerie binding set earlier, so the grid ends up showing the
                    // series text per day.
                    dgSerie.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtestiSerie });


                    //QUALIFICHE
                    dgCatQuaCriteri.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtgruppicriteri });

                    //MODALITA' DI GARA + SORTEGGIO
                   
                    if (dtGara.Rows[0]["Individuale"].ToString().Trim() == "S")
                        cModogara.SelectedIndex = 0;
                    // These checks run in order and later matches override earlier ones. The final
                    // index goes Individuale → 0, Squadre_Prefissate → 2, Squadre_Non_Prefissate →
                    // 1, MixedTeam "1" → 3. The team-criteria sections below read cModogara.Text,
                    // so they follow the index chosen here.
                    if (dtGara.Rows[0]["Squadre_Prefissate"].ToString().Trim() == "S")
                        cModogara.SelectedIndex = 2;
                    if (dtGara.Rows[0]["Squadre_Non_Prefissate"].ToString().Trim() == "S")
                        cModogara.SelectedIndex = 1;
                    if(dtGara.Rows[0]["MixedTeam"].ToString().Trim() == "1")
                        cModogara.SelectedIndex = 3;

                    // Only the exact text "Sorteggio" selects index 1. Any other value selects 0.
                    cModalita.SelectedIndex = dtGara.Rows[0]["Modalita"].ToString() == "Sorteggio" ? 1 : 0;

                    // Item text is expected as "label: CODE - description". The code is the part
                    // after ':' and before '-'. An item with no ':' makes Split(':')[1] throw, and
                    // the outer catch handles it.
                    for (int x = 0; x < cTipogara.Items.Count; x++)
                    {
                        if (cTipogara.Items[x].ToString().Trim().Split(':')[1].Split('-')[0].ToString().Trim() == dtGara.Rows[0]["Tipo_Competizione"].ToString())
                        {
                            cTipogara.SelectedIndex = x;
                            break;
                        }
                    }

                    // Matches the classification code before '-' against the stored
                    // Classificazione. With no match the selection stays as it was.
                    for (int x = 0; x < cClassificazionegara.Items.Count; x++)
                    {
                        if (cClassificazionegara.Items[x].ToString().Trim().Split('-')[0].ToString().Trim() == dtGara.Rows[0]["Classificazione"].ToString())
                        {
                            cClassificazionegara.SelectedIndex = x;
                            break;
                        }
                    }

                    // Each amount passes through the controller's formattaNumero before display.
                    tImportoIscrizioni.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Importo_Iscrizione"].ToString().Trim());
                    tImportoAbbonamento.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Importo_Abbonamento"].ToString().Trim()  );
                    tImportoCauzione.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Importo_Cauzione"].ToString().Trim()  );
                    tImportoRifReintegro.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Importo_Rif_Reintegro"].ToString().Trim());
                    tImportoReiscrizione.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Importo_Reiscrizione"].ToString().Trim());
                    tServizioCampo.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Importo_Servizio_Campo"].ToString().Trim());
                    tQuotaPremio.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["QuotaPremio"].ToString().Trim());
                    tScontoSoci.Text = MainWindow._controller.formattaNumero(dtGara.Rows[0]["Sconto_Soci"].ToString().Trim()  );
                        

                    // "T" is always the first reserved-prize category. Categories follow in the
                    // order of dtClassifiche rows.
                    cbCategoriaPremiRiservati.Items.Add("T");
                    for (int x = 0; x < dtClassifiche.Rows.Count; x++)
                    {
                        foreach (var item in dgCat.Items)
                        {
                            Item categoria = item as Item;
                            if (categoria.Description.Split('-')[0].ToString().Trim() == dtClassifiche.Rows[x][1].ToString().Trim())
                            {
                                categoria.IsSelected = true;
                                cbCategoriaPremiRiservati.Items.Add(categoria.Description );
                            }
                        }

                    }
                    // Every stored category becomes an unselected filter entry, whether or not it
                    // matched a dgCat item above.
                    foreach (DataRow le in dtClassifiche.Rows)
                    {
                        Categorie.Add(new FiltroItem { Nome = le[1].ToString(), IsSelected = false });
                    }

                    // An empty entry heads the reserved-prize qualification combo, mirroring the
                    // "T" entry for categories.
                    cbQualifichePremiRiservati.Items.Add("");
                    for (int x = 0; x < dtQualifiche.Rows.Count; x++)
                    {


                        foreach (var item in dgQual.Items)
                        {
                            Item categoria = item as Item;
                            if (categoria.Description.Split('-')[0].ToString().Trim() == dtQualifiche.Rows[x][1].ToString().Trim())
                            {
                                categoria.IsSelected = true;
                                cbQualifichePremiRiservati.Items.Add(categoria.Description );
                            }
                        }
                    }

                    // "Tiratori senza Qualifica" is always the first qualification filter, ahead
                    // of the stored ones.
                    Qualifiche.Add(new FiltroItem { Nome = "Tiratori senza Qualifica", IsSelected = false });
                    foreach (DataRow le in dtQualifiche.Rows)
                    {
                        Qualifiche.Add(new FiltroItem { Nome = le[1].ToString(), IsSelected = false });
                    }
                    // The grid binds to the DefaultView of the keyed table filled by LeggiGara.
                    dgGruppi.ItemsSource = dtgruppi.DefaultView;


                    /////////CAMPI DI TIRO

                    System.Data.DataTable dtCampiDett = new System.Data.DataTable();
                    System.Data.DataTable dtCampiGruppi = new System.Data.DataTable();
                    // Fills the field details, the page-level dtCampi and the field groups. The
                    // returned flag becomes the method's final result unless a later step throws.
                    xBool = MainWindow._controller.LeggiGaraDettagli(Anno, Gara, ref dtCampiDett, ref dtCampi, ref dtCampiGruppi);
                    dgCampi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtCampi });

                 
                    // dtRotazione is a page field, so its rows and columns are cleared before
                    // rebuilding. Otherwise re-adding the same column names would throw.
                    dtRotazione.Rows.Clear();
                    dtRotazione.Columns.Clear();
                    dtRotazione.Columns.Add("Serie");
                    // Without field groups, each field in dtCampi gets a column. With groups,
                    // columns come from each group's Prog list split on '|'. For example, groups
                    // "1|2" and "3" give Campo 1, Campo 2, Campo 3.
                    if (dtCampiGruppi.Rows.Count == 0)
                    {
                        for (int x = 0; x < dtCampi.Rows.Count; x++)
                        {
                            dtRotazione.Columns.Add("Campo " + dtCampi.Rows[x][1].ToString().Trim());
                        }
                    }
                    else
                    {
                        for (int x = 0; x < dtCampiGruppi.Rows.Count; x++)
                        {

                            string[] telbuno = dtCampiGruppi.Rows[x]["Prog"].ToString().Trim().Split('|');
                            for (int x1 = 0; x1 < telbuno.Length; x1++)
                            {
                                dtRotazione.Columns.Add("Campo " + telbuno[x1]);
                            }

                        }

                    }
                        

                    // Each detail row becomes "Serie n" followed by its '|'-separated column 3
                    // values in order. For example, "2|1|3" fills the three field columns with 2,
                    // 1 and 3. More values than field columns makes the row assignment throw.
                    for (int x = 0; x < dtCampiDett.Rows.Count; x++)
                    {
                        string[] riga = dtCampiDett.Rows[x][3].ToString().Trim().Split('|');
                        System.Data.DataRow row = dtRotazione.NewRow();
                        row[0] = "Serie " + dtCampiDett.Rows[x][0].ToString().Trim();

                       
                        for (int n = 0; n < riga.Length; n++)
                        {
                            row[n + 1] = riga[n];
                        }
                        dtRotazione.Rows.Add(row);
                    }

                    dgRotazione.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtRotazione });

                    // Both counts go to text boxes, and the group count decides whether the group
                    // table is built below.
                    tNumeroGruppiCampi.Text = dtCampiGruppi.Rows.Count.ToString().Trim();
                    tNumeroCampi.Text = dtCampi.Rows.Count.ToString().Trim();
                    // CampoSelezionato takes the field count as text.
                    CampoSelezionato = tNumeroCampi.Text;

                    // The group table is built only when at least one field group exists.
                    if (tNumeroGruppiCampi.Text != "0")
                    {
                        // Columns are "Gruppo" plus one "Sequenza" column per field in dtCampi.
                        dtGruppiCampi.Columns.Add("Gruppo");
                        for (int x = 0; x < dtCampi.Rows.Count; x++)
                        {
                            dtGruppiCampi.Columns.Add("Sequenza " + dtCampi.Rows[x][1].ToString().Trim());
                        }


                        // Each group row is labelled from column 5 and filled from the
                        // '|'-separated sequence in column 8.
                        for (int x = 0; x < dtCampiGruppi.Rows.Count; x++)
                        {
                            string[] riga = dtCampiGruppi.Rows[x][8].ToString().Trim().Split('|');
                            System.Data.DataRow row = dtGruppiCampi.NewRow();
                            row[0] = "Gruppo " + dtCampiGruppi.Rows[x][5].ToString().Trim();
                            for (int n = 0; n < riga.Length; n++)
                            {
                                row[n + 1] = riga[n];
                            }
                            dtGruppiCampi.Rows.Add(row);
                        } 
                        dgGruppiCampi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtGruppiCampi });

                        // Cleared first so the list holds only this gara's groups, one entry per
                        // group row.
                        ElementiSequenza.Clear();

                        for (int x = 0; x < dtCampiGruppi.Rows.Count; x++)
                        {
                            // Joins the same sequence with " - " between values and no trailing
                            // separator. For example, "1|3|2" becomes "1 - 3 - 2". Inizio and Fine
                            // start empty.
                            string[] rigaE = dtCampiGruppi.Rows[x][8].ToString().Trim().Split('|');

                            string elementi = "";
                            for (int n = 0; n < rigaE.Length; n++)
                            {
                                elementi = elementi + rigaE[n] + (n != rigaE.Length - 1 ? " - " : "");


                            }
                            ElementiSequenza.Add(new ElementoIOL() { Nome = elementi, Inizio = "", Fine = "" });
                        }


                    }
                    // Called after the fields, rotation and groups are loaded.
                    generatabellone();


                    //categorie
                    string qAnno = long.Parse(tAnno.Text.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    // Both values are parsed as long and formatted back, so only numeric text
                    // reaches the SQL below. Non-numeric text throws FormatException, and the
                    // outer catch returns false.
                    string qGara = long.Parse(tGara.Text.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    // Each query runs once to test for rows and again to get the table. When no
                    // rows exist, dtCategorie and its grid binding are left as they were.
                    if(MainWindow._controller.EseguiQuery("Select Categoria, Importo_Iscrizione 'Importo', Reintegro from importiiscrizioni where Anno = " + qAnno + " and Gara = " + qGara + " and Categoria <> '' and Categoria is not null").Rows.Count>0)
                    {
                        dtCategorie = MainWindow._controller.EseguiQuery("Select Categoria, Importo_Iscrizione 'Importo', Reintegro from importiiscrizioni where Anno = " + qAnno + " and Gara = " + qGara + " and Categoria <> '' and Categoria is not null");
                        dgCategorie.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtCategorie });
                    }
                    if(MainWindow._controller.EseguiQuery("Select Qualifica, Importo_Iscrizione 'Importo', Reintegro from importiiscrizioni where Anno = " + qAnno + " and Gara = " + qGara + " and Qualifica <> '' and Qualifica is not null").Rows.Count>0)
                    {
                        // "this." is needed because the local dtQualifiche from LeggiGara hides
                        // the page field of the same name. Here the field is replaced and bound.
                        this.dtQualifiche = MainWindow._controller.EseguiQuery("Select Qualifica, Importo_Iscrizione 'Importo', Reintegro from importiiscrizioni where Anno = " + qAnno + " and Gara = " + qGara + " and Qualifica <> '' and Qualifica is not null");
                        dgQualifiche.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = this.dtQualifiche });
                    }

                    // Runs after the amounts and categories above are loaded.
                    _01_ElencoPremi();

                    // CRITERI SQUADRE
                    if (cModogara.Text.Split('-')[0].Trim() == "S")
                    {

                        // This branch runs when the selected mode text starts with "S". It reads
                        // only the first criterion by Id. These queries concatenate tAnno and
                        // tGara text directly.
                        string query = "select * from gestgaredb.criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + " order by Id limit 0,1";
                        DataTable xdtp = MainWindow._controller.EseguiQuery(query);
                        if (xdtp.Rows.Count > 0)
                        {
                            tIdCriterio.Text = xdtp.Rows[0][0].ToString().Trim();
                            tNumeroComponenti.Text = xdtp.Rows[0]["N_Componenti"].ToString().Trim();
                            tDescrizioneGruppoCriterio.Text = xdtp.Rows[0]["Descrizione"].ToString().Trim();
                            // Convert.ToBoolean on a string accepts only "True" or "False",
                            // ignoring case. Any other value throws, and the outer catch handles
                            // it.
                            cbAccettaCategorieInferiori.IsChecked = Convert.ToBoolean(xdtp.Rows[0]["Flag_Inferiore"].ToString().Trim());
                            cbConsideraQualifica.SelectedIndex = 0;
                            bool esitop;
                            bool singolaqualifica;

                            // SoloQualifiche uses TryParse instead, so an unreadable value just
                            // leaves the box unchecked.
                            esitop = bool.TryParse(xdtp.Rows[0]["SoloQualifiche"].ToString().Trim(), out singolaqualifica);
                            cbAccettaQualificheInferiori.IsChecked = false;
                            if (esitop)
                            {
                                cbAccettaQualificheInferiori.IsChecked = singolaqualifica;
                            }

                            // SoloCategorie "S" switches the qualification mode to index 1.
                            // Otherwise it stays at 0, set above.
                            if (xdtp.Rows[0]["SoloCategorie"].ToString().Trim() == "S")
                                cbConsideraQualifica.SelectedIndex = 1;
                            // Same string-to-bool rule as Flag_Inferiore.
                            cbAccettaNumeroInferiore.IsChecked = Convert.ToBoolean(xdtp.Rows[0]["AccettaNumeroInferiore"].ToString().Trim());

                            // Takes the first header of this criterion. Its column 1 becomes
                            // tGruppoCriterio, which keys the group query below.
                            query = "select * from gestgaredb.criteri_catqua_testata where IDCriterio = " + tIdCriterio.Text + " order by IdCriterioTestata limit 0,1";
                            DataTable xdti = MainWindow._controller.EseguiQuery(query);

                            if (xdti.Rows.Count > 0)
                            {
                                tDescrizioneCriterioSquadra.Text = xdti.Rows[0][4].ToString().Trim();
                                tGruppoCriterio.Text = xdti.Rows[0][1].ToString().Trim();

                                // Returns one row per group: header id, group id,
                                // "Categoria;Qualifica" pairs joined with '|', minimum and
                                // maximum.
                                query = "select  a.IDCriterioTestata, a.IDGruppo, group_concat(CONCAT(Categoria,';',Qualifica) separator '|') 'Scelte', Minimo, Massimo FROM gestgaredb.criteri_catqua_righe a, gestgaredb.criteri_catqua_gruppi b " +
                                         " where a.IdCriterio = " + tIdCriterio.Text + " and a.IDCriterioTestata = " + tGruppoCriterio.Text + " and a.IdCriterio = b.IdCriterio and a.IdCriterioTestata = b.IdCriterioTestata and a.IDGRUPPO = b.IDGruppo group by a.IdCriterio, a.IDCriterioTestata, a.IDGruppo ";

                                // Cleared before filling so the bound grids show only this gara's
                                // groups.
                                dtgruppicriteri.Rows.Clear();
                                System.Data.DataTable xdt1p = MainWindow._controller.EseguiQuery(query);
                                for (int x1 = 0; x1 < xdt1p.Rows.Count; x1++)
                                {
                                    System.Data.DataRow rowv = dtgruppicriteri.NewRow();

                                    rowv[0] = xdt1p.Rows[x1][1].ToString().Trim();
                                    // A trailing '|' is appended to the joined choices. For
                                    // example, "A;X|B;Y" becomes "A;X|B;Y|".
                                    rowv[1] = xdt1p.Rows[x1][2].ToString().Trim() + "|";
                                    rowv[2] = xdt1p.Rows[x1][3].ToString().Trim();
                                    rowv[3] = xdt1p.Rows[x1][4].ToString().Trim();
                                    dtgruppicriteri.Rows.Add(rowv);

                                }

                            }





                        }

                    }

                    if (cModogara.Text.Split('-')[0].Trim() == "P")
                    {

                        // This branch runs when the mode text starts with "P" and reads the first
                        // pre-set team criterion by Id.
                        string query = "select * from gestgaredb.criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + " order by Id limit 0,1";
                        DataTable xdtp = MainWindow._controller.EseguiQuery(query);

                        if (xdtp.Rows.Count > 0)
                        {
                            // The displayed id is taken from column 3, while the header and group
                            // queries below key on column 0.
                            tIdCriterioPrefissate.Text = xdtp.Rows[0][3].ToString().Trim();
                            tNumeroComponentiPrefissate.Text = xdtp.Rows[0]["N_Componenti"].ToString().Trim();
                            tDescrizioneGruppoCriterioPrefissate.Text = xdtp.Rows[0]["Descrizione"].ToString().Trim();

                            // Reads the first header of the criterion. Its column 1 is the header
                            // id used as IDTestata in the group query.
                            query = "Select * from gestgaredb.criterisquadreprefissate_testata where IDCriterio = " + xdtp.Rows[0][0].ToString().Trim() + "  order by IDTestata limit 0,1";
                            DataTable xdti = MainWindow._controller.EseguiQuery(query);

                            if (xdti.Rows.Count > 0)
                            {
                                tGruppoCriterioPrefissate.Text = xdti.Rows[0][1].ToString().Trim();
                                tDescrizioneCriterioSquadraPrefissate.Text = xdti.Rows[0][2].ToString().Trim();

                                // Same shape as the non-preset query: group id, '|'-joined
                                // "Categoria;Qualifica" pairs, minimum and maximum.
                                query = "select  a.IDTestata, a.IDGruppo, group_concat(CONCAT(Categoria,';',Qualifica) separator '|') 'Scelte', Minimo, Massimo \r\n" +
                                              "FROM gestgaredb.criterisquadreprefissate_catqua a, gestgaredb.criterisquadreprefissate_gruppi b \r\n" +
                                              " where a.IDCriterio = " + xdtp.Rows[0][0].ToString().Trim() + " and a.IDTestata = " + xdti.Rows[0][1].ToString().Trim() + " and \r\n" +
                                              "a.IdCriterio = b.IdCriterio and a.IDTestata = b.IDTestata and a.IDGRUPPO = b.IDGruppo \r\n" +
                                              "group by a.IDCriterio, a.IDTestata, a.IDGruppo ";


                                // Rows are added to dtgruppicriteriprefissate, which was bound to
                                // its grid earlier in the method.
                                DataTable xdt2 = MainWindow._controller.EseguiQuery(query);
                                for (int x2 = 0; x2 < xdt2.Rows.Count; x2++)
                                {
                                    System.Data.DataRow rowt2 = dtgruppicriteriprefissate.NewRow();

                                    rowt2[0] = xdt2.Rows[x2][1].ToString().Trim();
                                    // Choices get the same trailing '|' as in the non-preset
                                    // criteria.
                                    rowt2[1] = xdt2.Rows[x2][2].ToString().Trim() + "|";
                                    rowt2[2] = xdt2.Rows[x2][3].ToString().Trim();
                                    rowt2[3] = xdt2.Rows[x2][4].ToString().Trim();
                                    dtgruppicriteriprefissate.Rows.Add(rowt2);

                                }


                            }
                        }

                    }



                    // ONLINE

                    string query2 = "select * from gestgaredb.programma2 where Anno = " + tAnno.Text + " and Gara = " + tGara.Text;
                    // Online-registration settings come from programma2. Only the first row is
                    // used, and with no row the online controls are left untouched.
                    System.Data.DataTable dtonline = MainWindow._controller.EseguiQuery(query2);


                    // The whole block sits in its own try. A failure at any step leaves the later
                    // online fields unchanged without aborting the rest of the load.
                    if (dtonline.Rows.Count > 0)
                    {

                        try
                        {
                            chIscrizioniOnLine.IsChecked = true;
                            // DateTime.Parse uses the current culture to read the stored start and
                            // end dates. Only the date part is shown.
                            DateTime data = DateTime.Parse(dtonline.Rows[0]["IOLInizio"].ToString().Trim());
                            daInizioIscrizioni.SelectedDate = data.Date;
                            data = DateTime.Parse(dtonline.Rows[0]["IOLFine"].ToString().Trim());
                            daFineIscrizioni.SelectedDate = data.Date;
                            daFineModifica.Text = "";

                            // The modification deadline is optional. Empty text leaves the picker
                            // cleared by the line above.
                            if (dtonline.Rows[0]["IOLCancMod"].ToString().Trim() != "")
                            {
                                data = DateTime.Parse(dtonline.Rows[0]["IOLCancMod"].ToString().Trim());
                                daFineModifica.SelectedDate = data.Date;
                            }


                            tEmailSocietaIOL.Text = dtonline.Rows[0]["IOLEmail"].ToString().Trim();


                            for (int x = 0; x < cbOraInizioIscrizioni.Items.Count; x++)
                            {
                                // Substring(0, 5) keeps "HH:mm" from a time such as "09:30:00" to
                                // match the combo items. Text shorter than five characters throws
                                // here, and the inner catch handles it.
                                if (cbOraInizioIscrizioni.Items[x].ToString().Trim() == dtonline.Rows[0]["OraInizioIscrizioni"].ToString().Trim().Substring(0, 5))
                                {
                                    cbOraInizioIscrizioni.SelectedIndex = x;
                                    break;
                                }
                            }

                            for (int x = 0; x < cbOraFineIscrizioni.Items.Count; x++)
                            {
                                if (cbOraFineIscrizioni.Items[x].ToString().Trim() == dtonline.Rows[0]["OraFineIscrizioni"].ToString().Trim().Substring(0, 5))
                                {
                                    cbOraFineIscrizioni.SelectedIndex = x;
                                    break;
                                }
                            }

                            // Each online flag is reset to unchecked and set only for the value
                            // "1".
                            chIOLPedana.IsChecked = false;
                            if (dtonline.Rows[0]["IOLPedana"].ToString().Trim() == "1")
                            {
                                chIOLPedana.IsChecked = true;
                            }

                            chBloccoIscrizioni.IsChecked = false;
                            if (dtonline.Rows[0]["IOLChiusura"].ToString().Trim() == "1")
                            {
                                chBloccoIscrizioni.IsChecked = true;
                            }
                            tAccontoIOL.Text = dtonline.Rows[0]["Acconto"].ToString().Trim();
                            tMassimoIscrittiGara.Text = dtonline.Rows[0]["Massimo"].ToString().Trim();
                            tMassimoIscrittiGaraGruppo.Text = dtonline.Rows[0]["NumeroMassimoIscrizioni"].ToString().Trim();
                            tMassimoIscrittoSocietaBatteria.Text = dtonline.Rows[0]["MassimoIscrittiSocietaBatteria"].ToString().Trim();
                            tMaxIscrittiOra.Text = dtonline.Rows[0]["NumeroMassimoIscrittiOra"].ToString().Trim();

                            // Payment is enabled only when IOLPagamento is "1".
                            chAbilitaPagamento.IsChecked = false;
                            if (dtonline.Rows[0]["IOLPagamento"].ToString().Trim() == "1")
                            {
                                chAbilitaPagamento.IsChecked = true;
                            }


                        }
                        catch
                        {
                        }


                    }


                    // These helpers run after the gara header is loaded. Their effects are not
                    // shown here.
                    caricaSchemaPedane();

                    caricaPrioritaCampi();
                    cbGruppiPriorita.Items.Clear();
                    // Lists distinct priority groups for this gara's ID, in ascending order. The
                    // combo is cleared first so entries from a previous load do not remain.
                    string xquery = "SELECT gruppo FROM gestgaredb.priorita_campi where idgara = " + dtGara.Rows[0]["ID"].ToString().Trim() + " group by gruppo order by gruppo ";
                    System.Data.DataTable xdt = MainWindow._controller.EseguiQuery(xquery);
                    if (xdt.Rows.Count > 0)
                    {
                        for (int x = 0; x < xdt.Rows.Count; x++)
                        {
                            cbGruppiPriorita.Items.Add(xdt.Rows[x][0].ToString().Trim());

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error message under the global gara id and reports failure. Controls
                // filled before the exception keep their values.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Programma", "_01_LeggiGara", ex.Message);
                return false;
            }
            // Reached after a successful load or after the "not found" message.
            return xBool;
        }
    }
}
