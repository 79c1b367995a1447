/*
 * Manages the entry form for a competition: it clears the form, looks up shooters by name prefix,
 * saves an entry, deletes an entry, and fills a few list and summary grids. Saving goes through
 * validation, database checks on team size and draw-group size, and an optional registry check on
 * category and qualification. It then builds a one-row DataTable for
 * _controller._02C_ScriviIscrizioni, rewrites the entry's special-ranking links, and may place the
 * shooter in a battery and print. The current entry is identified by lProgressivo together with
 * tReiscrizione, and both delete and save rely on that pair. Behaviour switches on MainWindow.glo
 * flags. Quoted SQL text typed into the form is escaped with _SqlTesto, and database errors are
 * logged through _99_ScriviErrore.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Iscrizioni.xaml
    /// </summary>
    public partial class Iscrizioni : Page, GestGareC_Controller.Interface1
    {
        /// <summary>
        /// Resets the form to a blank new entry and works out again, from the MainWindow.glo flags
        /// and the Tracking table, which optional panels are shown; both save and delete call it at
        /// the end. Emptying lProgressivo matters: the next save fails to parse it, gets 0, and so
        /// computes a new progressivo instead of overwriting the previous entry.
        /// </summary>
        private void _02_ClearIscritti()
        {
            //se la gara è MAKE A BREAK verifica che sia stato inserito lo schema pedane
            if (MainWindow.glo.MakeaBreak)
            {
                // The check on the pedane schema is only a warning; the form is cleared whether or
                // not SCHEMIPEDANE has rows for this competition.
                System.Data.DataTable dtpedane = MainWindow._controller.EseguiQuery("SELECT * FROM SCHEMIPEDANE WHERE IDGARA=" + MainWindow.glo.idgara.ToString());
                if (dtpedane.Rows.Count == 0)
                {
                    MessageBox.Show("ATTENZIONE: La gara è MAKE A BREAK ma non è stato inserito lo schema pedane. Inserirlo in Programma->Varie->Pedane Make a Break");
                }
            }

            

            tCognome_Nome.Text = "";
            lProgressivo.Content = "";
            lPettorale.Content = "";
            // Reiscrizione is reset to "0" rather than left empty because delete and save match
            // rows on Progressivo together with the quoted Reiscrizione text.
            tReiscrizione.Text = "0";
            tTessera.Text = "";
            tbibNumber.Text = "";
            tIscrizione.Text = "";
            tScontoSoci.Text = "";
            cSesso.SelectedIndex = -1;
            tServizioCampo.Text = "";
            cCartucce.SelectedIndex = -1;
            cFucile.SelectedIndex = -1;
            cCategoria.SelectedIndex = -1;
            cQualifica.SelectedIndex = -1;
            cSquadra.Text = "";
            cStatus.Text = "";
            cGruppoSorteggio.Text = "";
            cCodNaz.Text = "";
            tCatSquadra.Text = "";
            chEscludeReintegro.IsChecked = false;
            cbCriterioSquadra.SelectedIndex = -1;
            // The index goes to -1 first, then to the first item if any exist; with an empty combo
            // it stays -1, and a later save then writes Criteri_Squadra as "0".
            if (cbCriterioSquadra.Items.Count > 0) cbCriterioSquadra.SelectedIndex = 0;
            tDesCatSquadra.Text = "";
            tCognome_Nome.Focus();
            // Drops the results of the previous name lookup so stale shooters are not offered for
            // the new entry.
            dgFiltroTiratori.ItemsSource = null;
            tNSquadra.Text = "";
            tNPosizione.Text = "";

            // A default date means the "date of birth required" check in the save passes unless
            // the user deliberately empties the field.
            dtpDataNascita.Text = "01/01/1990";
            tEmail.Text = "";


            // The battery-filling mode is on when glo.scorrere is 1. It is also on when
            // glo.sorteggio is 1 and the day-1 Tracking row for this competition has sorteggio
            // true. For example, scorrere 0 and sorteggio 1 with Tracking.sorteggio = 1 gives
            // scorrere = 1.
            int scorrere = 0;
            if (MainWindow.glo.scorrere == 1) scorrere = 1;
            if (MainWindow.glo.sorteggio == 1)
            {
                string query = "select sorteggio from Tracking where IdGara=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=1";
                System.Data.DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt.Rows.Count > 0)
                {
                    if (Convert.ToBoolean(dt.Rows[0][0])) scorrere = 1;
                }
                dt.Dispose();
            }
            // canvasScorrere's visibility is state read back by the save: only when it is Visible
            // does the save call _01_AggiornaBatteriaScorrere.
            if (scorrere == 1)
            {
                tNSquadra.IsEnabled = true;
                tNPosizione.IsEnabled = true;
                chiudiSquadra.IsEnabled = true;
                situazioneSquadre.IsEnabled = true;
                canvasScorrere.Visibility = Visibility.Visible;
                _01_TrovaPosizioneLiberaScorrere();
            }

            else
            {
                canvasScorrere.Visibility = Visibility.Hidden;
            }


            // The options canvas appears when either option is enabled, and then the controls of
            // whichever option is disabled are hidden. For example, with only Isc_2Giorno set,
            // chIsc2g stays visible while rbMattino and rbPomeriggio are hidden.
            if (MainWindow.glo.MatPom | MainWindow.glo.Isc_2Giorno)
            {
                canvasOpzioni.Visibility = Visibility.Visible;
                if (!MainWindow.glo.MatPom)
                {
                    rbMattino.Visibility = Visibility.Hidden;
                    rbPomeriggio.Visibility = Visibility.Hidden;
                }
                if (!MainWindow.glo.Isc_2Giorno)
                {
                    chIsc2g.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                canvasOpzioni.Visibility = Visibility.Hidden;
            }

            // The entries panel is refreshed only when the options canvas is shown, using the same
            // condition.
            if (MainWindow.glo.MatPom | MainWindow.glo.Isc_2Giorno) _01_PannelloIscritti();
        }

        /// <summary>
        /// Deletes the entry identified by lProgressivo and tReiscrizione within glo.idgara, but
        /// only if none of its battery positions has results. After a Yes confirmation it removes
        /// the special-ranking links, the Iscrizioni row and any leftover BATTERIE_POSIZIONE rows,
        /// in that order, then reloads the list and the combos and clears the form. Any exception
        /// is logged and no message is shown.
        /// </summary>
        private void _02_CancellaIscritto()
        {
            try
            {
                Int32 buoniB = 0;
                Int32 zeriB = 0;

                string getbatterie = "SELECT BATTERIE.SERIE, BATTERIE_POSIZIONE.BUONI, BATTERIE_POSIZIONE.ZERI FROM BATTERIE, BATTERIE_POSIZIONE WHERE " +
                    "BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE_POSIZIONE.PROGRESSIVO = " + lProgressivo.Content?.ToString()
                    + " AND REISCRIZIONE = '" + _SqlTesto(tReiscrizione.Text) + "'";

                System.Data.DataTable dtbatterie = MainWindow._controller.EseguiQuery(getbatterie);
                if (dtbatterie.Rows.Count > 0)
                {
                    for (Int32 i = 0; i < dtbatterie.Rows.Count; i++)
                    {
                        // A Buoni or Zeri value that does not parse leaves 0, so it counts as no
                        // result. For example, Buoni 0 and Zeri 3 give 3 > 0, and the deletion is
                        // refused with the series shown.
                        xBool = Int32.TryParse(dtbatterie.Rows[i]["Buoni"].ToString(), out buoniB);
                        xBool = Int32.TryParse(dtbatterie.Rows[i]["Zeri"].ToString(), out zeriB);
                        if (buoniB + zeriB > 0)
                        {
                            MessageBox.Show("Impossibile Eliminare il Tiratore perch" + char.ConvertFromUtf32(232) + " ci sono dei risultati: Serie=" + dtbatterie.Rows[i]["Serie"].ToString() + " Buoni =" + buoniB.ToString() + " zeri=" + zeriB.ToString());
                            return;
                        }
                    }
                }
                dtbatterie.Dispose();



                MessageBoxResult result = MessageBox.Show("Sei sicuro di voler procedere alla cancellazione dell'iscritto?", "ATTENZIONE", MessageBoxButton.YesNo);
                // Only an explicit No stops here; Yes goes on to the deletes.
                if (result == MessageBoxResult.No) return;

                // This delete must run before the Iscrizioni row is removed, because its subquery
                // finds idIscrizioni through that row; in the opposite order the subquery would
                // match nothing and the link rows would remain.
                getbatterie = "delete from gestgaredb.iscrizioni_classifichespeciali " +
                    "where idIscrizioni = (select id from gestgaredb.Iscrizioni where  IDGARA=" + MainWindow.glo.idgara.ToString() +
                    " and Progressivo = " + lProgressivo.Content?.ToString() + " and Reiscrizione = '" + _SqlTesto(tReiscrizione.Text) + "')";

                MainWindow._controller.EseguiQueryGenerica(getbatterie);


                getbatterie = "delete from Iscrizioni where  IDGARA=" + MainWindow.glo.idgara.ToString() +
                    " and Progressivo = " + lProgressivo.Content?.ToString() + " and Reiscrizione = '" + _SqlTesto(tReiscrizione.Text) + "'";

                bool retcode = MainWindow._controller.EseguiQueryGenerica(getbatterie);

                //cancello anche le eventuali posizioni rimaste sulle batterie
                getbatterie = "select BATTERIE_POSIZIONE.id " +
                    "from gestgaredb.BATTERIE, gestgaredb.BATTERIE_POSIZIONE " +
                    "where BATTERIE.idGara = " + MainWindow.glo.idgara.ToString() +
                    " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE_POSIZIONE.PROGRESSIVO=" + lProgressivo.Content?.ToString() +
                    " and BATTERIE_POSIZIONE.Reiscrizione = '" + _SqlTesto(tReiscrizione.Text) + "'";


                System.Data.DataTable dtbatteria = MainWindow._controller.EseguiQuery(getbatterie);
                if (dtbatteria.Rows.Count > 0)
                {
                    for (Int32 i = 0; i < dtbatteria.Rows.Count; i++)
                    {
                        getbatterie = "DELETE FROM BATTERIE_POSIZIONE WHERE ID = " + dtbatteria.Rows[i][0]?.ToString();
                        retcode = MainWindow._controller.EseguiQueryGenerica(getbatterie);
                    }

                }
                dtbatteria.Dispose();


                // The reload order puts the list and the team and draw-group combos in step with
                // the deletion before the form is cleared for a new entry.
                popolaiscritti();
                _01_caricaComboSquadre();
                _01_caricaComboGruppiSorteggio();
                _02_ClearIscritti();
                MessageBox.Show("Operazione eseguita");
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Iscrizioni", "_02_CancellaIscritto", ex.Message);
            }
        }

        /// <summary>
        /// Starts a new entry: clears the form and also unticks every special ranking, which
        /// _02_ClearIscritti alone leaves untouched.
        /// </summary>
        private void NuovoIscritto(object sender, RoutedEventArgs e)
        {
            _02_ClearIscritti();
            svuotaclaspe();
        }

        /// <summary>
        /// Looks up shooters whose Cognome_Nome begins with the typed text. With fewer than 3
        /// characters it returns at once, so the grid keeps whatever it showed before.
        /// </summary>
        private async void tCognome_Nome_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tCognome_Nome.Text.Length < 3) return;

            try
            {
                // For each shooter, Categoria and Qualifica come from the first tiratoririga row
                // for codice_specialita, and Regione comes from the first match through comuni and
                // province on the club's codiceistat; a LIMIT of 0,1 keeps each subselect to a
                // single value.
                string query = "select Cognome_Nome 'Tiratore', Tessera,DATE_FORMAT(Data_Nascita,'%d/%m/%Y') 'Data di Nascita', (select Categoria from quariza.tiratoririga b where a.Tessera = b.Tessera and Specialita = '" + codice_specialita + "' limit 0,1) 'Categoria', " +
                    "(select Qualifica from quariza.tiratoririga b where a.Tessera = b.Tessera and Specialita = '" + codice_specialita + "' limit 0,1) 'Qualifica' ," +
                    "a.Societa 'Codice Soc', b.ragionesociale 'Descrizione Soc', (select d.Regione from quariza.comuni c, quariza.province d where c.Provincia = d.codice and " +
                    "c.CodiceIstat = b.codiceistat limit 0,1) 'Regione', a.Anno, a.Sesso " +
                    "from quariza.tiratoritestata a, quariza.societa b where Cognome_Nome like '" + _SqlTesto(tCognome_Nome.Text) + "%' and a.Societa = b.codice order by Cognome_Nome";


                System.Data.DataTable objTable = MainWindow._controller.EseguiQuery(query);

                // The result is bound through its DefaultView; a null table leaves the grid
                // unchanged.
                if (objTable != null) { dgFiltroTiratori.ItemsSource = objTable.DefaultView; }

            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Iscrizioni", "tCognome_Nome_TextChanged", ex.Message);
            }
        }


        /// <summary>
        /// Saves the form as an entry. Each failed check shows a message and returns before
        /// anything is written. Only after every check passes is the one-row table built and sent
        /// to _controller._02C_ScriviIscrizioni, after which links, battery placement, printing and
        /// refreshes follow. Any exception is logged by the catch and the user sees no message.
        /// </summary>
        private void _02_ScriviIscrizioni(object sender, RoutedEventArgs e)
        {
            try
            {
                // A team name requires a team category; a category is always required.
                if (cSquadra.Text != "" && tCatSquadra.Text == "")
                {
                    MessageBox.Show("Indicare categoria squadra");
                    return;
                }
                if (cCategoria.Text == "")
                {
                    MessageBox.Show("Indicare la categoria");
                    return;
                }

                if (dtpDataNascita.Text == "")
                {
                    MessageBox.Show("Indicare la data di nascita");
                    return;
                }




                // In either team mode, a typed team also needs tDesCatSquadra filled.
                if (MainWindow.glo.squadreNonPrefissate == 1 | MainWindow.glo.squadrePrefissate == 1)
                {
                    if (tDesCatSquadra.Text == "" & cSquadra.Text.Trim() != "")
                    {
                        MessageBox.Show("Indicare categoria squadra valida");
                        return;
                    }
                }

                // CONTROLLO NUMERO COMPONENTI SQUADRA
                if (MainWindow.glo.squadrePrefissate == 1 & cSquadra.Text.Trim() != "")
                {
                    // The criterion is the number before the first '-' of the selected combo item.
                    // For example, "2 - x" gives cs = 2. No selection, or a non-numeric prefix,
                    // stops the save.
                    Int32 cs = 0;

                    xBool = cbCriterioSquadra.SelectedIndex >= 0 && Int32.TryParse(cbCriterioSquadra.Items[cbCriterioSquadra.SelectedIndex].ToString().Trim().Split('-')[0].ToString().Trim(), out cs);
                    if (!xBool)
                    {
                        MessageBox.Show("Prego indicare il criterio squadra");
                        return;
                    }

                    Int32 prg = 0;

                    // A parsable progressivo means an existing entry is being re-saved. Its stored
                    // row is read, and the team count is checked only if the team, team category
                    // or criterion changes, so an unchanged member is not counted against its own
                    // team.
                    if (Int32.TryParse(lProgressivo.Content.ToString(), out prg))
                    {
                        System.Data.DataTable dt = MainWindow._controller.EseguiQuery("Select * from gestgaredb.iscrizioni where " +
                            "Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Progressivo = " + lProgressivo.Content.ToString() +
                            " and Reiscrizione = '" + _SqlTesto(tReiscrizione.Text) + "'");

                        //verifica se non inserendo questo iscritto supero il massimo
                        if (dt.Rows.Count == 0 || !string.Equals(dt.Rows[0]["Squadra"].ToString().Trim(), cSquadra.Text.Trim(), StringComparison.OrdinalIgnoreCase)
                            || !string.Equals(dt.Rows[0]["Cat_Squadra"].ToString().Trim(), tCatSquadra.Text.Trim(), StringComparison.OrdinalIgnoreCase)
                            || Convert.ToString(dt.Rows[0]["Criteri_Squadra"]).Trim() != cs.ToString())
                        {
                            string getmaxsquadra = "SELECT COUNT(*) FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() +
                                " AND SQUADRA='" + _SqlTesto(cSquadra.Text) + "'  " +
                                " AND CAT_SQUADRA='" + _SqlTesto(tCatSquadra.Text) + "' AND CRITERI_SQUADRA=" + cs.ToString();

                            System.Data.DataTable dtgetmaxsquadra = MainWindow._controller.EseguiQuery(getmaxsquadra);
                            if (dtgetmaxsquadra.Rows.Count > 0)
                            {
                                // The count does not yet include this entry, hence >=. For
                                // example, with massimoCompBatteria = 4 and 4 members already
                                // stored, a fifth is refused.
                                if (Convert.ToInt32(dtgetmaxsquadra.Rows[0][0]) >= MainWindow.glo.massimoCompBatteria)
                                {
                                    MessageBox.Show("Il numero di componenti squadra " + cSquadra.Text.Trim() + "-" + tCatSquadra.Text + "-" + cs.ToString() + " ha superato il massimo");
                                    return;
                                }
                            }
                            dtgetmaxsquadra.Dispose();
                        }
                    }
                    else
                    {
                        //verifica se non inserendo questo iscritto supero il massimo
                        string getmaxsquadra = "SELECT COUNT(*) FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() +
                            " AND SQUADRA='" + _SqlTesto(cSquadra.Text) + "'  " +
                            " AND CAT_SQUADRA='" + _SqlTesto(tCatSquadra.Text) + "' AND CRITERI_SQUADRA=" + cs.ToString();

                        System.Data.DataTable dtgetmaxsquadra = MainWindow._controller.EseguiQuery(getmaxsquadra);
                        if (dtgetmaxsquadra.Rows.Count > 0)
                        {
                            if (Convert.ToInt32(dtgetmaxsquadra.Rows[0][0]) >= MainWindow.glo.massimoCompBatteria)
                            {
                                MessageBox.Show("Il numero di componenti squadra " + cSquadra.Text.Trim() + "-" + tCatSquadra.Text + "-" + cs.ToString() + " ha superato il massimo");
                                return;
                            }
                        }
                        dtgetmaxsquadra.Dispose();
                    }
                }
                //----  CONTROLLO MAXIMO GRUPPO SORTEGGIO  --------------

                Int32 maxsorteggio = 0;

                // The draw-group maximum is read from the lMaxGS label; text that does not parse,
                // or 0, disables the check.
                xBool = Int32.TryParse(lMaxGS.Content.ToString(), out maxsorteggio);
                Int32 prg2 = 0;
                xBool = Int32.TryParse(lProgressivo.Content.ToString(), out prg2);

                if (maxsorteggio > 0 & cGruppoSorteggio.Text.Trim().ToString() != "")
                {
                    //NB nel caso in inserimento si tiene conto anche del componente selezionato per la modifica previa
                    string getmaxsort = "Select Count(GruppoSorteggio) from gestgaredb.iscrizioni where idgara = " + MainWindow.glo.idgara.ToString() +
                        " AND GruppoSorteggio ='" + _SqlTesto(cGruppoSorteggio.Text.Trim().ToUpper()) + "' ";
                    // When re-saving, the entry's own row is excluded through "(...) = false". For
                    // example, with a maximum of 2 and a group holding one other member plus this
                    // entry, the count is 1, which is below 2, so the save goes on.
                    if (prg2 > 0) getmaxsort = getmaxsort + " AND (PROGRESSIVO=" + prg2.ToString() + " AND REISCRIZIONE='" + _SqlTesto(tReiscrizione.Text) + "')= false";

                    System.Data.DataTable dtgetmaxsort = MainWindow._controller.EseguiQuery(getmaxsort);
                    if (dtgetmaxsort.Rows.Count > 0)
                    {
                        if (Convert.ToInt32(dtgetmaxsort.Rows[0][0]) >= maxsorteggio)
                        {
                            MessageBox.Show("E' stato superato il numero massimo per componenti gruppo sorteggio");
                            return;
                        }
                    }
                }

                //----  FINE CONTROLLO MAXIMO GRUPPO SORTEGGIO  --------------



                string query = "Select CompetitionCode from gestgaredb.programma2 where Anno = '" + lAnno.Content?.ToString() + "' AND GARA='" + lGara.Content?.ToString() + "' and CompetitionCode <> '' and CompetitionCode is not null";
                // The category and qualification check runs only when the programme row for this
                // Anno and Gara has a non-empty CompetitionCode, and only when a registry row
                // exists for the card number and glo.specialita.
                System.Data.DataTable dt1 = MainWindow._controller.EseguiQuery(query);

                if (dt1.Rows.Count != 0)
                {
                    query = "SELECT * FROM quariza.tiratoritestata a, " +
                        "quariza.tiratoririga b where a.Tessera = b.Tessera and " +
                        "a.Tessera = '" + _SqlTesto(tTessera.Text) + "' and Specialita = '" + MainWindow.glo.specialita + "'";

                    System.Data.DataTable dt2 = MainWindow._controller.EseguiQuery(query);

                    if (dt2.Rows.Count > 0)
                    {
                        // Category must equal the stored value exactly (the stored value is
                        // trimmed); qualification is compared only when one is selected.
                        if (cCategoria.Text != dt2.Rows[0]["Categoria"].ToString().Trim() || (cQualifica.Text != dt2.Rows[0]["Qualifica"].ToString().Trim() && cQualifica.Text != ""))
                        {
                                MessageBox.Show("Categoria e/o Qualifica diverse da quelle memorizzate nel SIF. Impossibile proseguire. Dati registrati nel SIF: " +
                                    "Categoria: " + dt2.Rows[0]["Categoria"]?.ToString() + " - Qualifica: " + dt2.Rows[0]["Qualifica"]?.ToString() +
                                    " , selezionati: " + cCategoria.Text + ", " + cQualifica.Text);
                                return;
                        }
                    }
                }

                Int32 progressivo;

                // An empty name ends the save silently, after all the checks have already run.
                if (tCognome_Nome.Text == "") return;
                xBool = Int32.TryParse(lProgressivo.Content.ToString(), out progressivo);
                // A new entry takes the highest Progressivo for this Anno and Gara plus one, or 1
                // when there are none. For example, if the highest is 17, the new entry gets 18.
                if (progressivo == 0)
                {
                    progressivo = 1;
                    System.Data.DataTable dt3 = MainWindow._controller.EseguiQuery("select progressivo from Iscrizioni where Anno = '" + lAnno.Content?.ToString() + "' AND GARA='" + lGara.Content?.ToString() + "' order by Progressivo desc limit 0,1 ");
                    if (dt3.Rows.Count > 0)
                    {
                        progressivo = Convert.ToInt32(dt3.Rows[0][0]) + 1;
                    }
                }

                // The single row is added before any column exists. Each column added later starts
                // as DBNull in that row, so columns left unassigned below, such as MatPom or
                // GruppoSorteggio, are sent as DBNull.
                DataTable p = new System.Data.DataTable();
                p.Rows.Add(new System.Object[0]);

                p.Columns.Add("IdGara", typeof(Int32));
                p.Rows[0]["IdGara"] = idProgramma;

                p.Columns.Add("Anno", typeof(Int32));
                // Label contents are converted to the Int32 column type on assignment; content
                // that cannot be converted throws and ends up in the catch.
                p.Rows[0]["Anno"] = lAnno.Content;

                p.Columns.Add("Gara", typeof(Int32));
                p.Rows[0]["Gara"] = lGara.Content;

                p.Columns.Add("Progressivo", typeof(Int32));
                p.Rows[0]["Progressivo"] = progressivo;

                p.Columns.Add("Reiscrizione", typeof(string));
                p.Rows[0]["Reiscrizione"] = tReiscrizione.Text;

                p.Columns.Add("Cognome_Nome", typeof(string));
                p.Rows[0]["Cognome_Nome"] = tCognome_Nome.Text;

                p.Columns.Add("Tessera", typeof(string));
                p.Rows[0]["Tessera"] = tTessera.Text;

                Int32 bibNumber;
                // A bib number that does not parse is stored as 0.
                xBool = Int32.TryParse(tbibNumber.Text, out bibNumber);
                p.Columns.Add("bibNumber", typeof(Int32));
                p.Rows[0]["bibNumber"] = bibNumber;

                p.Columns.Add("Codice_Regione_Tessera", typeof(string));
                p.Rows[0]["Codice_Regione_Tessera"] = tCodReg.Text;

                p.Columns.Add("Categoria", typeof(string));
                p.Rows[0]["Categoria"] = cCategoria.Text;

                p.Columns.Add("Qualifica", typeof(string));
                p.Rows[0]["Qualifica"] = cQualifica.Text;

                p.Columns.Add("Nazione", typeof(string));
                // Only the code before the first '-' is kept. For example, "AB - text" gives "AB".
                // Fucile, Cartucce and Status are split the same way.
                p.Rows[0]["Nazione"] = cCodNaz.Text.Split('-')[0].ToString().Trim();

                p.Columns.Add("Data_Nascita", typeof(string));
                // SelectedDate must hold a value here. The earlier check only rejects empty text,
                // and a missing date throws into the catch.
                p.Rows[0]["Data_Nascita"] = dtpDataNascita.SelectedDate.Value.ToString("yyyy-MM-dd");

                p.Columns.Add("Sesso", typeof(string));
                p.Rows[0]["Sesso"] = cSesso.Text.ToString().Trim();

                p.Columns.Add("Societa", typeof(string));
                p.Rows[0]["Societa"] = tCodiceSocieta.Text;

                p.Columns.Add("Importo_Iscrizione", typeof(decimal));
                p.Columns.Add("Sconto_Soci", typeof(decimal));

                p.Columns.Add("Fucile", typeof(string));
                p.Rows[0]["Fucile"] = cFucile.Text.Split('-')[0].ToString().Trim();

                p.Columns.Add("Cartucce", typeof(string));
                p.Rows[0]["Cartucce"] = cCartucce.Text.Split('-')[0].ToString().Trim();

                p.Columns.Add("Squadra", typeof(string));
                p.Rows[0]["Squadra"] = cSquadra.Text.ToString().Trim();

                p.Columns.Add("Cat_Squadra", typeof(string));
                p.Rows[0]["Cat_Squadra"] = tCatSquadra.Text.ToString().Trim();

                p.Columns.Add("Criteri_Squadra", typeof(int));
                // With no criterion selected, "0" is stored. The text before '-' is converted to
                // the int column on assignment.
                if (cbCriterioSquadra.SelectedIndex < 0)
                {
                    p.Rows[0]["Criteri_Squadra"] = "0";
                }
                else
                {
                    p.Rows[0]["Criteri_Squadra"] = cbCriterioSquadra.Items[cbCriterioSquadra.SelectedIndex].ToString().Trim().Split('-')[0].ToString().Trim();
                }
                //lasciare punto nelle virgole nei decimal
                xBool = decimal.TryParse(tIscrizione.Text, out decimal isc);
                // Amounts that do not parse are stored as 0, so an empty tScontoSoci gives
                // Sconto_Soci = 0.
                xBool = decimal.TryParse(tScontoSoci.Text, out decimal sconto);
                xBool = decimal.TryParse(tServizioCampo.Text, out decimal serv);
                p.Rows[0]["Importo_Iscrizione"] = isc;
                p.Rows[0]["Sconto_Soci"] = sconto;

                p.Columns.Add("Importo_Servizio_Campo", typeof(decimal));
                p.Rows[0]["Importo_Servizio_Campo"] = serv;

                xBool = decimal.TryParse(tCalibro.Text, out decimal calibro);
                p.Columns.Add("Calibro", typeof(decimal));
                p.Rows[0]["Calibro"] = calibro;

                p.Columns.Add("Giorni", typeof(int));
                p.Rows[0]["Giorni"] = giorniDiDifferenza;

                p.Columns.Add("MatPom", typeof(string));
                p.Columns.Add("GiornoIsc", typeof(int));
                p.Rows[0]["GiornoIsc"] = 0;
                // MatPom is written only when the option is enabled: "P" if rbPomeriggio is
                // checked, otherwise "M". GiornoIsc is 1 only when the second-day box is checked,
                // and 0 otherwise.
                if (MainWindow.glo.MatPom)
                {
                    if (rbPomeriggio.IsChecked == true) p.Rows[0]["MatPom"] = "P"; else p.Rows[0]["MatPom"] = "M";
                }
                if (MainWindow.glo.Isc_2Giorno)
                {
                    if (chIsc2g.IsChecked == true) p.Rows[0]["GiornoIsc"] = 1;
                }

                //valorizzazione esclusione sulle classifiche reintegro
                p.Columns.Add("EscludeReintegro", typeof(string));
                p.Rows[0]["EscludeReintegro"] = 0;
                // A checked box counts only while it is visible; a hidden but checked box leaves
                // 0.
                if (chEscludeReintegro.IsChecked == true && chEscludeReintegro.Visibility == Visibility.Visible) p.Rows[0]["EscludeReintegro"] = 1;

                Int32 status = 0;
                // A status text that does not parse is stored as 0.
                xBool = Int32.TryParse(cStatus.Text.Split('-')[0].Trim().ToString(), out status);
                p.Columns.Add("Status", typeof(Int32));
                p.Rows[0]["Status"] = status;

                //GRUPPO_SORTEGGIO

                Int32 maxGS = 0;

                xBool = Int32.TryParse(lMaxGS.Content.ToString(), out maxGS);

                p.Columns.Add("GruppoSorteggio", typeof(string));
                // The group is stored upper-cased, matching the upper-cased comparison in the
                // draw-group count; when maxGS is 0 it stays DBNull.
                if (maxGS > 0) p.Rows[0]["GruppoSorteggio"] = cGruppoSorteggio.Text.Trim().ToString().ToUpper();

                //FINE GRUPPO_SORTEGGIO

                p.Columns.Add("IndirizzoEmail", typeof(string));
                p.Rows[0]["IndirizzoEmail"] = tEmail.Text.ToString().Trim();

                // A false result stops everything that follows: the links are not rewritten,
                // nothing is printed and the form is not cleared.
                xBool = MainWindow._controller._02C_ScriviIscrizioni(p);
                if (!xBool)
                {
                    MessageBox.Show("Memorizzazione non andata a buon fine");
                    return;
                }

                // The entry's id is read back by Anno, Gara, Progressivo and Reiscrizione. Its
                // special-ranking links are then replaced wholesale: every existing link is
                // deleted, and one row is inserted for each selected ListaTipiGara item, using the
                // code before '-'.
                query = "Select id from gestgaredb.iscrizioni where " +
                    "Anno = " + lAnno.Content?.ToString() + " and Gara = " + lGara.Content?.ToString() + " and Progressivo = " + progressivo.ToString() +
                    " and Reiscrizione = '" + _SqlTesto(tReiscrizione.Text) + "'";
                System.Data.DataTable dtt = MainWindow._controller.EseguiQuery(query);
                if (dtt.Rows.Count > 0)
                {
                    query = "delete from gestgaredb.iscrizioni_classifichespeciali where idIscrizioni = " + dtt.Rows[0][0].ToString().Trim();
                    MainWindow._controller.EseguiQueryGenerica(query);

                    var itemsToAdd = ListaTipiGara.Where(x => x.IsSelected).ToList();
                    for (Int32 i = 0; i < itemsToAdd.Count; i++)
                    {
                        query = "insert into gestgaredb.iscrizioni_classifichespeciali values (" + dtt.Rows[0][0].ToString().Trim() + " , '" + _SqlTesto(itemsToAdd[i].Nome.Split('-')[0].Trim()) + "')";
                        MainWindow._controller.EseguiQueryGenerica(query);
                    }

                }

                string retString = "";
                Int32 numserie = 0;
                bool statinofatto = true;

                // Battery placement runs only when _02_ClearIscritti left canvasScorrere visible.
                // statinofatto defaults to true, so without placement the form and the selections
                // are cleared.
                if (canvasScorrere.Visibility == Visibility.Visible)
                {
                    statinofatto = _01_AggiornaBatteriaScorrere(progressivo, tReiscrizione.Text, ref retString, ref numserie);
                }

                if (retString != "")
                {
                    //messaggio di errore lo mostro nel _01_AggiornaBatteriaScorrere()
                }
                else
                {
                    // The statino is printed only when placement returned no error text and
                    // produced a series number above 0.
                    if (numserie > 0) _80_stampaStatino(numserie);
                }

                // Shows the progressivo just used, for example a newly computed 18. It is lost
                // again from lProgressivo if the form is cleared below, but kept in
                // lProgressivo_Last.
                lProgressivo.Content = progressivo;
                lProgressivo_Last.Content = progressivo;

                // With abilStaRicevute = 1 the user is asked before the receipt prints, with 2 it
                // prints without asking, and any other value prints nothing.
                if (MainWindow.glo.abilStaRicevute > 0)
                {
                    if (MainWindow.glo.abilStaRicevute == 1)
                    {
                        MessageBoxResult result = MessageBox.Show("Vuoi stampare la ricevuta iscrizione?", "STAMPA RICEVUTA ISCRIZIONE", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes) _81_stampaRicevutaIscrizioni(progressivo, tReiscrizione.Text);
                    }
                    if (MainWindow.glo.abilStaRicevute == 2) _81_stampaRicevutaIscrizioni(progressivo, tReiscrizione.Text);
                }

                // When importazione is set, the completion message is suppressed.
                if (!importazione) MessageBox.Show("Memorizzazione completata");


                // The special-ranking selections follow the same rule as the form: they are kept
                // when placement is incomplete.
                if (statinofatto) svuotaclaspe();
                popolaiscritti();
                _01_caricaComboSquadre();
                _01_caricaComboGruppiSorteggio();

                if (statinofatto) _02_ClearIscritti();  //solo se lo statino lo ha composto altrimeni lo lasci su per completare il posizionamento

                // progressivoreiscrizione goes back to 0, and MainWindow.aggiorna_iscritti is set
                // to 1 after every successful save.
                progressivoreiscrizione = 0;

                MainWindow.aggiorna_iscritti = 1;
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Iscrizioni", "_02_ScriviIscrizioni", ex.Message);
            }
        }
        //svuota le selezioni nella lista classifiche speciali
        private void svuotaclaspe()
        {
            for (Int32 i = 0; i < ListaTipiGara.Count; i++)
            {
                ListaTipiGara[i].IsSelected = false;
            }
            // The default view of cClassificheSpeciali's source is refreshed so that the cleared
            // IsSelected flags are redrawn.
            CollectionViewSource.GetDefaultView(cClassificheSpeciali.ItemsSource).Refresh();
        }

        //prepara un valore di testo da inserire tra apici nelle query (barre e apici preceduti da barra)
        private static string _SqlTesto(string valore)
        {
            // Backslashes are doubled before quotes are escaped. Reversing the order would double
            // the backslash just added to each quote. For example, "it's" becomes "it\'s", "a\b"
            // becomes "a\\b", and null becomes "".
            return (valore ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void tGara_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Only a tab whose Tag is "IscrittiMatPom" triggers work. It fills four frazionati lists,
        /// for M and P on days 1 and 2, and four summary grids, for M and P with GiornoIsc 0 and 1.
        /// Exceptions are logged.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tb = sender as TabControl;

            try
            {
                if (tb != null)
                {
                    TabItem item = tb.SelectedItem as TabItem;

                    if (item.Tag != null)
                    {
                        if (item.Tag.ToString() == "IscrittiMatPom")
                        {
                            popolaIscrittiFrazionati("M", 1);
                            popolaIscrittiFrazionati("P", 1);
                            popolaIscrittiFrazionati("P", 2);
                            popolaIscrittiFrazionati("M", 2);
                            conteggiaIscrittiMatPom("M", 0, dgRiepilogo1);
                            conteggiaIscrittiMatPom("P", 0, dgRiepilogo2);
                            conteggiaIscrittiMatPom("M", 1, dgRiepilogo3);
                            conteggiaIscrittiMatPom("P", 1, dgRiepilogo4);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Iscrizioni", "TabControl_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Counts draw groups by size for one MatPom and GiornoIsc pair of the current anno and
        /// gara. The inner query counts the members of each non-empty GruppoSorteggio
        /// (Abbinamenti), and the outer query counts how many groups have each size. For example,
        /// groups of 2, 2 and 3 give the rows (2, 2) and (3, 1).
        /// </summary>
        private void conteggiaIscrittiMatPom(string matmpom, int giorno, DataGrid dg)
        {
            string c = "SELECT\r\n                    Abbinamenti,\r\n                    COUNT(*) AS Gruppi\r\n                FROM (\r\n                    SELECT\r\n                        GiornoIsc,\r\n                        MatPom,\r\n                        GruppoSorteggio,\r\n                        COUNT(*) AS Abbinamenti\r\n                    FROM gestgaredb.iscrizioni\r\n                    WHERE anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + "\r\n                      AND GruppoSorteggio IS NOT NULL\r\n                      AND GruppoSorteggio <> ''\r\n                      and MatPom = '" + matmpom + "' and GiornoIsc = " + giorno.ToString() + "\r\n                    GROUP BY GiornoIsc, MatPom, GruppoSorteggio\r\n                ) t\r\n                GROUP BY Abbinamenti\r\n                ORDER BY Abbinamenti\r\n";

            System.Data.DataTable xdt = MainWindow._controller.EseguiQuery(c);


            dg.ItemsSource = xdt.DefaultView;
        }
        /// <summary>
        /// Acts only when the element under the mouse sits in a DataGridCell and exactly one row is
        /// selected. It takes the first two columns of that row, trimmed, as the name and card
        /// number for _01_LeggiTiratore.
        /// </summary>
        private void dgTiratori_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    DataGrid grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        DataRowView rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataRow row = rowView.Row;
                            string cognome = row.ItemArray[0].ToString().Trim();
                            string tessera = row.ItemArray[1].ToString().Trim();

                            _01_LeggiTiratore(cognome, tessera);
                        }
                    }
                }
            }
        }
        private void dgIscrittiFrazionati_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Toggles dgTiratori. A visible grid is hidden. Otherwise every entry for lAnno and lGara
        /// is loaded and shown in a green, repositioned grid; if there are none, a message is shown
        /// and the grid stays hidden.
        /// </summary>
        private void bListaIscritti_Click(object sender, RoutedEventArgs e)
        {
            if (dgTiratori.Visibility == Visibility.Visible)
            {
                dgTiratori.Visibility = Visibility.Hidden;
            }
            else
            {
                string query = "SELECT Progressivo 'Prog', Reiscrizione 'Rei', Cognome_Nome 'Tiratore', Categoria 'Cat', Qualifica 'Qua', " +
                    "Squadra 'Squadra', Cat_Squadra 'Cat.Sq.', Criteri_Squadra 'Criteri', GruppoSorteggio 'Gruppo per sorteggio', MatPom " +
                    "FROM ISCRIZIONI WHERE ANNO=" + lAnno.Content?.ToString() + " AND GARA=" + lGara.Content?.ToString();

                System.Data.DataTable dt = MainWindow._controller.EseguiQuery(query);

                if (dt.Rows.Count > 0)
                {
                    dgTiratori.ItemsSource = dt.DefaultView;
                    dgTiratori.Visibility = Visibility.Visible;
                    dgTiratori.Background = new SolidColorBrush(Colors.LightGreen);
                    dgTiratori.Margin = new Thickness(200, 20, 300, 0);
                    dgTiratori.BringIntoView();
                }
                else
                {
                    MessageBox.Show("Non ci sono iscritti");
                }
            }
        }

        /// <summary>
        /// Paints a row red with white text when its Anno column, trimmed, differs from the current
        /// four-digit year. Any exception while reading the column leaves the row with its default
        /// colours.
        /// </summary>
        private void dgTiratori_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataRowView rowView = e.Row.Item as DataRowView;
            try
            {
                if (rowView != null)
                {
                    string campo = rowView["Anno"]?.ToString().Trim();
                    if (campo != DateTime.Now.ToString("yyyy"))
                    {
                        e.Row.Background = System.Windows.Media.Brushes.Red;
                        e.Row.Foreground = System.Windows.Media.Brushes.White;
                    }
                }
            }
            catch
            {
            }
        }
        private void dgIscrittiFrazionati_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }
    }
}
