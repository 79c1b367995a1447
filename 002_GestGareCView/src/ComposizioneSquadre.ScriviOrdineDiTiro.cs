using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ComposizioneSquadre.xaml
    /// </summary>
    public partial class ComposizioneSquadre : Page
    {
        /// <summary>
        /// Fills the squad slots after position indice with the other entrants who share this
        /// entrant's draw group, ordered by name. Each slot gets the next bib number and is written
        /// through _01_ScriviImpegnoRiga. Nothing happens when the entrant has no draw group or is
        /// alone in it.
        /// </summary>
        private void _01_completaGruppoImpegno(int indice, int pro, string rei, int pettorale)
        {
            string sqlStatement;
            // Only string values go through EscapeSql. The numeric ids are ints, so ToString
            // cannot insert quotes.
            sqlStatement = "SELECT GRUPPOSORTEGGIO FROM GESTGAREDB.ISCRIZIONI "
                + "WHERE IDGARA=" + MainWindow.glo.idgara.ToString()
                + " AND PROGRESSIVO=" + pro.ToString() + " AND REISCRIZIONE='" + EscapeSql(rei)
                + "' AND GRUPPOSORTEGGIO<>'' AND GRUPPOSORTEGGIO IS NOT NULL";
            DataTable cDatTab = MainWindow._controller.EseguiQuery(sqlStatement);
            if (cDatTab.Rows.Count > 0)
            {
                string a1 = cDatTab.Rows[0][0].ToString().Trim();
                sqlStatement = "SELECT PROGRESSIVO, REISCRIZIONE, COGNOME_NOME, "
                    + "CATEGORIA, QUALIFICA, NAZIONE "
                    + "FROM GESTGAREDB.ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString()
                    + " AND GRUPPOSORTEGGIO='" + EscapeSql(a1)
                    + "' AND (PROGRESSIVO<>" + pro.ToString() + " OR REISCRIZIONE<>'" + EscapeSql(rei) + "') ORDER BY COGNOME_NOME";
                DataTable dDatTab = MainWindow._controller.EseguiQuery(sqlStatement);
                if (dDatTab.Rows.Count > 0)
                {
                    for (int i = 0; i < dDatTab.Rows.Count; i++)
                    {
                        // indice and pettorale are by-value copies. The caller's counters do not
                        // move, even though this loop fills the slots after the entrant.
                        indice++;
                        pettorale++;
                        // Stops at the last slot of the squad or at the first hidden slot. Group
                        // members beyond that point are not placed and no message is shown.
                        if (!(indice < MainWindow.glo.massimoCompBatteria)) return;
                        if (tNome[indice].Visibility == Visibility.Hidden) return;
                        tIscritto[indice].Text = dDatTab.Rows[i]["progressivo"].ToString();
                        tRei[indice].Text = dDatTab.Rows[i]["reiscrizione"].ToString();
                        tNome[indice].Text = dDatTab.Rows[i]["cognome_nome"].ToString();
                        lPettorale[indice].Content = pettorale.ToString();
                        lNazione[indice].Content = dDatTab.Rows[i]["nazione"].ToString();
                        lCat[indice].Content = dDatTab.Rows[i]["categoria"].ToString();
                        lQua[indice].Content = dDatTab.Rows[i]["qualifica"].ToString();
                        _01_ScriviImpegnoRiga(indice);
                    }
                }
            }
        }
        private void bRicerca_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int pro;
            xBool = int.TryParse(tSquadra.Text.ToString(), out pro);
            // A failed parse leaves pro at 0, so both an empty squad number and a non-numeric one
            // stop here.
            if (pro == 0)
            {
                MessageBox.Show("Numero Squadra Non Inserito");
                return;
            }
            // gloS1 becomes the name prefix filter used by popolaiscritti. It is reset first so an
            // empty slot name lists every entrant.
            gloS1 = "";
            int i = (int)b.Tag;
            gloS1 = tNome[i].Text.ToString().Trim();
            popolaiscritti();
            lPosRic.Content = (i + 1);
            tabcontrol.SelectedIndex = 5;
            // The tab is selected again after the current input has been handled, in case the
            // click's own processing changes the selection back.
            this.Dispatcher.BeginInvoke(
        new Action(() => tabcontrol.SelectedIndex = 5));
        }
        private void popolaiscritti()
        {
            try
            {
                string sqlSource = "SELECT Progressivo 'Progressivo', Reiscrizione 'Reiscrizione', Cognome_Nome 'Tiratore', Tessera, Nazione,  \r\n                Categoria , Qualifica, Squadra, Cat_Squadra 'Cat'  " +
                               "FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString();
                // The name filter is a prefix match: "ROS" finds "ROSSI MARIO". Backslashes and
                // quotes are escaped for the LIKE literal.
                if (gloS1 != "") sqlSource += " AND COGNOME_NOME LIKE '" + EscapeSql(gloS1) + "%' ";
                if (gloI1 > 0) sqlSource += " AND PROGRESSIVO=" + gloI1.ToString() + " ";
                if (MainWindow.glo.Isc_2Giorno)
                {
                    int g;
                    xBool = int.TryParse(cGiornoImpegno.Text, out g);
                    // The day field is 1-based and GIORNOISC is stored one lower. An unparsable
                    // day gives g=0 and GIORNOISC=-1, which the query receives as it stands.
                    sqlSource += " AND GIORNOISC=" + (g - 1).ToString();
                }
                sqlSource += " ORDER BY COGNOME_NOME";
                DataTable dDatTab = MainWindow._controller.EseguiQuery(sqlSource);
                // With no rows the grid keeps its previous source and colour, so an empty search
                // does not clear earlier results.
                if (dDatTab.Rows.Count > 0)
                {
                    dgTiratori.ItemsSource = dDatTab.DefaultView;
                    dgTiratori.Background = new SolidColorBrush(Colors.LightGreen);
                }
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "popolaiscritti", ex.Message);
            }
        }
        private void _04_SequenzaAutomatica(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                lMessaggioOTI.Content = "";
                int durata;
                int durataPrima;
                int giorno = 1;
                int id = 0;
                string input = "";
                string? ora = MainWindow._controller.CheckOra(tOraOT.Text);
                // The cleaned time is written back only when the last parse stored in xBool
                // succeeded. Because xBool is shared, this depends on whichever parse ran before.
                if (xBool & ora != "") tOraOT.Text = ora;
                if (ora == "")
                {
                    MessageBox.Show("Manca ora inizio");
                    tOraOT.Focus();
                    Mouse.OverrideCursor = null;
                    return;
                }
                // Today's date is used only so DateTime.TryParse can check the time. The result is
                // not stored; the hh:mm string in ora is what gets sent on.
                string dataOra = DateTime.Now.ToString("dd/MM/yyyy") + " " + ora + ":00.000";
                DateTime startTime = DateTime.Now;
                if (!DateTime.TryParse(dataOra, out startTime))
                {
                    MessageBox.Show("Data Inizio non Valida");
                    tOraOT.Focus();
                    Mouse.OverrideCursor = null;
                    return;
                }
                xBool = int.TryParse(tDurata.Text.ToString(), out durata);
                // A zero or non-numeric duration stops the run, although the message mentions the
                // squad number.
                if (durata == 0)
                {
                    MessageBox.Show("Numero Squadra Non Inserito");
                    Mouse.OverrideCursor = null;
                    return;
                }
                xBool = int.TryParse(tDurataPrima.Text.ToString(), out durataPrima);
                // When no first-series duration is given, it takes the normal duration and the box
                // is updated to show it.
                if (durataPrima == 0)
                {
                    durataPrima = durata;
                    tDurataPrima.Text = tDurata.Text;
                }
                _04_clearOrdTir();
                xBool = int.TryParse(cGiornoOT.Text.ToString(), out giorno);
                // controllo il sorteggio
                int sorteggio = 0;
                string sqlStatement = "SELECT SORTEGGIO FROM TRACKING WHERE IDGARA = " + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giorno.ToString();
                DataTable DatTab = MainWindow._controller.EseguiQuery(sqlStatement);
                // The day passes only when TRACKING has a row with SORTEGGIO other than zero. A
                // missing row counts as no draw.
                if (DatTab.Rows.Count > 0) sorteggio = Convert.ToInt32(DatTab.Rows[0][0]);
                if (sorteggio == 0)
                {
                    MessageBox.Show("Non è stato effettuato il Sorteggio per il giorno " + giorno.ToString());
                    Mouse.OverrideCursor = null;
                    return;
                }
                // fine sorteggio
                DataTable xDatTab = new DataTable();
                // The single parameter row is added before the columns. Each later Columns.Add
                // also extends that row, so the values can be set column by column.
                xDatTab.Rows.Add();
                xDatTab.Columns.Add("IdGara", typeof(int));
                xDatTab.Rows[0]["IdGara"] = System.Convert.ToInt32(lIdProgramma.Content);
                xDatTab.Columns.Add("Giorno", typeof(int));
                xDatTab.Rows[0]["Giorno"] = giorno;
                xDatTab.Columns.Add("N_Campi", typeof(int));
                xDatTab.Rows[0]["N_Campi"] = n_Campi;
                xDatTab.Columns.Add("Durata", typeof(int));
                xDatTab.Rows[0]["Durata"] = durata;
                string inv_2;
                inv_2 = "N";
                xDatTab.Columns.Add("MP", typeof(string));
                if (MainWindow.glo.MatPom)
                {
                    if (rbPomOti.IsChecked == true) xDatTab.Rows[0]["MP"] = "P";
                    else xDatTab.Rows[0]["MP"] = "M";
                }
                else
                {
                    xDatTab.Rows[0]["MP"] = "N";
                }
                xDatTab.Columns.Add("Isc2G", typeof(string));
                if (MainWindow.glo.Isc_2Giorno)
                {
                    if (ch2gOti.IsChecked == true) inv_2 = "1"; else inv_2 = "0";
                    // The day overrides the checkbox: day 1 always sends "0" and day 2 always
                    // sends "1", and the checkbox is set to match. Other days keep what the user
                    // ticked.
                    if (giorno == 1)
                    {
                        ch2gOti.IsChecked = false; inv_2 = "0";
                    }
                    if (giorno == 2)
                    {
                        ch2gOti.IsChecked = true; inv_2 = "1";
                    }
                }
                xDatTab.Rows[0]["Isc2g"] = inv_2;
                xDatTab.Columns.Add("PartGio", typeof(bool));
                xDatTab.Rows[0]["PartGio"] = MainWindow.glo.PartGio;
                xDatTab.Columns.Add("DurataPrima", typeof(int));
                xDatTab.Rows[0]["DurataPrima"] = durataPrima;
                xDatTab.Columns.Add("OraInizio", typeof(string));
                xDatTab.Rows[0]["OraInizio"] = ora;
                xDatTab.Columns.Add("SquadraPartenza", typeof(string));
                xDatTab.Rows[0]["SquadraPartenza"] = tSquadraPartenza.Text;
                xDatTab.Columns.Add("PettoralePartenza", typeof(string));
                int s;
                xDatTab.Columns.Add("SerieIniz", typeof(int));
                s = 1;
                if (giorno > 1)
                {
                    s = 1;
                    for (int i = 1; i < giorno; i++) s += MainWindow.glo.serieGiorno[i];
                }
                xDatTab.Rows[0]["SerieIniz"] = s;
                int y;
                y = 0;
                xBool = int.TryParse(tSquadraPartenza.Text, out y);
                int pettoraleN;
                pettoraleN = 1;
                // Bib numbers run on by whole squads: squad 3 with massimoCompBatteria=6 gives
                // (3-1)*6+1=13. An empty or non-numeric squad leaves y=0 and the bib at 1.
                if (y > 0) pettoraleN = ((y - 1) * MainWindow.glo.massimoCompBatteria) + 1;
                xDatTab.Rows[0]["PettoralePartenza"] = pettoraleN;
                DataTable dDatTab = new DataTable();
                // The first day, a missing starting squad or a two-day entry ("1") builds a fresh
                // sequence. Every other case reuses the earlier fields through _03C23_InvCampo,
                // which can return a message in input that stops the run.
                if (giorno == 1 | y == 0 | inv_2 == "1")
                {
                    xBool = MainWindow._controller._03C22_SequenzaAutomatica(xDatTab, ref dDatTab, ref id);
                }
                else
                {
                    xBool = MainWindow._controller._03C23_InvCampo(xDatTab, ref dDatTab, ref id, ref input);
                    if (input != "")
                    {
                        MessageBox.Show(input);
                        Mouse.OverrideCursor = null;
                        return;
                    }
                }
                Style style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                // Clearing the binding first makes the grid rebind even when the new table is
                // structurally equal. The Hidden/Visible toggle forces a redraw. The style built
                // just above is never attached.
                dgOti.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding());
                dgOti.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dDatTab });
                dgOti.Visibility = Visibility.Hidden;
                dgOti.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = null;
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_04_SequenzaAutomatica", ex.Message);
                Mouse.OverrideCursor = null;
            }
        }

        private void _04_clearOrdTir()
        {
        }
        private bool _04_ControllaSequenza(ref int ret)
        {
            ret = 1;
            int serie = 1;
            while (serie <= 8)
            {
                serie = serie + 1;
            }
            int campo = 1;
            while (campo <= n_Campi)
            {
                campo++;
            }
            ret = 0;
            return true;
        }
        private bool _04_ScriviOrdTir()
        {
            try
            {
                DataTable dt = new DataTable();
                int giorno = 0;
                int durata = 0;
                int durataPrima = 0;
                int sPartenza = 1;
                string sInv = "N";


                // controlli campi obbligatori
                xBool = int.TryParse(tGiornoOti.Text.ToString(), out giorno);
                // Only this method rejects an unparsable day outright. _04_PreparaOrdTir continues
                // and catches it through giorno<1.
                if (!xBool) return false;
                if (giorno < 1)
                {
                    MessageBox.Show("Giorno errato");
                    tGiornoOti.Focus();
                    return false;
                }
                // check formato ora
                string? ora = MainWindow._controller.CheckOra(tOraOT.Text);
                if (xBool & ora != "") tOraOT.Text = ora;
                if (ora == "")
                {
                    MessageBox.Show("Manca ora inizio");
                    tOraOT.Focus();
                    return false;
                }
                string dataOra = DateTime.Now.ToString("dd/MM/yyyy") + " " + ora + ":00.000";
                DateTime startTime = DateTime.Now;
                if (!DateTime.TryParse(dataOra, out startTime))
                {
                    MessageBox.Show("Ora Inizio non Valida");
                    tOraOT.Focus();
                    return false;
                }
                xBool = int.TryParse(tDurata.Text, out durata);
                if (durata < 1)
                {
                    MessageBox.Show("Durata non inserita");
                    tDurata.Focus();
                    return false;
                }
                xBool = int.TryParse(tDurataPrima.Text, out durataPrima);
                if (durataPrima < 1)
                {
                    tDurataPrima.Text = tDurata.Text;
                    durataPrima = durata;
                }
                sInv = "N";
                if (rbPrimaPerSerie.IsChecked == true) sInv = "S";
                sPartenza = 1;
                // A failed parse sets sPartenza to 0, so empty or non-numeric text ends up in the
                // "Impostare Squadra Partenza" branch.
                if (!int.TryParse(tSquadraPartenza.Text, out sPartenza))
                {
                }
                if (sPartenza == 0)
                {
                    MessageBox.Show("Impostare Squadra Partenza");
                    tSquadraPartenza.Focus();
                    return false;
                }
                // The grid is read back as displayed text, so edits made in dgOti are what get
                // saved, not dDatTab.
                dt = ConvertDataGridToDataTable(dgOti);
                DataTable xDatTab = new DataTable();
                xDatTab.Rows.Add();
                xDatTab.Columns.Add("IdGara", typeof(int));
                xDatTab.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                xDatTab.Columns.Add("Anno", typeof(int));
                xDatTab.Rows[0]["Anno"] = MainWindow.glo.anno;
                xDatTab.Columns.Add("Gara", typeof(int));
                xDatTab.Rows[0]["Gara"] = MainWindow.glo.gara;
                xDatTab.Columns.Add("Giorno", typeof(int));
                xDatTab.Rows[0]["Giorno"] = giorno;
                xDatTab.Columns.Add("N_Campi", typeof(int));
                xDatTab.Rows[0]["N_Campi"] = n_Campi;
                xDatTab.Columns.Add("SquadraPartenza", typeof(int));
                xDatTab.Rows[0]["SquadraPartenza"] = sPartenza;
                xDatTab.Columns.Add("Durata", typeof(int));
                xDatTab.Rows[0]["Durata"] = durata;
                xDatTab.Columns.Add("DurataPrima", typeof(int));
                xDatTab.Rows[0]["DurataPrima"] = durataPrima;
                xDatTab.Columns.Add("PrimaPerSerie", typeof(string));
                xDatTab.Rows[0]["PrimaPerSerie"] = sInv;
                xDatTab.Columns.Add("OraInizio", typeof(DateTime));
                xDatTab.Rows[0]["OraInizio"] = startTime;

                int s;
                xDatTab.Columns.Add("SerieIniz", typeof(int));
                s = 1;
                if (giorno > 1)
                {
                    // s starts at 1 and is not reset, so day 3 with serieGiorno[1]=4 and
                    // serieGiorno[2]=5 gives 1+4+5=10, the same as _04_SequenzaAutomatica
                    // computes for the same day.
                    for (int i = 1; i < giorno; i++) s += MainWindow.glo.serieGiorno[i];
                }
                xDatTab.Rows[0]["SerieIniz"] = s;

                xDatTab.Columns.Add("MatPom", typeof(string));
                if (MainWindow.glo.MatPom)
                {
                    if (rbPomOti.IsChecked == true) xDatTab.Rows[0]["MatPom"] = "P";
                    else xDatTab.Rows[0]["MatPom"] = "M";
                }
                else
                {
                    xDatTab.Rows[0]["MatPom"] = "N";
                }
                xDatTab.Columns.Add("Isc2G", typeof(string));
                if (MainWindow.glo.Isc_2Giorno)
                {
                    if (ch2gOti.IsChecked == true) xDatTab.Rows[0]["Isc2g"] = "1"; else xDatTab.Rows[0]["Isc2g"] = "0";
                }
                else
                {
                    xDatTab.Rows[0]["Isc2g"] = "N";
                }
                xDatTab.Columns.Add("PartGio", typeof(bool));
                xDatTab.Rows[0]["PartGio"] = MainWindow.glo.PartGio;
                // The TRACKING flag is set even when _03C45_ScriviOrdTir returns false, because
                // xBool is not checked here.
                xBool = MainWindow._controller._03C45_ScriviOrdTir(xDatTab, dt);
                string sqlStatement = "SELECT * FROM TRACKING WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giorno.ToString();
                DataTable DatTab = MainWindow._controller.EseguiQuery(sqlStatement);
                // Upsert by hand: the existing day row has only ORDINE_TIRO set. A new row starts
                // with composition and draw set to 0.
                if (DatTab.Rows.Count > 0)
                {
                    sqlStatement = "UPDATE TRACKING SET ORDINE_TIRO=1 WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giorno.ToString();
                    MainWindow._controller.EseguiQueryGenerica(sqlStatement);
                }
                else
                {
                    sqlStatement = "INSERT INTO TRACKING (ANNO, GARA, GIORNO, COMPOSIZIONE_SQUADRE, SORTEGGIO, ORDINE_TIRO, IDGARA) "
                  + "VALUES (" + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", " + giorno.ToString() + ", 0, 0, 1, "
                  + MainWindow.glo.idgara.ToString() + " )";
                    MainWindow._controller.EseguiQueryGenerica(sqlStatement);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_04_ScriviOrdTir", ex.Message);
                return false;
            }
        }
        private bool _04_PreparaOrdTir()
        {
            try
            {
                DataTable dt = new DataTable();
                int giorno = 0;
                int durata = 0;
                int durataPrima = 0;
                int sPartenza = 1;
                string sInv = "N";

                // controlli campi obbligatori
                xBool = int.TryParse(tGiornoOti.Text.ToString(), out giorno);
                if (giorno < 1)
                {
                    MessageBox.Show("Giorno errato");
                    tGiornoOti.Focus();
                    return false;
                }
                // check formato ora
                string? ora = MainWindow._controller.CheckOra(tOraOT.Text);
                if (xBool & ora != "") tOraOT.Text = ora;
                if (ora == "")
                {
                    MessageBox.Show("Manca ora inizio");
                    tOraOT.Focus();
                    return false;
                }
                string dataOra = DateTime.Now.ToString("dd/MM/yyyy") + " " + ora + ":00.000";
                DateTime startTime = DateTime.Now;
                if (!DateTime.TryParse(dataOra, out startTime))
                {
                    MessageBox.Show("Data Inizio non Valida");
                    tOraOT.Focus();
                    return false;
                }
                xBool = int.TryParse(tDurata.Text, out durata);
                if (durata < 1)
                {
                    MessageBox.Show("Durata non inserita");
                    tDurata.Focus();
                    return false;
                }
                xBool = int.TryParse(tDurataPrima.Text, out durataPrima);
                if (durataPrima < 1)
                {
                    tDurataPrima.Text = tDurata.Text;
                    durataPrima = durata;
                }
                sInv = "N";
                if (rbPrimaPerSerie.IsChecked == true) sInv = "S";
                sPartenza = 1;
                if (!int.TryParse(tSquadraPartenza.Text, out sPartenza))
                {
                }
                if (sPartenza == 0)
                {
                    MessageBox.Show("Impostare Squadra Partenza");
                    tSquadraPartenza.Focus();
                    return false;
                }
                dt = ConvertDataGridToDataTable(dgOti);
                // controlli campi obbligatori
                Mouse.OverrideCursor = Cursors.Wait;
                DataTable xDatTab = new DataTable();
                int squadraPartenza;
                squadraPartenza = 0;
                xBool = int.TryParse(tSquadraPartenza.Text, out squadraPartenza);
                // This second parse of the same box cannot be 0 here, since sPartenza==0 has
                // already returned. The fallback to 1 only matters if that check changes.
                if (squadraPartenza == 0) squadraPartenza = 1;     
                xDatTab.Rows.Add();
                xDatTab.Columns.Add("IdGara", typeof(int));
                xDatTab.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                xDatTab.Columns.Add("Anno", typeof(int));
                xDatTab.Rows[0]["Anno"] = MainWindow.glo.anno;
                xDatTab.Columns.Add("Gara", typeof(int));
                xDatTab.Rows[0]["Gara"] = MainWindow.glo.gara;
                xDatTab.Columns.Add("Giorno", typeof(int));
                xDatTab.Rows[0]["Giorno"] = giorno;
                xDatTab.Columns.Add("N_Campi", typeof(int));
                xDatTab.Rows[0]["N_Campi"] = n_Campi;
                xDatTab.Columns.Add("NumeroSerie", typeof(int));
                xDatTab.Rows[0]["NumeroSerie"] = MainWindow.glo.numeroSerie;
                xDatTab.Columns.Add("SquadraPartenza", typeof(int));
                xDatTab.Rows[0]["SquadraPartenza"] = squadraPartenza;
                xDatTab.Columns.Add("Durata", typeof(int));
                xDatTab.Rows[0]["Durata"] = durata;
                xDatTab.Columns.Add("DurataPrima", typeof(int));
                xDatTab.Rows[0]["DurataPrima"] = durataPrima;
                xDatTab.Columns.Add("PrimaPerSerie", typeof(string));
                xDatTab.Rows[0]["PrimaPerSerie"] = sInv;
                xDatTab.Columns.Add("OraInizio", typeof(DateTime));
                xDatTab.Rows[0]["OraInizio"] = startTime;
                xDatTab.Columns.Add("MP", typeof(string));
                if (MainWindow.glo.MatPom)
                {
                    if (rbPomOti.IsChecked == true) xDatTab.Rows[0]["MP"] = "P";
                    else xDatTab.Rows[0]["MP"] = "M";
                }
                else
                {
                    xDatTab.Rows[0]["MP"] = "N";
                }
                xDatTab.Columns.Add("Isc2G", typeof(string));
                if (MainWindow.glo.Isc_2Giorno)
                {
                    if (ch2gOti.IsChecked == true) xDatTab.Rows[0]["Isc2g"] = "1"; else xDatTab.Rows[0]["Isc2g"] = "0";
                }
                else
                {
                    xDatTab.Rows[0]["Isc2g"] = "N";
                }
                xDatTab.Columns.Add("PartGio", typeof(bool));
                xDatTab.Rows[0]["PartGio"] = MainWindow.glo.PartGio;
                DataTable dDatTab = new DataTable();
                string[] ss1 = new string[8];
                // otiRiga is passed by ref, so the controller can change the page's row counter.
                xBool = MainWindow._controller._03C41_PreparaOrdTir(xDatTab, dt, ref otiRiga, ref dDatTab);
                for (int i = 1; i < MainWindow.glo.numeroCampi; i++)
                {
                }
                Style style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                dgOti.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding());    
                dgOti.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dDatTab });
                dgOti.Visibility = Visibility.Hidden;
                dgOti.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = null;
                return true;
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_04_PreparaOrdTir", ex.Message);
                return false;
            }
        }

        private void _051_LeggiOrdineTiroManuale()
        {
        }



        /// <summary>
        /// Builds an all-string table from the visible cells, using the headers as column names.
        /// Non-TextBlock cells stay DBNull. With virtualization on, GetCellContent can return null
        /// for rows not yet generated, and those cells also stay empty. Duplicate headers make
        /// Columns.Add throw.
        /// </summary>
        private DataTable ConvertDataGridToDataTable(DataGrid dataGrid)
        {
            DataTable dataTable = new DataTable();

            // Add columns to the DataTable
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                dataTable.Columns.Add(column.Header.ToString());
            }

            // Add rows to the DataTable
            foreach (var item in dataGrid.Items)
            {
                DataRow dataRow = dataTable.NewRow();
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    DataGridColumn column = dataGrid.Columns[i];
                    FrameworkElement element = dataGrid.Columns[i].GetCellContent(item);

                    // You can customize the way you retrieve cell values based on the cell type  
                    if (element is TextBlock)
                    {
                        dataRow[i] = (element as TextBlock).Text;
                    }
                    // Handle other cell types as needed  
                }
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }
        private void ProcediOTI(object sender, RoutedEventArgs e)
        {
            xBool = _04_PreparaOrdTir();
            // The save button appears even when preparation failed and returned false.
            bMemorizzaOTI.Visibility = Visibility.Visible;
        }
        private void tOraOT_LostFocus(object sender, RoutedEventArgs e)
        {
            string? ora = MainWindow._controller.CheckOra(tOraOT.Text);
            if (xBool & ora != "") tOraOT.Text = ora;
        }
        private void dgOti_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void odt_json()
        {
            string sqlStatement = "SELECT Data_Inizio, Data_fine FROM gestgaredb.programma where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString();
            DataTable dt = MainWindow._controller.EseguiQuery(sqlStatement);
            if (dt.Rows.Count > 0)
            {
                DateTime start = Convert.ToDateTime(dt.Rows[0]["Data_Inizio"]);
                DateTime end = Convert.ToDateTime(dt.Rows[0]["Data_Fine"]);

                OdtApi data = new OdtApi
                {
                    competitionCode = MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString(),
                    so = new List<So>()
                };

                // Goes day by day through the programme dates inclusive. For each day only the
                // lowest series found in batterie goes out; days with no batteries are skipped.
                for (var day = start; day <= end; day = day.AddDays(1))
                {
                    string day1 = day.ToString("yyyy-MM-dd");
                    // "limit 0,1" is MySQL syntax, like the gestgaredb schema prefix.
                    sqlStatement = "select Serie from gestgaredb.batterie where Data = '" + day1 + "' and Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + "  order by serie limit 0,1";
                    DataTable serie = MainWindow._controller.EseguiQuery(sqlStatement);
                    if (serie.Rows.Count == 0)
                    {
                        continue;
                    }
                    sqlStatement = "select Data,CampoFisico,a.Squadra,Posizione,bibNumber,Cognome_Nome,Batteria, Tessera from " +
                    "gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c where " +
                    "a.id = b.idbatteria and b.progressivo = c.progressivo and b.reiscrizione = c.reiscrizione and " +
                    "a.anno = c.anno and a.gara = c.gara and Data = '" + day1 + "' and a.anno = " + MainWindow.glo.anno.ToString() + " and a.gara = " + MainWindow.glo.gara.ToString() + " and Serie = '" + serie.Rows[0][0]?.ToString() + "'";
                    List<So> so = new List<So>
                   {
                           new So
                           {
                               day = day1,
                                   detail = new List<Detail>()
                           }
                    };
                    DataTable da = MainWindow._controller.EseguiQuery(sqlStatement);
                    for (int k = 0; k < da.Rows.Count; k++)
                    {
                        so[0].detail.Add(new Detail
                        {
                            field = da.Rows[k][1].ToString()!.Trim(),
                            squad = da.Rows[k][2].ToString()!.Trim(),
                            post = da.Rows[k][3].ToString()!.Trim(),
                            bibNumber = da.Rows[k][4].ToString()!.Trim(),
                            code = da.Rows[k]["Tessera"].ToString()!.Trim(),
                            battery = "B" + da.Rows[k][6].ToString()!.Trim()
                        });
                    }
                    data.so.AddRange(so);
                }
                string json = MainWindow._controller.json_odt(data);
                MainWindow._controller.WriteToFileJson(json, MainWindow.glo.anno, MainWindow.glo.gara);
                // The JSON is replaced with delete-then-insert without a transaction. A failed
                // insert leaves no row for this competition.
                sqlStatement = "delete from gestgaredb.odt_json where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString();
                MainWindow._controller.EseguiQueryGenerica(sqlStatement);
                sqlStatement = "insert into gestgaredb.odt_json values (" + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", '" + MainWindow._controller.Safe(json) + "')";
                MainWindow._controller.EseguiQueryGenerica(sqlStatement);
            }
        }
        private void bMemorizzaOTI_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                int risultato = 0;
                int durata;
                int giorno = 1;
                lMessaggioOTI.Content = "Elaborazione in corso";
                lMessaggioOTI.Visibility = Visibility.Visible;

                // Controllo serie e campi 
                _04_ControllaSequenza(ref risultato);
                // _04_ControllaSequenza always sets risultato to 0 at present, so the save branch
                // always runs.
                if (risultato == 0)    // OK - Scrivo i tiri
                {
                    // When the save returns false the run stops here, before the success message,
                    // the display upload and the JSON export.
                    if (!_04_ScriviOrdTir())
                    {
                        lMessaggioOTI.Content = "";
                        Mouse.OverrideCursor = null;
                        return;
                    }
                    lMessaggioOTI.Content = "MEMORIZZAZIONE OK";
                    string ? a1 = "";
                    // invio batterie schermo video
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        // The batteries are sent to the display only for the "EP" unit. The
                        // message in a1 is not shown.
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaBatterieMultipull(MainWindow.glo.idgara, 0, 0,ref a1);
                    }
                    odt_json();
                }
                _00_VisualizzaStati();
                bMemorizzaOTI.Visibility = Visibility.Hidden;
                xBool = int.TryParse(cGiornoOT.Text, out giorno);
                rbMatOti.IsChecked = true;
                // The next starting squad is proposed for the day in cGiornoOT, which can differ
                // from tGiornoOti used for saving.
                tSquadraPartenza.Text = _04_CalcolaSquadraPartenza(giorno).ToString();
                tOraOT.Text = "";
                Mouse.OverrideCursor = null;
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "bMemorizzaOTI_Click", ex.Message);
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Returns the highest squad in BATTERIE plus one, or 1 when there are none. Squad values
        /// must be numeric text.
        /// </summary>
        private int _04_SquadraPertenzaTest()
        {
            int ss = 0;
            string sqlStatement = "SELECT SQUADRA FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " ORDER BY SQUADRA DESC";
            DataTable DatTab = MainWindow._controller.EseguiQuery(sqlStatement);
            if (DatTab.Rows.Count > 0) ss = System.Convert.ToInt32(DatTab.Rows[0][0].ToString());
            ss++;
            return ss;
        }
#if DOPPIONE // stesso metodo compilato in ComposizioneSquadre.LeggiOrdineDiTiro.cs
        /// <summary>
        /// Doubles backslashes before escaping quotes, as needed by MySQL-style string literals.
        /// Null becomes an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null) return "";
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
#endif
    }
}
