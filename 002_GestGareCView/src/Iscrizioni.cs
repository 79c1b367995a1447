/*
 * Manages a registration page for a shooting event. It reads settings from MainWindow.glo and runs
 * every query through MainWindow._controller, using EseguiQueryRemoto for the online registration
 * tables and EseguiQuery for the local ones. The page lists and summarises online registrations,
 * fills the team, criterion and draw-group combos, and loads one shooter's registration into the
 * edit form. When glo.scorrere is 1, it also places a shooter in a squad and position and closes
 * the squad once series 1 is full. _01_LeggiTiratore picks entries from combos by their code, so
 * those combos must already be filled. The methods share the page fields dtIscrittiIOL,
 * dtRiepilogoIOL, idProgramma, ListaTipiGara and leggo.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    public partial class Iscrizioni : Page, Interface1
    {
        /// <summary>
        /// Fills three grids from the online database: the full list of registrations for the
        /// current year, event and society, a short totals table, and counts grouped by day,
        /// category and qualification. It also writes the total into lTotaleIscrittiIOL. The totals
        /// table is rebuilt from the rows that the first query has just loaded, so the two always
        /// agree.
        /// </summary>
        public void popolaiscrittiiol()
        {
            // The inner select takes one draw-group card number for each shooter, matched on
            // Tessera, and LIMIT 0,1 keeps a single row when several exist. The aliases with
            // spaces, such as 'Giorno Iscrizione', are the column names that the DataTable.Select
            // calls below must use.
            string strComando = "SELECT ID,\r\n                    Cognome_Nome 'Tiratore',\r\n                    Tessera,\r\n                    Societa_tessera 'Societa',\r\n                    DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita',\r\n                    Categoria,\r\n                    Qualifica,\r\n                    Squadra,\r\n                    Cat_Squadra 'Categoria Squadra',\r\n                    Fucile,\r\n                    Cartucce,\r\n                    Giorno,\r\n                    Giorno_Scorrere 'Giorno Scorrere',\r\n                    Ora,\r\n                    Campo,\r\n                    Posizione,\r\n                    Note, \r\n                    FlagAgg 'Importato' ,\r\n                    (Select TesseraIscrittore from gestgareiol.iscrizionegruppisorteggio b where b.Anno = " + MainWindow.glo.anno.ToString() + " and b.Gara = " + MainWindow.glo.gara.ToString() + " and Societa = '" + SqlTesto(MainWindow.glo.codiceSocieta) + "' and b.TesseraIscritto = a.Tessera limit 0,1) 'Gruppo Sorteggio',\r\n                    GiornoIsc 'Giorno Iscrizione',\r\n                    MatPom\r\n                FROM\r\n                    gestgareiol.iscrizioni a where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Societa_Gara = '" + SqlTesto(MainWindow.glo.codiceSocieta) + "'";

            // With scorrere on, only registrations for the day chosen in cGiorno are listed, and
            // combo index 0 stands for day 1. The third query below has no such filter, so its
            // grouped counts cover every day.
            if (MainWindow.glo.scorrere == 1)
            {
                strComando = strComando + " and Giorno_Scorrere = " + (cGiorno.SelectedIndex + 1).ToString();
            }
            dtIscrittiIOL = MainWindow._controller.EseguiQueryRemoto(strComando);
            dgIscrittiOnLine.ItemsSource = dtIscrittiIOL.DefaultView;

            // Both the rows and the columns are cleared, so repeated calls don't add a second
            // "Dato"/"Valore" pair to the same table.
            dtRiepilogoIOL.Rows.Clear();
            dtRiepilogoIOL.Columns.Clear();
            dtRiepilogoIOL.Columns.Add("Dato");
            dtRiepilogoIOL.Columns.Add("Valore");
            DataRow dw = dtRiepilogoIOL.NewRow();
            dw[0] = "Totale Iscritti";
            dw[1] = dtIscrittiIOL.Rows.Count.ToString().Trim();
            dtRiepilogoIOL.Rows.Add(dw);
            // GiornoIsc values 0, 1 and 2 are days 1, 2 and 3, and the square brackets are needed
            // because the column name has a space. For example, 10 rows with 6 at 0 and 4 at 1
            // give rows "Totale Iscritti" 10, "1° Giorno" 6 and "2° Giorno" 4, with no row for day
            // 3.
            int iscrPrimoGiorno = dtIscrittiIOL.Select("[Giorno Iscrizione] = 0").Length;
            int iscrSecondoGiorno = dtIscrittiIOL.Select("[Giorno Iscrizione] = 1").Length;
            int iscrTerzoGiorno = dtIscrittiIOL.Select("[Giorno Iscrizione] = 2").Length;

            // A day gets a summary row only when it has at least one registration, so the table
            // can hold between one and four rows.
            if (iscrPrimoGiorno > 0)
            {
                dw = dtRiepilogoIOL.NewRow();
                dw[0] = "Totale Iscritti 1° Giorno";
                dw[1] = iscrPrimoGiorno.ToString().Trim();
                dtRiepilogoIOL.Rows.Add(dw);
            }
            if (iscrSecondoGiorno > 0)
            {
                dw = dtRiepilogoIOL.NewRow();
                dw[0] = "Totale Iscritti 2° Giorno";
                dw[1] = iscrSecondoGiorno.ToString().Trim();
                dtRiepilogoIOL.Rows.Add(dw);
            }
            if (iscrTerzoGiorno > 0)
            {
                dw = dtRiepilogoIOL.NewRow();
                dw[0] = "Totale Iscritti 3° Giorno";
                dw[1] = iscrTerzoGiorno.ToString().Trim();
                dtRiepilogoIOL.Rows.Add(dw);
            }

            dgRiepilogoIOL.ItemsSource = dtRiepilogoIOL.DefaultView;
            lTotaleIscrittiIOL.Content = dtIscrittiIOL.Rows.Count.ToString().Trim();
            // The nested IF turns GiornoIsc 0/1/2 into "Giorno 1/2/3", and any other value becomes
            // an empty label. Grouping and ordering use the raw GiornoIsc, so the days come out in
            // numeric order.
            strComando = "SELECT IF(GiornoIsc = 0, 'Giorno 1', IF(GiornoIsc = 1, 'Giorno 2', IF(GiornoIsc = 2, 'Giorno 3',''))) 'Giorno', Categoria,Qualifica, count(*) 'Totale Iscritti'\r\n                FROM\r\n                gestgareiol.iscrizioni a where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Societa_Gara = '" + SqlTesto(MainWindow.glo.codiceSocieta) + "'\r\n                group by GiornoIsc, Categoria,Qualifica\r\n                order by GiornoIsc, Categoria,Qualifica";
            dgRiepilogoIOLxCatQua.ItemsSource = MainWindow._controller.EseguiQueryRemoto(strComando).DefaultView;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal in which backslash is the escape character,
        /// so a\b becomes a\\b and O'Neil becomes O\'Neil. Backslashes must be doubled first: the
        /// other order would double the backslash just put before a quote, and that quote would
        /// then close the literal. A null input returns null, which string concatenation treats as
        /// empty.
        /// </summary>
        private static string SqlTesto(string valore)
        {
            return valore?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Fills cSquadra with each distinct team/category/criterion triple from the local
        /// registrations of this event. It fills cbCriterioSquadra with "ID - Descrizione" entries
        /// from the prefixed criteria table, the non-prefixed table, or both, depending on the
        /// event flags.
        /// </summary>
        private void _01_caricaComboSquadre()
        {
            cSquadra.Items.Clear();
            DataTable _data = MainWindow._controller.EseguiQuery("Select Squadra, cat_squadra, criteri_squadra from gestgaredb.iscrizioni where idgara = " + MainWindow.glo.idgara.ToString() + " AND SQUADRA IS NOT NULL AND SQUADRA<>'' group by Squadra, cat_squadra, criteri_squadra  ORDER BY SQUADRA, CAT_SQUADRA, CRITERI_SQUADRA");
            for (int i = 0; i < _data.Rows.Count; i++)
            {
                // Each entry reads "Squadra-Cat_Squadra-Criteri_Squadra", with each part trimmed,
                // for example "Rossi-A-2".
                string valore = _data.Rows[i][0].ToString().Trim() + "-" + _data.Rows[i][1].ToString().Trim() + "-" + _data.Rows[i][2].ToString().Trim();
                if (valore == "-") valore = "";
                cSquadra.Items.Add(valore);
            }

            String strComando = "";

            cbCriterioSquadra.Items.Clear();
            // When both flags are 1, both lists go into the same combo, prefixed criteria first.
            if (MainWindow.glo.squadrePrefissate == 1)
            {
                strComando = "Select IDCriterio, Descrizione from gestgaredb.criterisquadreprefissate where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by IDCriterio";
                DataTable _datacriterio = MainWindow._controller.EseguiQuery(strComando);

                for (int i = 0; i < _datacriterio.Rows.Count; i++)
                {
                    cbCriterioSquadra.Items.Add(_datacriterio.Rows[i][0].ToString().Trim() + " - " + _datacriterio.Rows[i][1].ToString().Trim());
                }
            }
            if (MainWindow.glo.squadreNonPrefissate == 1)
            {
                strComando = "Select ID, Descrizione from gestgaredb.criterisquadre where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by ID";
                DataTable _datacriterio = MainWindow._controller.EseguiQuery(strComando);

                for (int i = 0; i < _datacriterio.Rows.Count; i++)
                {
                    cbCriterioSquadra.Items.Add(_datacriterio.Rows[i][0].ToString().Trim() + " - " + _datacriterio.Rows[i][1].ToString().Trim());
                }
                // Only this branch selects a default. If both lists were loaded, index 0 is the
                // first prefixed criterion, not the first non-prefixed one.
                if (_datacriterio.Rows.Count > 0)
                    cbCriterioSquadra.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Lists each distinct non-empty GruppoSorteggio of the current event in cGruppoSorteggio,
        /// in the order the query returns them.
        /// </summary>
        private void _01_caricaComboGruppiSorteggio()
        {
            cGruppoSorteggio.Items.Clear();
            DataTable _data = MainWindow._controller.EseguiQuery("Select GruppoSorteggio from gestgaredb.iscrizioni where idgara = " + MainWindow.glo.idgara.ToString() + " AND GruppoSorteggio IS NOT NULL AND GruppoSorteggio<>'' group by GruppoSorteggio");
            for (int i = 0; i < _data.Rows.Count; i++)
            {
                string valore = _data.Rows[i][0].ToString().Trim();
                if (valore == "-") valore = "";
                cGruppoSorteggio.Items.Add(valore);
            }
        }
        /// <summary>
        /// Loads the registration with this Progressivo and Reiscrizione into the edit form. Year
        /// and event come from the lAnno and lGara labels, not from glo. If no row matches, the
        /// form is cleared and a message is shown. Otherwise each field is set from the row, combo
        /// entries are chosen by their code before the first '-', and the squad data and special
        /// classifications are loaded. leggo is true while the form is filled and is reset to false
        /// on both the not-found and the found path.
        /// </summary>
        private void _01_LeggiTiratore(string codice, string reiscr)
        {
            leggo = true;
            _02_ClearIscritti();
            lProgressivo.Content = codice;
            lProgressivo_Last.Content = codice;
            tReiscrizione.Text = reiscr;

            // The select adds DataNascita as text in yyyy-MM-dd form for the exact parse further
            // down. It also adds the society's RagioneSociale, and a Regione reached through the
            // society's codiceistat, the comune and the province, keeping only the first match.
            String strComando = "SELECT *, DATE_FORMAT(Data_Nascita, '%Y-%m-%d') 'DataNascita', " +
            "(Select ragionesociale from quariza.societa b where b.Codice = a.Societa) 'RagioneSociale', " +
            "(select d.Regione from quariza.comuni c, quariza.province d, quariza.societa e where e.codice =a.Societa and  c.Provincia = d.codice and " +
            "c.CodiceIstat = e.codiceistat limit 0,1) 'Regione', a.Sesso, a.Codice_Regione_Tessera " +
            "FROM ISCRIZIONI a WHERE ANNO=" + lAnno.Content?.ToString() + " AND GARA=" + lGara.Content?.ToString() + " and Progressivo = '" + SqlTesto(codice) + "' and Reiscrizione = '" + SqlTesto(reiscr) + "'";
            DataTable _datocodice = MainWindow._controller.EseguiQuery(strComando);
            if (_datocodice.Rows.Count == 0)
            {
                _02_ClearIscritti();
                leggo = false;
                MessageBox.Show("Il Tiratore Non Esiste");
            }
            else
            {
                tCognome_Nome.Text = _datocodice.Rows[0]["Cognome_Nome"].ToString().Trim();
                tTessera.Text = _datocodice.Rows[0]["Tessera"].ToString().Trim();
                tbibNumber.Text = _datocodice.Rows[0]["bibNumber"].ToString().Trim();
                cCategoria.Text = _datocodice.Rows[0]["Categoria"].ToString().Trim();
                cQualifica.Text = _datocodice.Rows[0]["Qualifica"].ToString().Trim();
                tIscrizione.Text = _datocodice.Rows[0]["Importo_Iscrizione"].ToString().Trim();
                tScontoSoci.Text = _datocodice.Rows[0]["Sconto_Soci"].ToString().Trim();
                tServizioCampo.Text = _datocodice.Rows[0]["Importo_Servizio_Campo"].ToString().Trim();
                tCalibro.Text = _datocodice.Rows[0]["Calibro"].ToString().Trim();
                tCodiceSocieta.Text = _datocodice.Rows[0]["Societa"].ToString().Trim();
                tNomeSocieta.Text = _datocodice.Rows[0]["RagioneSociale"].ToString().Trim();
                cSquadra.Text = _datocodice.Rows[0]["Squadra"].ToString().Trim();
                tCatSquadra.Text = _datocodice.Rows[0]["Cat_Squadra"].ToString().Trim();
                tEmail.Text = _datocodice.Rows[0]["IndirizzoEmail"].ToString().Trim();
                // The stored Criteri_Squadra is compared with the text before the first '-' of
                // each entry, so "3 - Open" matches 3. If nothing matches, the combo stays
                // unselected.
                cbCriterioSquadra.SelectedIndex = -1;
                for (int i = 0; i < cbCriterioSquadra.Items.Count; i++)
                {
                    if (cbCriterioSquadra.Items[i].ToString().Trim().Split('-')[0].Trim() == _datocodice.Rows[0]["Criteri_Squadra"].ToString().Trim())
                    {
                        cbCriterioSquadra.SelectedIndex = i;
                        break;
                    }
                }

                //Parte Codifica Regioni:
                tRegione.Text = _datocodice.Rows[0]["Regione"].ToString().Trim();

                // The stored region code wins. When it is present, the region name is looked up
                // from it and replaces the name derived from the society. When it is empty, the
                // code is looked up from that name instead. If either lookup finds nothing, the
                // field keeps its current value.
                tCodReg.Text = _datocodice.Rows[0]["Codice_Regione_Tessera"].ToString().Trim();

                if (tCodReg.Text.Trim() == "")
                {
                    String strComandoRegione = "SELECT CODICE FROM quariza.codificaregioni WHERE REGIONE='" + SqlTesto(tRegione.Text) + "'";
                    DataTable dtcodice = MainWindow._controller.EseguiQuery(strComandoRegione);
                    if (dtcodice.Rows.Count > 0) tCodReg.Text = dtcodice.Rows[0][0].ToString();
                    dtcodice.Dispose();
                }
                else
                {
                    String strComandoRegione = "SELECT REGIONE FROM quariza.codificaregioni WHERE CODICE='" + SqlTesto(tCodReg.Text) + "'";
                    DataTable dtcodice = MainWindow._controller.EseguiQuery(strComandoRegione);
                    if (dtcodice.Rows.Count > 0) tRegione.Text = dtcodice.Rows[0][0].ToString();
                    dtcodice.Dispose();
                }

                //fine
                string nazione = _datocodice.Rows[0]["Nazione"].ToString().Trim();
                // cCodNaz shows the first two columns of the TABNAZIONI row joined by '-'. With no
                // Nazione, or no matching row, the field is left unchanged.
                if (nazione.Trim() != "")
                {
                    strComando = "SELECT * FROM TABNAZIONI WHERE CODICE='" + SqlTesto(nazione) + "'";
                    DataTable dati = MainWindow._controller.EseguiQuery(strComando);
                    if (dati.Rows.Count > 0)
                        cCodNaz.Text = dati.Rows[0][0].ToString() + "-" + dati.Rows[0][1].ToString();
                    dati.Dispose();
                }
                // Only "P" selects the afternoon; empty or any other value selects the morning.
                if (_datocodice.Rows[0]["MatPom"].ToString().Trim() == "P")
                    rbPomeriggio.IsChecked = true;
                else
                    rbMattino.IsChecked = true;

                // chIsc2g is checked only when GiornoIsc is 1, which is day 2 in the 0-based
                // numbering used above. Empty text unchecks it, and any non-empty value must be an
                // integer for Convert.ToInt32.
                if (_datocodice.Rows[0]["GiornoIsc"].ToString() != "")
                {
                    if (Convert.ToInt32(_datocodice.Rows[0]["GiornoIsc"].ToString()) == 1)
                        chIsc2g.IsChecked = true;
                    else
                        chIsc2g.IsChecked = false;
                }
                else
                {
                    chIsc2g.IsChecked = false;
                }

                //******  Escludi Reintegro **********************************
                if (_datocodice.Rows[0]["EscludeReintegro"].ToString() != "")
                {
                    if (Convert.ToInt32(_datocodice.Rows[0]["EscludeReintegro"].ToString()) == 1)
                        chEscludeReintegro.IsChecked = true;
                    else
                        chEscludeReintegro.IsChecked = false;
                }
                else
                {
                    chEscludeReintegro.IsChecked = false;
                }
                cStatus.Text = "";
                // The search starts at index 1, so the first entry of cStatus is never matched.
                // Unlike the other matches, this one compares against the stored Status without
                // trimming it.
                if (_datocodice.Rows[0]["Status"].ToString() != "")
                {
                    for (int i = 1; i < cStatus.Items.Count; i++)
                    {
                        if (cStatus.Items[i].ToString().Trim().Split('-')[0].Trim() == _datocodice.Rows[0]["Status"].ToString())
                        {
                            cStatus.SelectedIndex = i;
                            break;
                        }
                    }

                }
                cGruppoSorteggio.Text = "";
                if (_datocodice.Rows[0]["GruppoSorteggio"].ToString() != "")
                    cGruppoSorteggio.Text = _datocodice.Rows[0]["GruppoSorteggio"].ToString();

                DateTime valoreData;
                // The exact yyyy-MM-dd format matches the DATE_FORMAT in the query. A null or
                // badly formed date clears the picker instead of keeping a value from an earlier
                // shooter.
                if (DateTime.TryParseExact(_datocodice.Rows[0]["DataNascita"].ToString().Trim(), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out valoreData))
                {
                    dtpDataNascita.SelectedDate = valoreData;
                }
                else
                {
                    dtpDataNascita.Text = "";
                }
                // Entries of cFucile and cCartucce that are blank are skipped, so an empty item
                // can't be taken for a match. A blank stored value leaves the selection as it is.
                if (_datocodice.Rows[0]["Fucile"].ToString().Trim() != "")
                {
                    for (int i = 0; i < cFucile.Items.Count; i++)
                    {
                        if (cFucile.Items[i].ToString().Trim() != "")
                        {
                            if (cFucile.Items[i].ToString().Trim().Split('-')[0].Trim() == _datocodice.Rows[0]["Fucile"].ToString().Trim())
                            {
                                cFucile.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
                cSesso.Text = _datocodice.Rows[0]["Sesso"].ToString().Trim();
                if (_datocodice.Rows[0]["Cartucce"].ToString().Trim() != "")
                {
                    for (int i = 0; i < cCartucce.Items.Count; i++)
                    {
                        if (cCartucce.Items[i].ToString().Trim() != "")
                        {
                            if (cCartucce.Items[i].ToString().Trim().Split('-')[0].Trim() == _datocodice.Rows[0]["Cartucce"].ToString().Trim())
                            {
                                cCartucce.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
                cSquadra.Text = _datocodice.Rows[0]["Squadra"].ToString().Trim();



                if (MainWindow.glo.scorrere == 1)
                {
                    // Squad, position and bib number come from the ISCRIZIONI_GIORNI row for day 1
                    // only. If that row is missing, these fields keep whatever they held before.
                    strComando = "SELECT g.N_SQUADRA, g.N_POSIZIONE, g.PETTORALE FROM ISCRIZIONI i, ISCRIZIONI_GIORNI g WHERE i.ID=g.IDISCRIZIONI AND i.IDGARA=" + MainWindow.glo.idgara.ToString() + " and i.Progressivo = '" + SqlTesto(codice) + "' and i.Reiscrizione = '" + SqlTesto(reiscr) + "' and g.GIORNO=1";
                    DataTable dati = MainWindow._controller.EseguiQuery(strComando);
                    if (dati.Rows.Count > 0)
                    {
                        tNSquadra.Text = dati.Rows[0]["N_Squadra"].ToString();
                        tNPosizione.Text = dati.Rows[0]["N_Posizione"].ToString();
                        lPettorale.Content = dati.Rows[0]["Pettorale"].ToString();
                    }
                    dati.Dispose();
                }

                // All special-classification flags are reset before the registration's own links
                // are applied. The loop at 303 does the same reset a second time.
                for (int i = 0; i < ListaTipiGara.Count; i++)
                {
                    ListaTipiGara[i].IsSelected = false;
                }

                strComando = "Select id from gestgaredb.iscrizioni where Anno = " + lAnno.Content?.ToString() + " and Gara = " + lGara.Content?.ToString() + " and Progressivo = '" + SqlTesto(codice) + "' and Reiscrizione = '" + SqlTesto(tReiscrizione.Text) + "'";
                DataTable dati1 = MainWindow._controller.EseguiQuery(strComando);
                for (int i = 0; i < ListaTipiGara.Count; i++)
                {
                    ListaTipiGara[i].IsSelected = false;
                }
                lClaSpe.Content = "";
                if (dati1.Rows.Count > 0)
                {
                    // Each link row's second column holds a classification code, compared with the
                    // part of ListaTipiGara[j].Nome before '-'. Each match sets IsSelected and
                    // adds the part after '-' plus ", " to lClaSpe, so codes A and B named "A -
                    // Ladies" and "B - Junior" give "Ladies, Junior, ".
                    strComando = "select * from gestgaredb.iscrizioni_classifichespeciali where idIscrizioni = " + dati1.Rows[0][0].ToString();
                    DataTable dati2 = MainWindow._controller.EseguiQuery(strComando);
                    for (int i = 0; i < dati2.Rows.Count; i++)
                    {
                        for (int j = 0; j < ListaTipiGara.Count; j++)
                        {
                            if (ListaTipiGara[j].Nome.Split('-')[0].Trim() == dati2.Rows[i][1].ToString().Trim())
                            {
                                ListaTipiGara[j].IsSelected = true;
                                lClaSpe.Content += ListaTipiGara[j].Nome.Split('-')[1].Trim() + ", ";
                                break;
                            }
                        }
                    }
                }
                // Refresh redraws the list so the IsSelected values changed above show up in
                // cClassificheSpeciali.
                cClassificheSpeciali.Items.Refresh();
                tabcontrol.SelectedIndex = 0;
                // The first tab is selected at once and again through the dispatcher, so the
                // choice still holds after work already queued on the UI thread has run.
                Dispatcher.BeginInvoke(new Action(() => tabcontrol.SelectedIndex = 0));
                // Any squad text other than "0", empty text included, locks the squad and position
                // fields and both squad buttons. A shooter already placed therefore can't be moved
                // from this form.
                if (MainWindow.glo.scorrere == 1 && tNSquadra.Text.ToString().Trim() != "0")
                {
                    tNSquadra.IsEnabled = false;
                    tNPosizione.IsEnabled = false;
                    chiudiSquadra.IsEnabled = false;
                    situazioneSquadre.IsEnabled = false;
                }
                cCategoria.Focus();
                leggo = false;
                if (MainWindow.glo.scorrere == 1)
                    canvasScorrere.Visibility = Visibility.Visible;
                else
                    canvasScorrere.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Asks the controller for a free squad and position for this event's idProgramma. The text
        /// boxes are changed only when the controller returns true, and then get the values it
        /// wrote through the ref arguments.
        /// </summary>
        private void _01_TrovaPosizioneLiberaScorrere()
        {
            int sq = 0;
            int pos = 0;
            DataTable dati = new DataTable();
            // The row is added before its column exists. A DataTable gives existing rows every
            // column added later, so the assignment on the next lines works.
            dati.Rows.Add();
            dati.Columns.Add("IdGara", typeof(Int32));
            dati.Rows[0]["IdGara"] = idProgramma;

            if (MainWindow._controller._02C_TrovaPosizioneLibera(dati, ref sq, ref pos))
            {
                tNSquadra.Text = sq.ToString();
                tNPosizione.Text = pos.ToString();
            }
        }

        /// <summary>
        /// Shows how many shooters are registered for this event, split by day and by morning or
        /// afternoon. Afternoon and day-2 controls are hidden first and shown again only when
        /// glo.MatPom and glo.Isc_2Giorno are set, so a later call with those flags off hides them
        /// again.
        /// </summary>
        private void _01_PannelloIscritti()
        {
            labelMattina.Visibility = Visibility.Hidden;
            labelPomeriggio.Visibility = Visibility.Hidden;
            tIscG1P.Visibility = Visibility.Hidden;
            tIscG2P.Visibility = Visibility.Hidden;

            label2giorno.Visibility = Visibility.Hidden;
            tIscG2M.Visibility = Visibility.Hidden;

            // The morning count uses MATPOM <> 'P'. In SQL a row whose MATPOM is NULL fails this
            // test, so it falls in neither the morning nor the afternoon count.
            String strComando = "SELECT COUNT(*) FROM GestgareDB.ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND MATPOM<>'P' AND GIORNOISC=0";
            DataTable dati1 = MainWindow._controller.EseguiQuery(strComando);
            // COUNT(*) always returns one row, so reading Rows[0] is safe even when the event has
            // no registrations.
            tIscG1M.Text = dati1.Rows[0][0].ToString();
            // labelMattina is shown only together with the afternoon count, because the split
            // needs a label only when there are two values.
            if (MainWindow.glo.MatPom)
            {
                strComando = "SELECT COUNT(*) FROM GestgareDB.ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND MATPOM='P' AND GIORNOISC=0";
                dati1 = MainWindow._controller.EseguiQuery(strComando);
                tIscG1P.Text = dati1.Rows[0][0].ToString();
                labelPomeriggio.Visibility = Visibility.Visible;
                tIscG1P.Visibility = Visibility.Visible;
                labelMattina.Visibility = Visibility.Visible;

            }
            if (MainWindow.glo.Isc_2Giorno)
            {
                label2giorno.Visibility = Visibility.Visible;
                tIscG2M.Visibility = Visibility.Visible;
                strComando = "SELECT COUNT(*) FROM GestgareDB.ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND MATPOM<>'P' AND GIORNOISC=1";
                dati1 = MainWindow._controller.EseguiQuery(strComando);
                tIscG2M.Text = dati1.Rows[0][0].ToString();
                if (MainWindow.glo.MatPom)
                {
                    strComando = "SELECT COUNT(*) FROM GestgareDB.ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND MATPOM='P' AND GIORNOISC=1";
                    dati1 = MainWindow._controller.EseguiQuery(strComando);
                    tIscG2P.Text = dati1.Rows[0][0].ToString();
                    tIscG2P.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Places the shooter in the squad and position typed in the form, for day 1. It returns
        /// false without a message when either value is 0 or not a number. When the controller
        /// rejects the placement, it shows the controller's message and returns false. On success
        /// it sets squaStatino to the squad number when iscrStatino is on, lProgressivo is empty
        /// and the squad has become full. A full squad is also closed, and the method returns true
        /// whatever the close returns.
        /// </summary>
        private bool _01_AggiornaBatteriaScorrere(int progressivo, string reiscrizione, ref string messaggio, ref int squaStatino)
        {
            int gg = 1;
            bool xBool = true;
            int sq = 0;
            int pos = 0;
            // Both out values are reset first, so the caller never sees values left from an
            // earlier call.
            messaggio = "";
            squaStatino = 0;
            // TryParse sets the number to 0 on failure, so text that is not a number ends up in
            // the same early return as an explicit 0.
            xBool = int.TryParse(tNSquadra.Text, out sq);
            xBool = int.TryParse(tNPosizione.Text, out pos);
            if (sq == 0 | pos == 0) return false;
            else
            {
                // The controller receives one row built from the glo settings and this shooter's
                // data, with one column per parameter. The column names are what it reads, so they
                // must stay as they are.
                DataTable dati = new DataTable();
                dati.Rows.Add();
                dati.Columns.Add("IdGara", typeof(Int32));
                dati.Rows[0]["IdGara"] = idProgramma;
                dati.Columns.Add("Anno", typeof(Int32));
                dati.Rows[0]["Anno"] = MainWindow.glo.anno;
                dati.Columns.Add("Gara", typeof(Int32));
                dati.Rows[0]["Gara"] = MainWindow.glo.gara;
                dati.Columns.Add("Specialita", typeof(string));
                dati.Rows[0]["Specialita"] = MainWindow.glo.specialita;
                dati.Columns.Add("piattelliSerie", typeof(Int32));
                dati.Rows[0]["piattelliSerie"] = MainWindow.glo.piattelliSerie;
                dati.Columns.Add("massimoCompBatteria", typeof(Int32));
                dati.Rows[0]["massimoCompBatteria"] = MainWindow.glo.massimoCompBatteria;
                dati.Columns.Add("dataInizio", typeof(string));
                dati.Rows[0]["dataInizio"] = MainWindow.glo.dataInizio;
                dati.Columns.Add("Giorno", typeof(Int32));
                dati.Rows[0]["Giorno"] = gg;
                dati.Columns.Add("Progressivo", typeof(Int32));
                dati.Rows[0]["Progressivo"] = progressivo;
                dati.Columns.Add("Reiscrizione", typeof(string));
                dati.Rows[0]["Reiscrizione"] = reiscrizione;
                dati.Columns.Add("Squadra", typeof(Int32));
                dati.Rows[0]["Squadra"] = sq;
                dati.Columns.Add("Posizione", typeof(Int32));
                dati.Rows[0]["Posizione"] = pos;
                dati.Columns.Add("CentralinaAttiva", typeof(Boolean));
                dati.Rows[0]["CentralinaAttiva"] = MainWindow.glo.centralinaAttiva;
                dati.Columns.Add("CentralinaInUso", typeof(string));
                dati.Rows[0]["CentralinaInUso"] = MainWindow.glo.centralinaInUso;

                xBool = MainWindow._controller._02C01_AggiornaBatteriaScorrere(dati, ref messaggio);

                // An empty lProgressivo is one of the conditions for reporting squaStatino below.
                String ch = lProgressivo.Content.ToString().Trim();
                if (xBool)
                {
                    if (MainWindow.glo.iscrStatino > 0 && ch == "")
                    {
                        // This counts the positions in series 1 of this squad that hold a shooter,
                        // meaning Progressivo > 0. Only a count equal to massimoCompBatteria
                        // counts as full: with a maximum of 6 and 6 filled positions in squad 4,
                        // squaStatino becomes 4.
                        String strComando = "SELECT COUNT(*) FROM BATTERIE, BATTERIE_POSIZIONE WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE.SQUADRA=" + sq.ToString() + " AND SERIE='1' AND PROGRESSIVO>0";
                        DataTable dati1 = MainWindow._controller.EseguiQuery(strComando);
                        if (dati1.Rows.Count > 0)
                        {
                            if (Convert.ToInt32(dati1.Rows[0][0].ToString()) == MainWindow.glo.massimoCompBatteria)
                            {
                                squaStatino = sq;
                            }
                        }
                    }
                    // The same count is run again to decide whether to close the squad, and this
                    // check does not depend on iscrStatino or lProgressivo.
                    String strComando1 = "SELECT COUNT(*) FROM BATTERIE, BATTERIE_POSIZIONE WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE.SQUADRA=" + sq.ToString() + " AND SERIE='1' AND PROGRESSIVO>0";
                    DataTable dati2 = MainWindow._controller.EseguiQuery(strComando1);
                    if (dati2.Rows.Count > 0)
                    {
                        if (Convert.ToInt32(dati2.Rows[0][0].ToString()) == MainWindow.glo.massimoCompBatteria)
                        {
                            // The squad number is read again from the text box, and the table is
                            // rebuilt with only the four columns the close call uses.
                            gg = 1;
                            sq = 0;
                            xBool = int.TryParse(tNSquadra.Text, out sq);
                            dati.Rows.Clear();
                            dati.Columns.Clear();
                            dati.Rows.Add();
                            dati.Columns.Add("IdGara", typeof(Int32));
                            dati.Rows[0]["IdGara"] = idProgramma;
                            dati.Columns.Add("Giorno", typeof(Int32));
                            dati.Rows[0]["Giorno"] = gg;
                            dati.Columns.Add("Squadra", typeof(Int32));
                            dati.Rows[0]["Squadra"] = sq;
                            dati.Columns.Add("Specialita", typeof(string));
                            dati.Rows[0]["Specialita"] = MainWindow.glo.specialita;

                            xBool = MainWindow._controller._02C02_ChiudiSquadra(dati);
                        }
                    }
                    return true;
                }
                else
                {
                    MessageBox.Show(messaggio);
                    return false;
                }
            }
        }

        /// <summary>
        /// Places an online registration in the given squad and position, passing its time and day
        /// to the controller. Squad and position come from the arguments rather than the form, and
        /// nothing is validated before the controller call. On success it closes the squad when
        /// series 1 is full and returns true. On failure it shows the controller's message and
        /// returns false.
        /// </summary>
        private bool _01_AggiornaBatteriaScorrereIOL(int progressivo, string reiscrizione, int squadra, int posizione, string orario, string gg)
        {
            int gg1 = 1;
            // gg is a string with the day number, and Convert.ToInt32 throws if it is not an
            // integer. The Giorno column below is still set to 1, while gg itself is passed to the
            // controller separately.
            int ggi = Convert.ToInt32(gg);
            DataTable dati = new DataTable();
            dati.Rows.Add();
            dati.Columns.Add("IdGara", typeof(Int32));
            dati.Rows[0]["IdGara"] = idProgramma;
            dati.Columns.Add("Anno", typeof(Int32));
            dati.Rows[0]["Anno"] = MainWindow.glo.anno;
            dati.Columns.Add("Gara", typeof(Int32));
            dati.Rows[0]["Gara"] = MainWindow.glo.gara;
            dati.Columns.Add("Soecialita", typeof(string));
            dati.Rows[0]["Soecialita"] = MainWindow.glo.specialita;
            dati.Columns.Add("piattelliSerie", typeof(Int32));
            dati.Rows[0]["piattelliSerie"] = MainWindow.glo.piattelliSerie;
            dati.Columns.Add("dataInizio", typeof(string));
            dati.Rows[0]["dataInizio"] = MainWindow.glo.dataInizio;
            dati.Columns.Add("Giorno", typeof(Int32));
            dati.Rows[0]["Giorno"] = gg1;
            dati.Columns.Add("Progressivo", typeof(Int32));
            dati.Rows[0]["Progressivo"] = progressivo;
            dati.Columns.Add("Reiscrizione", typeof(string));
            dati.Rows[0]["Reiscrizione"] = reiscrizione;
            dati.Columns.Add("Squadra", typeof(Int32));
            dati.Rows[0]["Squadra"] = squadra;
            dati.Columns.Add("Posizione", typeof(Int32));
            dati.Rows[0]["Posizione"] = posizione;
            dati.Columns.Add("CentralinaAttiva", typeof(Boolean));
            dati.Rows[0]["CentralinaAttiva"] = MainWindow.glo.centralinaAttiva;
            dati.Columns.Add("CentralinaInUso", typeof(string));
            dati.Rows[0]["CentralinaInUso"] = MainWindow.glo.centralinaInUso;
            dati.Columns.Add("Orario", typeof(string));
            dati.Rows[0]["Orario"] = orario;
            string mess = "";
            // xBool is not declared in this method, so this writes a member of the page that other
            // code can also read.
            xBool = MainWindow._controller._02C01_AggiornaBatteriaScorrereIOL(dati, ref mess, orario, gg);

            if (xBool)
            {
                if (MainWindow.glo.iscrStatino > 0)
                {
                    String strComando = "SELECT COUNT(*) FROM BATTERIE, BATTERIE_POSIZIONE WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE.SQUADRA=" + squadra.ToString() + " AND SERIE='1' AND PROGRESSIVO>0";
                    DataTable dati1 = MainWindow._controller.EseguiQuery(strComando);
                    if (dati1.Rows.Count > 0)
                    {
                        if (Convert.ToInt32(dati1.Rows[0][0].ToString()) == MainWindow.glo.massimoCompBatteria)
                        {
                        }
                    }
                }
                // As in _01_AggiornaBatteriaScorrere, only a filled count exactly equal to
                // massimoCompBatteria closes the squad. For example, a maximum of 6 with 6
                // shooters in series 1 closes it, while 5 leaves it open.
                String strComando1 = "SELECT COUNT(*) FROM BATTERIE, BATTERIE_POSIZIONE WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE.SQUADRA=" + squadra.ToString() + " AND SERIE='1' AND PROGRESSIVO>0";
                DataTable dati2 = MainWindow._controller.EseguiQuery(strComando1);
                if (dati2.Rows.Count > 0)
                {
                    if (Convert.ToInt32(dati2.Rows[0][0].ToString()) == MainWindow.glo.massimoCompBatteria)
                    {
                        gg1 = 1;
                        // The squad to close is the squadra argument that was just filled.
                        dati.Rows.Clear();
                        dati.Columns.Clear();
                        dati.Rows.Add();
                        dati.Columns.Add("IdGara", typeof(Int32));
                        dati.Rows[0]["IdGara"] = idProgramma;
                        dati.Columns.Add("Giorno", typeof(Int32));
                        dati.Rows[0]["Giorno"] = gg1;
                        dati.Columns.Add("Squadra", typeof(Int32));
                        dati.Rows[0]["Squadra"] = squadra;
                        dati.Columns.Add("Specialita", typeof(string));
                        dati.Rows[0]["Specialita"] = MainWindow.glo.specialita;

                        xBool = MainWindow._controller._02C02_ChiudiSquadra(dati);
                    }
                }
                // True means the placement succeeded. It does not report whether the squad was
                // closed.
                return true;
            }
            else
            {
                MessageBox.Show(mess);
                return false;
            }
        }
    }


}
