/*
 * Loads a squad's scores for one series from the database onto the results page, and builds new
 * squads to hand to the controller. Each read method first checks that the squad's previous
 * numeric series has scores. It then places every row by its Posizione field, either into the
 * per-position label arrays (lIsc, lRei, lNome, lPiattello and the rest) or into four parallel
 * DataTables bound to data grids. Each of the three squad-building methods fills a DataTable with
 * one row per shooter and passes it to _06C011_CreaSquadra. After a successful creation, each can
 * send the new batterie to the "EP" control unit and then refreshes the global batterie status.
 * The methods share the xBool and componentiBatteria fields and the MainWindow.glo settings; the
 * trophy shoot-off method also calls _01_LeggiRisultati on the squad it has just created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GestGareC_Controller;
using GestGareC_Model;
using System.Data;
using System.IO;


namespace GestGareC_View
{
public partial class Risultati : Page
{
    /// <summary>
    /// Fills the label arrays for the squad in tSquadra and the series in tSerie; position p goes
    /// to index p-1 of each array and to column p-1 of lPiattello. ret becomes 1 only when the
    /// previous-series check fails. It stays 0 when the squad is missing or zero (a silent return)
    /// and when the read succeeds.
    /// </summary>
    private void _01_LeggiRisultati(ref int ret)
    {
        int _squadra = 0;
        ret = 0;
        string _serie;
        string _buoni;
        string _piatti;
        string attivo = "";
        string flag;
        int posizione = 0;
        // TryParse leaves _squadra at 0 when it fails, so empty text, text that is not a number
        // and "0" all end here with no message and ret left at 0.
        xBool = Int32.TryParse(tSquadra.Text, out _squadra);
        if (_squadra == 0) return;

        lCopiaSquadra.Content = tSquadra.Text;

        _serie = tSerie.Text;
        int numeroBatterie = 0;
        // A series that is not a number, such as "T" or "X", parses to 0, so the previous-series
        // check runs only for numeric series of 2 or more. Example: series "3" requires series "2"
        // of the same squad to have at least one row where BUONI+ZERI is above zero.
        xBool = int.TryParse(_serie, out numeroBatterie);
        if (numeroBatterie > 1)
        {
            int trovate = 0;
            string _query = "SELECT BUONI, ZERI FROM BATTERIE, BATTERIE_POSIZIONE " +
                " WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() +
                " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA" +
                " AND BATTERIE.SQUADRA=" + _squadra.ToString() +
                " AND BATTERIE.SERIE='" + String.Format("{0}", (numeroBatterie-1).ToString()) + "'" +
                " AND (BUONI+ZERI)>0";
            DataTable _dtPrecedente = MainWindow._controller.EseguiQuery(_query);
            // One row with recorded hits or misses is enough to count the previous series as
            // scored.
            if (_dtPrecedente.Rows.Count > 0) trovate = 1;
            _dtPrecedente.Dispose();
            if (trovate == 0)
            {
                ret = 1;
                MessageBox.Show("Serie precedente non consuntivata");
                return;
            }
        }


        // The grid is cleared only after the check passes; a rejected read returns before any
        // control other than lCopiaSquadra is changed.
        _01_ClearRisultati();




        // Joins enrolments, batterie and positions for the current race, and doubles single quotes
        // in the series so the value stays inside its quoted literal. Rows come ordered by
        // progressive number, not by position, so each one is placed by its own Posizione.
        string _query1 = "SELECT * FROM ISCRIZIONI, BATTERIE, BATTERIE_POSIZIONE " +
            " WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() +
            " AND ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara.ToString() +
            " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA" +
            " AND BATTERIE_POSIZIONE.PROGRESSIVO=ISCRIZIONI.PROGRESSIVO" +
            " AND BATTERIE_POSIZIONE.REISCRIZIONE=ISCRIZIONI.REISCRIZIONE" +
            " AND BATTERIE.SQUADRA=" + _squadra.ToString() +
             " AND BATTERIE.SERIE='" + _serie.Replace("'", "''") + "'" +
            " ORDER BY BATTERIE_POSIZIONE.PROGRESSIVO";
        DataTable _dt = MainWindow._controller.EseguiQuery(_query1);
        if (_dt.Rows.Count > 0)
        {
            // The header fields are taken from the first row alone. Campo is stored as a number
            // and turned into display text by campoStri; the time is shown only when glo.sorteggio
            // is 1, and the trophy description only while tTrofeo is visible.
            tBatteria.Text = _dt.Rows[0]["Batteria"].ToString();
            tCampo.Text =  MainWindow._controller.campoStri(MainWindow.glo.idgara, Convert.ToInt32(_dt.Rows[0]["Campo"].ToString()));
            if (MainWindow.glo.sorteggio == 1) tOrario.Text = _dt.Rows[0]["Orario"].ToString();
            tGiorno.Text = _dt.Rows[0]["Giorno"].ToString();
            if (tTrofeo.Visibility == Visibility.Visible) tTrofeo.Text = _dt.Rows[0]["Descrizione"].ToString();
            for (int r = 0; r < _dt.Rows.Count; r++)
            {
                posizione = Convert.ToInt32(_dt.Rows[r]["Posizione"]);
                // Rows whose Posizione is 0 or less have no slot and are skipped.
                if (posizione > 0)
                {
                    lIsc[posizione - 1].Content = _dt.Rows[r]["Progressivo"].ToString();

                    lRei[posizione - 1].Content = _dt.Rows[r]["Reiscrizione"].ToString();

                    lNome[posizione - 1].Content = _dt.Rows[r]["Cognome_Nome"].ToString();

                    lPettorale[posizione - 1].Content = _dt.Rows[r]["Pettorale"].ToString();

                    // Piattelli1 holds one character per target; Piattelli2 holds the per-target
                    // flag that is read only when ShootingData is on.
                    _piatti = _dt.Rows[r]["Piattelli1"].ToString();
                    _buoni = _dt.Rows[r]["Piattelli2"].ToString();

                    // Padding both strings with spaces to piattelliSerie characters lets the loop
                    // index every target. A missing target becomes a space and falls into the
                    // white-background branch. Example: piattelliSerie 25 and "1101" gives 21
                    // trailing spaces. Characters beyond piattelliSerie are never read.
                    if (_piatti.Length < MainWindow.glo.piattelliSerie)
                    {
                        _piatti += glo.Space(MainWindow.glo.piattelliSerie - _piatti.Length);
                    }

                    if (_buoni.Length < MainWindow.glo.piattelliSerie)
                    {
                        _buoni += glo.Space(MainWindow.glo.piattelliSerie - _buoni.Length);
                    }

                    char[] _sisapepiatti = _piatti.ToCharArray();
                    char[] _sisapebuoni = _buoni.ToCharArray();

                    for (int i=0;i<MainWindow.glo.piattelliSerie;i++)
                    {
                        // With ShootingData the two strings combine per target. 1 with flag 1
                        // shows "1" on white; 0 with flag 1 shows "2" on yellow; flag 0 shows "0"
                        // in yellow on red, whatever the first string holds. Any other pair, such
                        // as two spaces, only sets the background and leaves the label's Content
                        // and Foreground as this method found them.
                        if (MainWindow.glo.ShootingData)
                        {
                            attivo = Convert.ToString(_sisapepiatti[i]);
                            flag = Convert.ToString(_sisapebuoni[i]);
                            if (attivo == "1" && flag == "1")
                            {
                                lPiattello[i, posizione - 1].Content = "1";
                                lPiattello[i, posizione - 1].Foreground = Brushes.Black;
                                lPiattello[i, posizione - 1].Background = Brushes.White;
                            }
                            else if (attivo == "0" && flag == "1")
                            {
                                lPiattello[i, posizione - 1].Content = "2";
                                lPiattello[i, posizione - 1].Foreground = Brushes.Black;
                                lPiattello[i, posizione - 1].Background = Brushes.Yellow;
                            }
                            else if (flag == "0")
                            {
                                lPiattello[i, posizione - 1].Content = "0";
                                lPiattello[i, posizione - 1].Foreground = Brushes.Yellow;
                                lPiattello[i, posizione - 1].Background = Brushes.Red;
                            }
                            else
                            {
                                lPiattello[i, posizione - 1].Background = Brushes.White;

                            }
                        }
                        else
                        {
                            // Without ShootingData the first string's character is shown as it is:
                            // "1" on white, "0" in yellow on red, and anything else only sets a
                            // white background.
                            attivo = Convert.ToString(_sisapepiatti[i]);
                            lPiattello[i, posizione - 1].Content = attivo;
                            if (attivo == "1")
                            {
                                lPiattello[i, posizione - 1].Foreground = Brushes.Black;
                                lPiattello[i, posizione - 1].Background = Brushes.White;
                            }
                            else if (attivo == "0")
                            {
                                lPiattello[i, posizione - 1].Foreground = Brushes.Yellow;
                                lPiattello[i, posizione - 1].Background = Brushes.Red;
                            }
                            else
                            {
                                lPiattello[i, posizione - 1].Background = Brushes.White;

                            }

                        }
                    }


                    // The Buoni total goes to the label as it is, while the text box shows it
                    // blank when it is "0"; _piatti is reused here only as scratch.
                    lTotale[posizione - 1].Content = _dt.Rows[r]["Buoni"].ToString();

                    _piatti = _dt.Rows[r]["Buoni"].ToString();
                    if (_piatti == "0") tTotBuoni[posizione - 1].Text = ""; else tTotBuoni[posizione - 1].Text = _piatti;
                }
 
            }
           
        }
       _dt.Dispose();
    }

    /// <summary>
    /// Performs the same read as _01_LeggiRisultati for the tab driven by tSquadraMab and
    /// tSerieMab, but fills four DataTables bound to data grids instead of label arrays. Unlike
    /// _01_LeggiRisultati, it shows a message when the squad number is missing or zero.
    /// </summary>
    private void _01_LeggiRisultatiMab(int ret)
    {
        int _squadra = 0;
        ret = 0;
        string _serie;
        string _piatti;
        int posizione = 0;
        string attivo;
        xBool = Int32.TryParse(tSquadraMab.Text, out _squadra);
        if (_squadra == 0)
        {
            ret = 1;
            MessageBox.Show("Squadra non inserita");
            return;
        }
         

        lCopiaSquadraMab.Content = tSquadraMab.Text;

        _serie = tSerieMab.Text;
        int numeroBatterie = 0;
        xBool = int.TryParse(_serie, out numeroBatterie);
        // This is the same previous-series check as in _01_LeggiRisultati: only a numeric series
        // of 2 or more needs series n-1 to have a row with BUONI+ZERI above zero.
        if (numeroBatterie > 1)
        {
            int trovate = 0;
            string _query = "SELECT BUONI, ZERI FROM BATTERIE, BATTERIE_POSIZIONE " +
                " WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() +
                " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA" +
                " AND BATTERIE.SQUADRA=" + _squadra.ToString() +
                " AND BATTERIE.SERIE='" + String.Format("{0}", (numeroBatterie - 1).ToString()) + "'" +
                " AND (BUONI+ZERI)>0";
            DataTable _dtPrecedente = MainWindow._controller.EseguiQuery(_query);
            if (_dtPrecedente.Rows.Count > 0) trovate = 1;
            _dtPrecedente.Dispose();
            if (trovate == 0)
            {
                ret = 1;
                MessageBox.Show("Serie precedente non consuntivata");
                return;
            }
        }




        // The four tables share the row index Posizione-1, so DGmabNomi, DGmabRis, DGmabTot and
        // DGTutti1 line up row by row.
        DataTable _dtNomi = new DataTable();
        DataTable _dtMissed = new DataTable();
        DataTable _dtTot = new DataTable();
        DataTable _dtOK = new DataTable();


        _dtNomi.Columns.Add("Pos");
        _dtNomi.Columns.Add("Pett");
        _dtNomi.Columns.Add("Nominativo");
        _dtNomi.Columns.Add("Pro");
        _dtNomi.Columns.Add("Rei");
        

        // There is one column per target, named "1" up to piattelliSerie, so target i is stored
        // under the column name i+1.
        for (int p=0;p< MainWindow.glo.piattelliSerie;p++)
        {
            _dtMissed.Columns.Add((p+1).ToString());
        }
        _dtTot.Columns.Add("Totale");
        _dtOK.Columns.Add("Tutti OK");

        // componentiBatteria sets the row count, so the Posizione values from the query must lie
        // between 1 and componentiBatteria.
        for (int i=0;i<componentiBatteria;i++)
        {
            _dtNomi.Rows.Add();
            _dtMissed.Rows.Add();
            _dtTot.Rows.Add();
            _dtOK.Rows.Add();
            // Every row's "Tutti OK" cell starts as " OK ", whatever data is read afterwards.
            _dtOK.Rows[i][0] = " OK ";

        }


        string _queryNomi = "SELECT * FROM ISCRIZIONI, BATTERIE, BATTERIE_POSIZIONE " +
            " WHERE BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() +
            " AND ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara.ToString() +                
            " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA" +
            " AND BATTERIE_POSIZIONE.PROGRESSIVO=ISCRIZIONI.PROGRESSIVO" +
            " AND BATTERIE_POSIZIONE.REISCRIZIONE=ISCRIZIONI.REISCRIZIONE"+
            " AND BATTERIE.SQUADRA=" + _squadra.ToString() +
             " AND BATTERIE.SERIE='" + _serie.Replace("'", "''") + "'" +
            " ORDER BY BATTERIE_POSIZIONE.PROGRESSIVO";
        DataTable _dtn = MainWindow._controller.EseguiQuery(_queryNomi);
        // The header is taken from the first row, as in _01_LeggiRisultati, but no trophy
        // description is shown on this tab.
        if (_dtn.Rows.Count > 0)
        {
            tCampoMab.Text = MainWindow._controller.campoStri(MainWindow.glo.idgara, Convert.ToInt32(_dtn.Rows[0]["Campo"].ToString()));
            if (MainWindow.glo.sorteggio == 1) tOrarioMab.Text = _dtn.Rows[0]["Orario"].ToString();
            tGiornoMab.Text = _dtn.Rows[0]["Giorno"].ToString();
            tBatteriaMab.Text = _dtn.Rows[0]["Batteria"].ToString();
            for (int r = 0; r < _dtn.Rows.Count; r++)
            {
                posizione = Convert.ToInt32(_dtn.Rows[r]["Posizione"]);
                if (posizione > 0)
                {
                    _dtNomi.Rows[posizione - 1]["Pos"] = posizione.ToString();
                    _dtNomi.Rows[posizione - 1]["Pro"] = _dtn.Rows[r]["Progressivo"].ToString();
                    _dtNomi.Rows[posizione - 1]["Rei"] = _dtn.Rows[r]["Reiscrizione"].ToString();
                    _dtNomi.Rows[posizione - 1]["Nominativo"] = _dtn.Rows[r]["Cognome_Nome"].ToString();
                    _dtNomi.Rows[posizione - 1]["Pett"] = _dtn.Rows[r]["Pettorale"].ToString();

                    // Only Piattelli1 is used here. Each character goes into its grid cell with no
                    // colouring, and the spaces from padding fill targets that are missing.
                    _piatti = _dtn.Rows[r]["Piattelli1"].ToString();


                    if (_piatti.Length < MainWindow.glo.piattelliSerie)
                    {
                        _piatti += glo.Space(MainWindow.glo.piattelliSerie - _piatti.Length);
                    }

                    char[] _sisapepiatti = _piatti.ToCharArray();
                    for (int i=0;i< MainWindow.glo.piattelliSerie;i++)
                    {
                        attivo = Convert.ToString(_sisapepiatti[i]);
                        _dtMissed.Rows[posizione - 1][(i + 1).ToString()] = attivo;
                        
                    }
                    _dtTot.Rows[posizione - 1]["Totale"] = _dtn.Rows[r]["Buoni"].ToString();

                }
            }
        }
        _dtn.Dispose();
        // The grids are bound even when the query finds no rows; they then show componentiBatteria
        // empty rows, each marked " OK ".
        DGmabNomi.ItemsSource = _dtNomi.DefaultView;
        DGmabRis.ItemsSource = _dtMissed.DefaultView;
        DGmabTot.ItemsSource = _dtTot.DefaultView;
        DGTutti1.ItemsSource = _dtOK.DefaultView;
        DGmabNomi.Visibility = Visibility.Visible;
        DGmabRis.Visibility = Visibility.Visible;
        DGmabTot.Visibility = Visibility.Visible;
        DGTutti1.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Builds a trophy shoot-off squad from the DGSOTrofei rows whose first column is "SI"; the
    /// second column holds the shooter's position in series T of squad tSquadraTrofeo. The squad is
    /// created in series "X" under tSquadraTrofeo's number. On success the page reloads that
    /// squad's series X and switches to tab index 1.
    /// </summary>
    private void _01_CreaSquadraShootOffTrofeo()
    {

        try
        {
            int squad = 0;
            int batteria = 0;
            int campo = 0;
            string _privante;


            // tSquadraSOTrofeo must be empty or not positive; a positive number there stops the
            // creation.
            xBool = int.TryParse(tSquadraSOTrofeo.Text.ToString(), out squad);
            if (squad > 0)
            {
                MessageBox.Show("Per creare la squadra il Numero Squadra Non deve essere Inserito");
                return;
            }



            // The field text from tCampo is converted by campoInt; unlike the team shoot-off, a
            // result of 0 is not rejected here.
            _privante = tCampo.Text.ToString().Trim();
            if (_privante == "")
            {
                MessageBox.Show("Campo non immesso");
                return;
            }

            campo = MainWindow._controller.campoInt(MainWindow.glo.idgara, _privante);
            // dt gets one row per shooter. The batteria-level columns are filled only on row 0;
            // rows added later carry only Progressivo and Reiscrizione.
            DataTable dt = new DataTable();
            dt.Rows.Add();
            dt.Columns.Add("IdGara", typeof(int));
            dt.Rows[0]["IdGara"] = MainWindow.glo.idgara;
            dt.Columns.Add("Anno", typeof(int));
            dt.Rows[0]["Anno"] = lAnno.Content;
            dt.Columns.Add("Gara", typeof(int));
            dt.Rows[0]["Gara"] = lGara.Content;
            dt.Columns.Add("Campo", typeof(string));
            dt.Rows[0]["Campo"] = campo;
            dt.Columns.Add("Giorno", typeof(int));
            dt.Rows[0]["Giorno"] = MainWindow.glo.giorno;
            // For series "T" the day becomes the last race day, giorniDiGara. The test reads
            // tSerie, the series shown on the results tab.
            if (tSerie.Text == "T") dt.Rows[0]["Giorno"] = MainWindow.glo.giorniDiGara;
            dt.Columns.Add("Gruppo", typeof(int));
            dt.Rows[0]["Gruppo"] = 0;
            dt.Columns.Add("Squadra", typeof(int));
            dt.Rows[0]["Squadra"] = tSquadraTrofeo.Text;
            dt.Columns.Add("Serie", typeof(string));
            dt.Rows[0]["Serie"] = "X";
            // The description is cleared unless the series shown is T, so Descrizione is empty in
            // every other case.
            if (tSerie.Text != "T") tTrofeo.Text = "";
            dt.Columns.Add("Orario", typeof(string));
            dt.Rows[0]["Orario"] = tOrario.Text;
            dt.Columns.Add("Descrizione", typeof(string));
            dt.Rows[0]["Descrizione"] = tTrofeo.Text;
            dt.Columns.Add("DataBatteria", typeof(string));

            // The count of ticked rows overwrites the shared componentiBatteria field, which
            // _01_CreaSquadra and _01_LeggiRisultatiMab also use as a row count.
            componentiBatteria = 0;
            for (int r = 0; r < DGSOTrofei.Items.Count; r++)
            {
                DataRowView dtr = (DataRowView)DGSOTrofei.Items[r];
                if (dtr.Row.ItemArray[0].ToString().Trim() == "SI")
                {
                    componentiBatteria++;
                }
            }


            dt.Rows[0]["DataBatteria"] = MainWindow.glo.dataFine.ToString("yyyy-MM-dd");
            dt.Columns.Add("NComponenti", typeof(int));
            dt.Rows[0]["NComponenti"] = componentiBatteria;
            dt.Columns.Add("NFasi", typeof(int));
            dt.Rows[0]["NFasi"] = 1;

            dt.Columns.Add("Progressivo", typeof(int));
            dt.Columns.Add("Reiscrizione", typeof(string));
            int squadraTrofeo = 0;
            xBool = int.TryParse(tSquadraTrofeo.Text, out squadraTrofeo);
            // indice counts ticked rows: the first uses row 0, which already exists, and each
            // later one adds a row. Example: if grid rows 0, 2 and 5 are ticked, they land in dt
            // rows 0, 1 and 2.
            int indice = 0;
            for (int i = 0; i < DGSOTrofei.Items.Count; i++)
            {

                DataRowView dtr = (DataRowView)DGSOTrofei.Items[i];
                if (dtr.Row.ItemArray[0].ToString().Trim() == "SI")
                {
                    if (indice > 0) dt.Rows.Add();
                    indice++;
                    int posi = 0;
                    xBool = int.TryParse(dtr.Row.ItemArray[1].ToString().Trim(), out posi);
                    // Each selected shooter is found by their position in series 'T' of squad
                    // tSquadraTrofeo. If the query finds no row, the squad is not created. An
                    // IOException is the only exception caught here.
                    string qry = "Select Progressivo, Reiscrizione" +
                        " from gestgaredb.batterie a, gestgaredb.batterie_posizione b" +
                        " where a.ID = b.IDBatteria" +
                        " and Anno = " + MainWindow.glo.anno.ToString() +
                        " and Gara = " + MainWindow.glo.gara.ToString() +
                        " and  Squadra = " + squadraTrofeo.ToString() +
                        " and Serie = 'T'" +
                        " and Posizione =  " + posi.ToString();
                    DataTable ist = MainWindow._controller.EseguiQuery(qry);
                    if (ist.Rows.Count == 0)
                    {
                        MessageBox.Show("Posizione " + posi.ToString() + " non presente nella serie T");
                        return;
                    }
                    // The trimmed progressive number is stored in the int column Progressivo, and
                    // the trimmed re-enrolment value is stored in Reiscrizione.
                    dt.Rows[indice - 1]["Progressivo"] = ist.Rows[0][0].ToString().Trim();
                    dt.Rows[indice - 1]["Reiscrizione"] = ist.Rows[0][1].ToString().Trim();
                }

            }


            // The requested squad number is tSquadraTrofeo. The values that squad and batteria
            // hold after the controller call are what get displayed.
            squad = Convert.ToInt32(tSquadraTrofeo.Text);
            xBool = MainWindow._controller._06C011_CreaSquadra(dt, ref squad, ref batteria);
            if (xBool)
            {
                tSquadra.Text = Convert.ToString(squad);
                tBatteria.Text = Convert.ToString(batteria);

                string messaggio = "";
                // When the control unit is active and the one in use is "EP", the field's batterie
                // are sent through multipull; messaggio is filled by that call but is not shown
                // here.
                if (MainWindow.glo.centralinaAttiva)
                {
                    if (MainWindow.glo.centralinaInUso == "EP")
                        multipull.inviaBatterieMultipull(MainWindow.glo.idgara, campo, 0, ref messaggio);

                }

                // The global batterie status is refreshed for the current day after every
                // successful creation.
                MainWindow._controller._02_AggiornaStatoBatterieGlobale(MainWindow.glo.idgara, MainWindow.glo.giorno);
                int ret = 0;
                // Controls are recalculated for "X" first. Then tSquadra and tSerie are set,
                // because _01_LeggiRisultati reads both of them to find the new squad.
                _01_ricalcolaControlli("X");
                tSquadra.Text = tSquadraTrofeo.Text.ToString();
                tSerie.Text = "X";
                _01_LeggiRisultati(ref ret);
                tab.SelectedIndex = 1;

            }


        }
        catch (IOException er)
        {
            MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_CreaSquadra", er.Message);
        }



    }

    /// <summary>
    /// Builds a team shoot-off squad from exactly eight slots in lspaSquIsc and lspaSquRei. The
    /// series comes from tSpaSerie, the time is set 15 minutes from now, and the description is
    /// fixed. The number of a successful creation goes to tSpaSquadra and lSpaBatteria.
    /// </summary>
    private void _01_CreaSquadraShootOffSquadre()
    {

        try
        {
            int squad = 0;
            int batteria = 0;
            int campo = 0;
            string _privante;


            xBool = int.TryParse(tSpaSquadra.Text.ToString(), out squad);
            if (squad > 0)
            {
                MessageBox.Show("Per creare la squadra il Numero Squadra Non deve essere Inserito");
                return;
            }



            _privante = tSpaCampo.Text.ToString().Trim();
            if (_privante == "")
            {
                MessageBox.Show("Campo non immesso");
                return;
            }

            campo = MainWindow._controller.campoInt(MainWindow.glo.idgara, _privante);
            // campoInt returns 0 when the text matches none of the configured fields, and that
            // case is rejected here.
            if (campo == 0)
            {
                MessageBox.Show("Campo non presente tra quelli impostati");
                return;

            }

            DataTable dt = new DataTable();
            dt.Rows.Add();
            dt.Columns.Add("IdGara", typeof(int));
            dt.Rows[0]["IdGara"] = MainWindow.glo.idgara;
            dt.Columns.Add("Anno", typeof(int));
            // Anno and Gara are taken from glo here, while the other two creation methods read
            // them from the lAnno and lGara labels.
            dt.Rows[0]["Anno"] = MainWindow.glo.anno;
            dt.Columns.Add("Gara", typeof(int));
            dt.Rows[0]["Gara"] = MainWindow.glo.gara;
            dt.Columns.Add("Campo", typeof(string));
            dt.Rows[0]["Campo"] = campo;
            dt.Columns.Add("Giorno", typeof(int));
            dt.Rows[0]["Giorno"] = MainWindow.glo.giorno;
            // The day switch tests tSerie, the results tab's series, rather than tSpaSerie.
            if (tSerie.Text == "T") dt.Rows[0]["Giorno"] = MainWindow.glo.giorniDiGara;
            dt.Columns.Add("Gruppo", typeof(int));
            dt.Rows[0]["Gruppo"] = 0;
            dt.Columns.Add("Squadra", typeof(int));
            // Squadra is the value parsed from tSpaSquadra, which is 0 or less after the check
            // above. The value that squad holds after the controller call is shown in tSpaSquadra.
            dt.Rows[0]["Squadra"] = squad;
            dt.Columns.Add("Serie", typeof(string));
            dt.Rows[0]["Serie"] = tSpaSerie.Text;
            dt.Columns.Add("Orario", typeof(string));
            // The time is "HH:mm" fifteen minutes from now. Example: at 10:50 it is "11:05", and
            // at 23:50 it wraps to "00:05".
            dt.Rows[0]["Orario"] = DateTime.Now.AddMinutes(15).ToString("HH:mm");
            dt.Columns.Add("Descrizione", typeof(string));
            dt.Rows[0]["Descrizione"] = "SHOOT-OFF TEAMS";
            dt.Columns.Add("DataBatteria", typeof(string));
            // The shared componentiBatteria field is set to 8 to match the eight slots filled
            // below.
            componentiBatteria = 8;
            dt.Rows[0]["DataBatteria"] = MainWindow.glo.dataFine.ToString("yyyy-MM-dd");
            dt.Columns.Add("NComponenti", typeof(int));
            dt.Rows[0]["NComponenti"] = componentiBatteria;
            dt.Columns.Add("NFasi", typeof(int));
            dt.Rows[0]["NFasi"] = 1;

            dt.Columns.Add("Progressivo", typeof(int));
            dt.Columns.Add("Reiscrizione", typeof(string));
            int ist = 0;

            // A slot whose label does not parse as a number gives Progressivo 0.
            for (int i=0; i<8; i++)
            {
                if (i > 0) dt.Rows.Add();
                xBool = int.TryParse(lspaSquIsc[i].Content.ToString(), out ist);

                dt.Rows[i]["Progressivo"] = ist;
                dt.Rows[i]["Reiscrizione"] = lspaSquRei[i].Content.ToString();
            }


            xBool = MainWindow._controller._06C011_CreaSquadra(dt, ref squad, ref batteria);
            if (xBool)
            {
                tSpaSquadra.Text = Convert.ToString(squad);
                lSpaBatteria.Content = Convert.ToString(batteria);

                string messaggio = "";
                if (MainWindow.glo.centralinaAttiva)
                {
                    if (MainWindow.glo.centralinaInUso == "EP")
                        multipull.inviaBatterieMultipull(MainWindow.glo.idgara, campo, 0, ref messaggio);

                }
                MainWindow._controller._02_AggiornaStatoBatterieGlobale(MainWindow.glo.idgara, MainWindow.glo.giorno);


            }


        }
        catch (IOException er)
        {
            MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_CreaSquadra", er.Message);
        }



    }

    /// <summary>
    /// Creates a regular squad from the first componentiBatteria entries of lIsc and lRei, in the
    /// series from tSerie; the squad number field must be empty or not positive. On success the new
    /// squad and batteria numbers are shown, the batterie may be sent to the "EP" unit, and the
    /// global status is refreshed.
    /// </summary>
    private void _01_CreaSquadra()
    {

        try
        {
            int squad = 0;
            int numballi = 0;
            int batteria = 0;
            int campo = 0;
            string _privante;


            xBool = int.TryParse(tSquadra.Text.ToString(), out squad);
            if (squad > 0)
            {
                MessageBox.Show("Per creare la squadra il Numero Squadra Non deve essere Inserito");
                return;
            }



            _privante = tCampo.Text.ToString().Trim();
            if (_privante == "")
            {
                MessageBox.Show("Campo non immesso");
                return;
            }

            campo = MainWindow._controller.campoInt(MainWindow.glo.idgara, _privante);


            DataTable dt = new DataTable();
            dt.Rows.Add();
            dt.Columns.Add("IdGara", typeof(int));
            dt.Rows[0]["IdGara"] = MainWindow.glo.idgara;
            dt.Columns.Add("Anno", typeof(int));
            dt.Rows[0]["Anno"] = lAnno.Content;
            dt.Columns.Add("Gara", typeof(int));
            dt.Rows[0]["Gara"] = lGara.Content;
            dt.Columns.Add("Campo", typeof(string));
            dt.Rows[0]["Campo"] = campo;
            dt.Columns.Add("Giorno", typeof(int));
            // When glo.scorrere is 1 the day is always 1; otherwise it is the current day, and
            // series T then overrides either with giorniDiGara.
            dt.Rows[0]["Giorno"] = MainWindow.glo.scorrere == 1 ? 1 : MainWindow.glo.giorno;
            if (tSerie.Text == "T") dt.Rows[0]["Giorno"] = MainWindow.glo.giorniDiGara;
            dt.Columns.Add("Gruppo", typeof(int));
            // Only series S and F carry MainWindow.grupposelezionato as their group; every other
            // series uses group 0.
            if (tSerie.Text == "S" || tSerie.Text == "F")
            {
                dt.Rows[0]["Gruppo"] = MainWindow.grupposelezionato;
            }
            else
            {
                dt.Rows[0]["Gruppo"] = 0;
            }
            dt.Columns.Add("Squadra", typeof(int));
            dt.Rows[0]["Squadra"] = squad;
            dt.Columns.Add("Serie", typeof(string));
            dt.Rows[0]["Serie"] = tSerie.Text;
            if (tSerie.Text != "T") tTrofeo.Text = "";
            dt.Columns.Add("Orario", typeof(string));
            dt.Rows[0]["Orario"] = tOrario.Text;
            dt.Columns.Add("Descrizione", typeof(string));
            dt.Rows[0]["Descrizione"] = tTrofeo.Text;
            dt.Columns.Add("DataBatteria", typeof(string));
            dt.Rows[0]["DataBatteria"] = MainWindow.glo.dataFine.ToString("yyyy-MM-dd");
            dt.Columns.Add("NComponenti", typeof(int));
            dt.Rows[0]["NComponenti"] = componentiBatteria;
            dt.Columns.Add("NFasi", typeof(int));
            dt.Rows[0]["NFasi"] = 1;

            dt.Columns.Add("Progressivo", typeof(int));
            dt.Columns.Add("Reiscrizione", typeof(string));
            // componentiBatteria must already be set and must not exceed the length of lIsc and
            // lRei. An empty or non-numeric lIsc label gives Progressivo 0.
            for (int i = 0; i < componentiBatteria; i++)
            {
                if (i > 0) dt.Rows.Add();
                numballi = 0;
                xBool = int.TryParse(lIsc[i].Content.ToString(), out numballi);
                
                dt.Rows[i]["Progressivo"] = numballi;
                // The label's Content object is stored directly in Reiscrizione, without a
                // ToString call.
                dt.Rows[i]["Reiscrizione"] = lRei[i].Content;
            }


            xBool = MainWindow._controller._06C011_CreaSquadra(dt, ref squad, ref batteria);
            if (xBool)
            {
                tSquadra.Text =  Convert.ToString(squad);
                tBatteria.Text = Convert.ToString(batteria);

                string messaggio="";
                if (MainWindow.glo.centralinaAttiva)
                {
                    if (MainWindow.glo.centralinaInUso =="EP")
                    multipull.inviaBatterieMultipull(MainWindow.glo.idgara, campo, 0, ref messaggio);

                }

                MainWindow._controller._02_AggiornaStatoBatterieGlobale(MainWindow.glo.idgara, MainWindow.glo.giorno);
            }
            

        }
        catch (IOException er)
        {
            MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_CreaSquadra", er.Message);
        } 


    }

    /// <summary>
    /// Reads an ISSF squad for the given step through _06C044_LeggiBatteriaISSF and places its rows
    /// in the second block of the label arrays, offset by MaxComponentiBatteria. Example: with
    /// MaxComponentiBatteria 6, Posizione 2 goes to index 7.
    /// </summary>
    private void _044_LeggiSquadraISSF(string step)
    {
        try
        {

            DataTable dt = new DataTable();


            int squad = 0;
            int posizione = 0;
            // Clearing happens before the squad check, so a missing or zero squad returns with the
            // ISSF area already cleared.
            _042_ClearISSF();

            int spaziNecessari = MaxComponentiBatteria;
            xBool = int.TryParse(tSquadraISSF.Text, out squad);
            if (squad == 0) return;
            string _piatti;
            string attivo;


            xBool = MainWindow._controller._06C044_LeggiBatteriaISSF(MainWindow.glo.idgara, squad, step, ref dt);
            // A null table from the controller ends the read with nothing displayed.
            if (dt == null) return;
            if (dt.Rows.Count > 0)
            {
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    xBool = Int32.TryParse(dt.Rows[r]["Posizione"].ToString(), out posizione);

                    lNome[spaziNecessari + posizione - 1].Content = dt.Rows[r]["Cognome_Nome"].ToString();

                    lIsc[spaziNecessari + posizione - 1].Content = dt.Rows[r]["Progressivo"].ToString();

                    lRei[spaziNecessari + posizione - 1].Content = dt.Rows[r]["Reiscrizione"].ToString();

                    _piatti = dt.Rows[r]["Piattelli1"].ToString();
                    // Targets are padded to piattelliSerie as in _01_LeggiRisultati. The colouring
                    // matches its branch without ShootingData, and Piattelli2 is not read.
                    if (_piatti.Length < MainWindow.glo.piattelliSerie)
                    {
                        _piatti += glo.Space(MainWindow.glo.piattelliSerie - _piatti.Length);
                    }


                    char[] _xpiatti = _piatti.ToCharArray();
                    for (int i = 0; i < MainWindow.glo.piattelliSerie; i++)
                    {
                        attivo = Convert.ToString(_xpiatti[i]);
                        lPiattello[i, spaziNecessari+ posizione - 1].Content = attivo;
                        if (attivo == "1")
                        {
                            lPiattello[i, spaziNecessari + posizione - 1].Foreground = Brushes.Black;
                            lPiattello[i, spaziNecessari + posizione - 1].Background = Brushes.White;
                        }
                        else if (attivo == "0")
                        {
                            lPiattello[i, spaziNecessari + posizione - 1].Foreground = Brushes.Yellow;
                            lPiattello[i, spaziNecessari + posizione - 1].Background = Brushes.Red;
                        }
                        else
                        {
                            lPiattello[i, spaziNecessari+ posizione - 1].Background = Brushes.White;

                        }

                    }


                    lTotale[spaziNecessari + posizione - 1].Content = dt.Rows[r]["Buoni"].ToString();

                    // Unlike _01_LeggiRisultati, the text box shows a total of "0" as it is
                    // instead of blank.
                    tTotBuoni[spaziNecessari + posizione - 1].Text = dt.Rows[r]["Buoni"].ToString();
                }

            }

        }
        catch (IOException er)
        {
            MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_044_LeggiSquadraISSF", er.Message);
        }
    }
}

}
