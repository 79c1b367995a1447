/*
 * Builds print jobs for the start list and for the score sheets ("statini") from the competition
 * database, and hands each job to an external print program. Each job is one stampetestata header
 * row plus numbered pipe-delimited text lines in stamperiga; the program is then started with a
 * Base64 argument that carries the header id. The start list also keeps a version history: it
 * rebuilds the same lines, compares them with the last saved version, raises the version number
 * when any line differs, and saves the lines again under a new version row. Year, competition,
 * print type and flags come from MainWindow.glo, and every query goes through
 * MainWindow._controller.
 */
using GestGareC_Controller;
using GestGareU;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Stampe.xaml
    /// </summary>
    public partial class Stampe : Page
    {
        /// <summary>
        /// Runs four phases in a fixed order: write block A (teams per time slot and field) and
        /// block B (shooters with per-series results) under a new print header, compare against the
        /// last saved version, save a new version with its lines, then launch the print program
        /// with both the header id and the version id.
        /// </summary>
        private void bStampaStartList_Click(object sender, RoutedEventArgs e)
        {
            // Captured here and passed unchanged as the fifth field of the print program's
            // argument.
            string tipodetart = MainWindow.glo.tipoStampa;

            // Groups the day's numeric-series heats by time slot. All three group_concat calls
            // sort by Campo, so position j in the Campo, Squadra and CampoFisico lists always
            // refers to the same heat. Example: two heats at one slot on fields 1 and 2 give Campo
            // "1|2", Squadra "5|7" and CampoFisico "F1|F2".
            string query = $@"select Orario, group_concat(Campo order by Campo separator '|') 'Campo' ,
            group_concat(Squadra order by Campo separator '|') 'Squadra' 
            , group_concat(CampoFisico order by Campo separator '|') 'CampoFisico'
            from gestgaredb.batterie where Anno = {MainWindow.glo.anno} and Gara =  {MainWindow.glo.gara} AND DATA = '{MainWindow._controller.Safe(this.cGiorno.Text)}' 
            and   Serie REGEXP '^[0-9]+$'
            group by Orario
            order by Orario";

            DataTable dt = MainWindow._controller.EseguiQuery(query);

            //Creo la Stampetestata che servirà per qualsiasi comunicazione ai driver

            query = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('StartList','StartListOris')";
            // The header id is read back as the highest id in the table. Every stamperiga line of
            // this job, and the print argument, use that id.
            MainWindow._controller.EseguiQueryGenerica(query);
            DataTable dtSTampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");


            // Block A is written only when the day has time slots; block B, the versioning and the
            // launch still run when it has none.
            if (dt.Rows.Count > 0)
            {
                DataTable stampa = new DataTable();
                //tabella di appoggio per ricavare i pdf da stampare
                query = $"Select CampoFisico from gestgaredb.batterie where anno = {MainWindow.glo.anno} and gara = {MainWindow.glo.gara} and Data = '{MainWindow._controller.Safe(this.cGiorno.Text)}' group by campofisico";
                // Each distinct physical field used on that day becomes one column after "Campo",
                // so the column set is the same for every time slot.
                DataTable tCampi = MainWindow._controller.EseguiQuery(query);

                string[] campi = dt.Rows[0][1].ToString().Trim().Split('|');



                stampa.Columns.Add("Campo");
                for (int i = 0; i < tCampi.Rows.Count; i++)
                {
                    // Trimmed here so that the lookup by name at the placement step, which also
                    // trims, finds the column.
                    stampa.Columns.Add(tCampi.Rows[i][0].ToString().Trim());
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string[] squadre = dt.Rows[i][2].ToString().Trim().Split('|');

                    string[] campiFisici = dt.Rows[i][3].ToString().Trim().Split('|');

                    DataRow r = stampa.NewRow();
                    r[0] = dt.Rows[i][0].ToString().Trim();
                    for (int j = 0; j < squadre.Length; j++)
                    {
                        // Places each team under the column named after its physical field. A
                        // field with no heat in this slot stays empty, which prints as an empty
                        // field. Example: CampoFisico "F2|F1" and Squadra "5|7" set F2=5 and F1=7.
                        r[campiFisici[j].Trim()] = squadre[j];
                    }
                    stampa.Rows.Add(r);
                }

                bool exit;

                for (int i = 0; i < stampa.Rows.Count; i++)
                {
                    string appo = MainWindow.glo.anno.ToString().Trim();
                    string appo2 = MainWindow.glo.gara.ToString().Trim();
                    // The "A" marker separates time-slot lines from the shooter lines marked "B".
                    // For a slot with teams 5 and 7 on two fields, the line ends "A|09:00|5|7|".
                    string appo3 = appo + "|" + appo2 + "|A|";

                    for (int j = 0; j < stampa.Columns.Count; j++)
                    {
                        appo3 = appo3 + stampa.Rows[i][j].ToString().Trim() + "|";
                    }
                    // Line numbers 0 to N-1 go to block A, where N is the number of time slots;
                    // block B continues from N.
                    query = @" insert into gestgaredb.stamperiga values (" + dtSTampetestata.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + EscapeSqlString(appo3) + "')";

                    exit = MainWindow._controller.EseguiQueryGenerica(query);
                }





            }



            // One row per shooter per team and position for the chosen day. The third column is
            // BibNumber or Pettorale depending on glo.bibNumber. Progressivo and Reiscrizione are
            // selected so that the per-shooter query below can find every position of that entry.
            query = $@"SELECT b.Squadra, c.Posizione,{(MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale")}, Cognome_Nome, Nazione, DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita',
                group_concat(c.Buoni order by b.Serie SEPARATOR  '|') 'Risultati' ,
                group_concat(b.Serie order by b.Serie SEPARATOR  '|') 'Serie' ,
                sum(c.Buoni) 'Totale', a.Progressivo, a.Reiscrizione
                FROM gestgaredb.iscrizioni a, gestgaredb.batterie b, gestgaredb.batterie_posizione  c
                where a.anno = {MainWindow.glo.anno} and a.gara = {MainWindow.glo.gara}
                and a.IdGara = b.IdGara and
                b.ID = c.IdBatteria and    b.Serie REGEXP '^[0-9]+$' and
                a.Progressivo = c.Progressivo and a.Reiscrizione = c.Reiscrizione and b.Data = '{MainWindow._controller.Safe(this.cGiorno.Text)}'
                group by b.Squadra, c.Posizione, {(MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale")}, Cognome_Nome, Nazione, Data_Nascita, a.Progressivo, a.Reiscrizione
                order by b.Squadra, c.Posizione";

            DataTable dt1 = MainWindow._controller.EseguiQuery(query);
            DataTable dt2 = new DataTable();

            // These six columns are filled by index from the first six query columns, so their
            // order must match the SELECT list.
            dt2.Columns.Add("Squadra");
            dt2.Columns.Add("Posizione");
            dt2.Columns.Add("Pettorale");
            dt2.Columns.Add("Tiratore");
            dt2.Columns.Add("Nazione");
            dt2.Columns.Add("Dt Nascita");

            // One column per series from 1 to maxserie, followed by Totale at index 6 + maxserie.
            for (int i = 1; i <= maxserie; i++)
            {
                dt2.Columns.Add("Serie " + i.ToString().Trim());
            }
            dt2.Columns.Add("Totale");

            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                DataRow r1 = dt2.NewRow();

                for (int j = 0; j < 6; j++)
                {
                    // Copies squad, position, bib, name, nation and birth date, already formatted
                    // dd/mm/yyyy by the query.
                    r1[j] = dt1.Rows[i][j].ToString().Trim();
                }

                //converto per ogni serie i singoli risultati
                string[] risultati = dt1.Rows[i]["Risultati"].ToString().Trim().Split('|');

                //per ogni singola serie devo trovare il bib e la posizione-- vediamo le Serie per la squadra


                query = $@"select * from batterie_posizione a, batterie b where a.idbatteria = b.id and b.anno = {MainWindow.glo.anno} and b.gara = {MainWindow.glo.gara} and 
                     b.Serie REGEXP '^[0-9]+$' and   a.Progressivo = {dt1.Rows[i]["Progressivo"].ToString().Trim()} and a.Reiscrizione = {dt1.Rows[i]["Reiscrizione"].ToString().Trim()}";
                // Finds every numeric-series position of this entry in the year and competition.
                // Unlike the outer query, this one is not limited to the chosen day.
                DataTable dt2aggiungi = MainWindow._controller.EseguiQuery(query);
                int x = 0;

                for (int j = 0; j < dt2aggiungi.Rows.Count; j++)
                {
                    // Series number n goes to column 5 + n, so series 1 lands in "Serie 1" at
                    // index 6. The column exists only for series 1 through maxserie.
                    r1[5 + Convert.ToInt32(dt2aggiungi.Rows[j]["Serie"].ToString().Trim())] = dt2aggiungi.Rows[j]["Buoni"].ToString().Trim();
                    int y;
                    // A Buoni value that does not parse is still printed, but it is not added to
                    // the total. Example: 23, 24 and an empty value give a total of 47.
                    bool a = Int32.TryParse(dt2aggiungi.Rows[j]["Buoni"].ToString().Trim(), out y);
                    if (a) x += y;
                }
                // The total is recomputed here from the per-series values instead of being taken
                // from the query's sum.
                r1[6 + maxserie] = x.ToString().Trim();
                dt2.Rows.Add(r1);
            }



            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                string appo = MainWindow.glo.anno.ToString().Trim();
                string appo2 = MainWindow.glo.gara.ToString().Trim();
                string appo3 = appo + "|" + appo2 + "|B|";

                for (int j = 0; j < dt2.Columns.Count; j++)
                {
                    appo3 = appo3 + dt2.Rows[i][j].ToString().Trim() + "|";
                }

                // Continues the numbering after block A: with 4 time slots, the first shooter line
                // is number 4.
                query = @" insert into gestgaredb.stamperiga values (" + dtSTampetestata.Rows[0][0].ToString().Trim() + " , " + (i + dt.Rows.Count).ToString() + " , '" + EscapeSqlString(appo3) + "')";
                bool exit3 = MainWindow._controller.EseguiQueryGenerica(query);
            }




            //====Versioning
            int versioneStartList = 0;
            // Verifico se esiste gia
            query = "select * from gestgaredb.versioningstampe where stampa = 'startlistmediterraneo' and anno = " + MainWindow.glo.anno + " and gara = " + MainWindow.glo.gara + " order by id desc limit 0,1";
            // Gets the most recent version row for this year and competition. The stored print
            // name is 'startlistmediterraneo' whatever glo.GiochiMediterraneo is set to.
            DataTable dtVerStamp = MainWindow._controller.EseguiQuery(query);

            // Stays empty unless a changed print asks the user for a note.
            string versioneNote = "";


            // Without a previous version the number stays 0 and no comparison or prompt takes
            // place.
            if (dtVerStamp.Rows.Count > 0)
            {
                versioneStartList = Convert.ToInt32(dtVerStamp.Rows[0]["Versione"].ToString().Trim());

                //Devo valutare se la stampa corrente è diversa dall'ultima
                bool ristampare = false;

                // Rebuilds block A for the comparison. Here the teams are placed by their position
                // in the Squadra list, starting at column 1, instead of by physical field name.
                // The save step below uses the same placement, so the stored text and the compared
                // text are built alike.
                if (dt.Rows.Count > 0)
                {
                    string[] campi1 = dt.Rows[0][1].ToString().Trim().Split('|');
                    DataTable stampa1 = new DataTable();
                    //tabella di appoggio per ricavare i pdf da stampare
                    query = $"Select CampoFisico from gestgaredb.batterie where anno = {MainWindow.glo.anno} and gara = {MainWindow.glo.gara} and Data = '{MainWindow._controller.Safe(this.cGiorno.Text)}' group by campofisico";
                    DataTable tCampi1 = MainWindow._controller.EseguiQuery(query);



                    stampa1.Columns.Add("Campo");
                    for (int i1 = 0; i1 < tCampi1.Rows.Count; i1++)
                    {
                        stampa1.Columns.Add(tCampi1.Rows[i1][0].ToString().Trim());
                    }

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string[] squadre = dt.Rows[i][2].ToString().Trim().Split('|');

                        DataRow r1 = stampa1.NewRow();
                        r1[0] = dt.Rows[i][0].ToString().Trim();
                        for (int j1 = 0; j1 < squadre.Length; j1++)
                        {
                            r1[j1 + 1] = squadre[j1];
                        }
                        stampa1.Rows.Add(r1);
                    }


                    //confronto adesso le stampe con quelle estratte

                    for (int i = 0; i < stampa1.Rows.Count; i++)
                    {
                        string appo1 = MainWindow.glo.anno.ToString().Trim();
                        string appo2 = MainWindow.glo.gara.ToString().Trim();
                        string appo3 = appo1 + "|" + appo2 + "|A|";

                        for (int j = 0; j < stampa1.Columns.Count; j++)
                        {
                            appo3 = appo3 + stampa1.Rows[i][j].ToString().Trim() + "|";
                        }

                        // Each rebuilt line must already exist word for word among the lines of
                        // the last version. The first line that is not found marks the print as
                        // changed and stops this loop.
                        query = $"select * from gestgaredb.versioningstamperiga where ID = {dtVerStamp.Rows[0]["ID"].ToString().Trim()} and Testo = '{MainWindow._controller.Safe(appo3)}'";
                        DataTable vero1 = MainWindow._controller.EseguiQuery(query);

                        if (vero1.Rows.Count == 0)
                        {
                            ristampare = true;
                            break;
                        }


                    }
                }




                // This shooter query has no Progressivo and Reiscrizione and is limited to the
                // chosen day; its results are placed by position, not by series number.
                query = $@"SELECT b.Squadra, c.Posizione,{(MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale")}, Cognome_Nome, Nazione, DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita',
                group_concat(c.Buoni order by b.Serie SEPARATOR  '|') 'Risultati' ,
                group_concat(b.Serie order by b.Serie SEPARATOR  '|') 'Serie' ,
                sum(c.Buoni) 'Totale'
                FROM gestgaredb.iscrizioni a, gestgaredb.batterie b, gestgaredb.batterie_posizione  c
                where a.anno = {MainWindow.glo.anno} and a.gara = {MainWindow.glo.gara}
                and a.IdGara = b.IdGara and    b.Serie REGEXP '^[0-9]+$' and
                b.ID = c.IdBatteria and
                a.Progressivo = c.Progressivo and a.Reiscrizione = c.Reiscrizione and b.Data = '{MainWindow._controller.Safe(this.cGiorno.Text)}'
                group by b.Squadra, c.Posizione, {(MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale")}, Cognome_Nome, Nazione, Data_Nascita
                order by b.Squadra, c.Posizione";

                dt1 = MainWindow._controller.EseguiQuery(query);
                dt2 = new DataTable();

                dt2.Columns.Add("Squadra");
                dt2.Columns.Add("Posizione");
                dt2.Columns.Add("Pettorale");
                dt2.Columns.Add("Tiratore");
                dt2.Columns.Add("Nazione");
                dt2.Columns.Add("Dt Nascita");

                for (int i1 = 1; i1 <= maxserie; i1++)
                {
                    dt2.Columns.Add("Serie " + i1.ToString().Trim());
                }
                dt2.Columns.Add("Totale");

                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    DataRow r1 = dt2.NewRow();

                    for (int j = 0; j < 6; j++)
                    {
                        r1[j] = dt1.Rows[i][j].ToString().Trim();
                    }

                    //converto per ogni serie i singoli risultati
                    string[] risultati = dt1.Rows[i]["Risultati"].ToString().Trim().Split('|');

                    // Not used by this loop; the total comes from the query's sum.
                    int x = 0;
                    for (int j = 0; j < risultati.Length; j++)
                    {
                        // The k-th concatenated result goes to column 6 + k, whatever its series
                        // number. Example: a shooter with only series 2 and 3 fills "Serie 1" and
                        // "Serie 2".
                        r1[6 + j] = risultati[j];
                    }
                    // Takes the total from SQL sum(c.Buoni), not from the values placed above.
                    r1[6 + maxserie] = dt1.Rows[i]["Totale"].ToString().Trim();
                    dt2.Rows.Add(r1);
                }

                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    string appo1 = MainWindow.glo.anno.ToString().Trim();
                    string appo2 = MainWindow.glo.gara.ToString().Trim();
                    string appo3 = appo1 + "|" + appo2 + "|B|";


                    for (int j = 0; j < dt2.Columns.Count; j++)
                    {
                        appo3 = appo3 + dt2.Rows[i][j].ToString().Trim() + "|";
                    }

                    // Uses the same exact-text check as block A; any missing B line marks the
                    // print as changed.
                    query = $"select * from gestgaredb.versioningstamperiga where ID = {dtVerStamp.Rows[0]["ID"].ToString().Trim()} and Testo = '{MainWindow._controller.Safe(appo3)}'";
                    DataTable vero1 = MainWindow._controller.EseguiQuery(query);
                    if (vero1.Rows.Count == 0)
                    {
                        ristampare = true;
                        break;
                    }


                }

                // Only a detected change raises the version number and asks for a note. ShowDialog
                // is modal, so the static InputBoxDialog.risultato can be read once the dialog
                // closes.
                if (ristampare)
                {
                    versioneStartList++;
                    InputBoxDialog i6 = new InputBoxDialog("Indicare Eventuali Note", "string");
                    i6.ShowDialog();
                    versioneNote = InputBoxDialog.risultato;
                }
            }


            // A new version row is inserted on every run. When nothing changed it repeats the
            // previous number, and when there was no previous version it starts at 0.
            query = $"insert into gestgaredb.versioningstampe (Anno, gara, stampa, dataora, versione, note) values ({MainWindow.glo.anno}, {MainWindow.glo.gara} , 'startlistmediterraneo', NOW(),{versioneStartList},'{MainWindow._controller.Safe(versioneNote)}')";
            bool exit4 = MainWindow._controller.EseguiQueryGenerica(query);
            // The new version's id is read back as the highest id and links every
            // versioningstamperiga line saved below.
            query = "select id from gestgaredb.versioningstampe order by id desc limit 0,1;";
            DataTable verstamp = MainWindow._controller.EseguiQuery(query);
            // Counts the block A lines saved, so that the block B line numbers follow them.
            int contarighe = 0;

            if (dt.Rows.Count > 0)
            {
                string[] campi2 = dt.Rows[0][1].ToString().Trim().Split('|');
                DataTable stampa2 = new DataTable();
                //tabella di appoggio per ricavare i pdf da stampare
                query = $"Select CampoFisico from gestgaredb.batterie where anno = {MainWindow.glo.anno} and gara = {MainWindow.glo.gara} and Data = '{MainWindow._controller.Safe(this.cGiorno.Text)}' group by campofisico";
                DataTable tCampi2 = MainWindow._controller.EseguiQuery(query);

                stampa2.Columns.Add("Campo");
                for (int i2 = 0; i2 < tCampi2.Rows.Count; i2++)
                {
                    stampa2.Columns.Add(tCampi2.Rows[i2][0].ToString().Trim());
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string[] squadre = dt.Rows[i][2].ToString().Trim().Split('|');

                    DataRow r2 = stampa2.NewRow();
                    r2[0] = dt.Rows[i][0].ToString().Trim();
                    for (int j2 = 0; j2 < squadre.Length; j2++)
                    {
                        // Positional placement, as in the comparison build, so the next run
                        // compares identical text.
                        r2[j2 + 1] = squadre[j2];
                    }
                    stampa2.Rows.Add(r2);
                }

                for (int i = 0; i < stampa2.Rows.Count; i++)
                {
                    string appo2 = MainWindow.glo.anno.ToString().Trim();
                    string appo3 = MainWindow.glo.gara.ToString().Trim();
                    string appo4 = appo2 + "|" + appo3 + "|A|";

                    for (int j = 0; j < stampa2.Columns.Count; j++)
                    {
                        appo4 = appo4 + stampa2.Rows[i][j].ToString().Trim() + "|";
                    }
                    contarighe++;

                    // Escaped with the controller's Safe, the same call the comparison queries use
                    // on this text.
                    query = @"insert into gestgaredb.versioningstamperiga values (" + verstamp.Rows[0][0].ToString().Trim() + ", " + i.ToString() + " , '" + MainWindow._controller.Safe(appo4) + "')";
                    MainWindow._controller.EseguiQueryGenerica(query);
                }





            }



            // Rebuilds block B exactly as the comparison did, so the stored lines match what a
            // later run will look for.
            query = $@"SELECT b.Squadra, c.Posizione,{(MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale")}, Cognome_Nome, Nazione, DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita',
                group_concat(c.Buoni order by b.Serie SEPARATOR  '|') 'Risultati' ,
                group_concat(b.Serie order by b.Serie SEPARATOR  '|') 'Serie' ,
                sum(c.Buoni) 'Totale'
                FROM gestgaredb.iscrizioni a, gestgaredb.batterie b, gestgaredb.batterie_posizione  c
                where a.anno = {MainWindow.glo.anno} and a.gara = {MainWindow.glo.gara}
                and a.IdGara = b.IdGara and
                b.ID = c.IdBatteria and    b.Serie REGEXP '^[0-9]+$' and
                a.Progressivo = c.Progressivo and a.Reiscrizione = c.Reiscrizione and b.Data = '{MainWindow._controller.Safe(this.cGiorno.Text)}'
                group by b.Squadra, c.Posizione, {(MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale")}, Cognome_Nome, Nazione, Data_Nascita
                order by b.Squadra, c.Posizione";

            dt1 = MainWindow._controller.EseguiQuery(query);
            dt2 = new DataTable();

            dt2.Columns.Add("Squadra");
            dt2.Columns.Add("Posizione");
            dt2.Columns.Add("Pettorale");
            dt2.Columns.Add("Tiratore");
            dt2.Columns.Add("Nazione");
            dt2.Columns.Add("Dt Nascita");

            for (int i = 1; i <= maxserie; i++)
            {
                dt2.Columns.Add("Serie " + i.ToString().Trim());
            }
            dt2.Columns.Add("Totale");

            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                DataRow r1 = dt2.NewRow();

                for (int j = 0; j < 6; j++)
                {
                    r1[j] = dt1.Rows[i][j].ToString().Trim();
                }

                //converto per ogni serie i singoli risultati
                string[] risultati = dt1.Rows[i]["Risultati"].ToString().Trim().Split('|');

                for (int j = 0; j < risultati.Length; j++)
                {
                    r1[6 + j] = risultati[j];
                }
                r1[6 + maxserie] = dt1.Rows[i]["Totale"].ToString().Trim();
                dt2.Rows.Add(r1);
            }



            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                string appo2 = MainWindow.glo.anno.ToString().Trim();
                string appo3 = MainWindow.glo.gara.ToString().Trim();
                string appo4 = appo2 + "|" + appo3 + "|B|";


                for (int j = 0; j < dt2.Columns.Count; j++)
                {
                    appo4 = appo4 + dt2.Rows[i][j].ToString().Trim() + "|";
                }

                // Numbering continues after the block A lines; with no time slots it starts at 0.
                query = @"insert into gestgaredb.versioningstamperiga values (" + verstamp.Rows[0][0].ToString().Trim() + ", " + (contarighe + i).ToString() + " , '" + MainWindow._controller.Safe(appo4) + "')";
                MainWindow._controller.EseguiQueryGenerica(query);

            }

            Process p = new Process();
            // The print program's path and the logo both come from the Generale section of
            // gestgarecstampe.ini.
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = path;
            //il nuovo parametro per la stampa è ID,descrizione
            byte[] appoBytes = Encoding.UTF8.GetBytes(dtSTampetestata.Rows[0][0].ToString().Trim() + "|" + (MainWindow.glo.GiochiMediterraneo ? "startlistmediterraneo" : "startlistoris") + "|" + logo + "||" + tipodetart + "|" + verstamp.Rows[0][0].ToString().Trim() + "|" + this.cGiorno.Text);
            p.StartInfo.Arguments = Convert.ToBase64String(appoBytes);
            p.Start();


            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Prints the score sheets for teams dasquadra through asquadra, optionally limited to one
        /// series, as a single "statino" job.
        /// </summary>
        private void estrai_statino_squadra(string dasquadra, string asquadra, string serie)
        {
            string tipodetart = MainWindow.glo.tipoStampa;
            int x;
            bool d = Int32.TryParse(dasquadra, out x);
            int y;
            bool a = Int32.TryParse(asquadra, out y);
            // Both bounds must parse as integers; otherwise the method returns before any header
            // is created.
            if (!d || !a)
            {
                MessageBox.Show("Numero squadre non valido");
                return;
            }


            //Creo la Stampetestata che servirà suuccessivamente per collegare la stampa e gestirla da dietro
            string query = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','statino')";
            // The header is inserted before the teams are checked, so a request that matches no
            // team still leaves a header with no lines.
            bool exit = MainWindow._controller.EseguiQueryGenerica(query);
            DataTable dtSTampetestata = MainWindow._controller.EseguiQuery("SELECT ID FROM GESTGAREDB.STAMPETESTATA ORDER BY id desc limit 0,1;");






            // A blank series is sent to the controller as "TUTTE".
            if (serie.Trim() == "") serie = "TUTTE";

            // The rows are read by column index: 0–7 are copied, 8 holds the per-shot string, 9
            // and 10 come after it, and 13 is added at the end.
            DataTable dt = MainWindow._controller._07_StatinoPerSquadra(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(dasquadra), Convert.ToInt32(asquadra), serie);


            string appo3 = "";
            string appo4 = "";
            // cont increases each time the pair of columns 3 and 4 changes between consecutive
            // rows. Rows sharing a pair must therefore be adjacent. Example: pairs (1,A), (1,A),
            // (1,B) give cont 1, 1, 2.
            int cont = 0;
            if (dt.Rows.Count == 0) MessageBox.Show("La squadra non esiste");
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][3].ToString().Trim() != appo3 || dt.Rows[i][4].ToString().Trim() != appo4)
                    {
                        cont++;
                        appo3 = dt.Rows[i][3].ToString().Trim();
                        appo4 = dt.Rows[i][4].ToString().Trim();
                    }
                    string appo = "";
                    appo = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                    for (int j = 0; j < 8; j++)
                    {
                        // Column 0 is cut to its first 10 characters, so its text needs at least
                        // 10 characters.
                        appo = appo + (j == 0 ? dt.Rows[i][j].ToString().Trim().Substring(0, 10) : dt.Rows[i][j].ToString().Trim()) + "|";
                    }
                    if (chIncludiRisultati.IsChecked == true)
                    {



                        // Each character of column 8 becomes its own field, padded with blank
                        // fields up to 25. Example: a 3-character value gives 3 fields plus 22 "
                        // |" fields. A value longer than 25 characters gets no padding.
                        for (int j = 0; j < dt.Rows[i][8].ToString().Trim().Length; j++)
                        {
                            appo = appo + dt.Rows[i][8].ToString().Trim().Substring(j, 1) + "|";
                        }
                        //fino a 25 devo aggiungere niente
                        for (int k = dt.Rows[i][8].ToString().Trim().Length; k < 25; k++)
                        {
                            appo = appo + " |";
                        }

                        appo = appo + dt.Rows[i][9].ToString().Trim() + "|";
                        // Then come column 9, column 10, an empty field, the group counter and
                        // column 13. Pipes are removed from column 13 so that it cannot add fields
                        // to the line.
                        appo = appo + dt.Rows[i][10].ToString().Trim() + "||" + cont.ToString().Trim() + "|" + dt.Rows[i][13].ToString().Trim().Replace("|", "") + "|";

                    }
                    else
                    {
                        // Without results, 25 blank fields plus the empty fields below keep the
                        // counter and column 13 at the same field positions as in the branch with
                        // results.
                        for (int k = 0; k < 25; k++)
                        {
                            appo += " |";
                        }

                        appo += "|";
                        appo = appo + "||" + cont.ToString().Trim() + "|" + dt.Rows[i][13].ToString().Trim().Replace("|", "") + "|";
                    }

                    // Lines are numbered from 0 in the order the controller returned the rows.
                    query = @" insert into gestgaredb.stamperiga values (" + dtSTampetestata.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + EscapeSqlString(appo) + "')";
                    exit = MainWindow._controller.EseguiQueryGenerica(query);
                }







                Process p = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = path;
                // The layout name depends on glo.GiochiMediterraneo. This argument has only four
                // fields, with no version id or day.
                var logoSquadre = MainWindow.glo.GiochiMediterraneo ? "statinomed" : "statino";
                byte[] appoBytes = Encoding.UTF8.GetBytes(dtSTampetestata.Rows[0][0].ToString().Trim() + "|" + logoSquadre + "|" + logo + "||" + tipodetart);
                p.StartInfo.Arguments = Convert.ToBase64String(appoBytes);
                p.Start();
                MessageBox.Show("Elaborazione completata");
            }
        }

        /// <summary>
        /// Passes the raw text of the range boxes and of the series box; validation happens inside.
        /// </summary>
        private void bStampaStatinoSquadra_Click(object sender, RoutedEventArgs e)
        {
            estrai_statino_squadra(this.cDaSquadra.Text, this.cASquadra.Text, this.cbSerieStatino.Text);
        }

        /// <summary>
        /// Prints score sheets for the fields ticked in dgCampiStatino, as one "statino" job.
        /// </summary>
        private void bStampaStatinoCampi_Click(object sender, RoutedEventArgs e)
        {
            string tiporisultati = MainWindow.glo.tipoStampa;

            //Verifico se esistono risultati coerenti
            string appocampi = "";
            foreach (Item temp in this.dgCampiStatino.Items)
            {

                if (temp.IsSelected)
                {
                    // Keeps the text before the first '-' of each ticked item, with each value
                    // followed by a pipe. Example: "3 - X" adds "3|".
                    appocampi = appocampi + temp.Description.Split('-')[0].ToString().Trim() + "|";
                }
            }

            // With nothing selected the user is told to select a field, and no header is created.
            if (appocampi == "") MessageBox.Show("Selezionare almeno un campo");
            else
            {

                //Creo la Stampetestata che servirà suuccessivamente per collegare la stampa e gestirla da dietro
                string query = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','statino')";
                bool exit = MainWindow._controller.EseguiQueryGenerica(query);
                DataTable dtSTampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");


                // The day filter is sent only when glo.scorrere is 0; otherwise an empty string is
                // passed.
                DataTable dt = MainWindow._controller._07_StatinoPerCampo(MainWindow.glo.anno, MainWindow.glo.gara, appocampi, MainWindow.glo.scorrere == 0 ? this.cGiornoStatini.Text : "");


                string appo3 = "";
                string appo4 = "";
                int cont = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Same group counter as for the team sheets; it relies on rows with equal
                    // columns 3 and 4 being adjacent.
                    if (dt.Rows[i][3].ToString().Trim() != appo3 || dt.Rows[i][4].ToString().Trim() != appo4)
                    {
                        cont++;
                        appo3 = dt.Rows[i][3].ToString().Trim();
                        appo4 = dt.Rows[i][4].ToString().Trim();
                    }
                    string appo = "";
                    appo = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                    for (int j = 0; j < 8; j++)
                    {
                        // As for the team sheets, column 0 is cut to its first 10 characters.
                        appo = appo + (j == 0 ? dt.Rows[i][j].ToString().Trim().Substring(0, 10) : dt.Rows[i][j].ToString().Trim()) + "|";
                    }

                    if (chIncludiRisultati.IsChecked == true)
                    {
                        for (int j = 0; j < dt.Rows[i][8].ToString().Trim().Length; j++)
                        {
                            appo = appo + dt.Rows[i][8].ToString().Trim().Substring(j, 1) + "|";
                        }
                        //fino a 25 devo aggiungere niente
                        for (int k = dt.Rows[i][8].ToString().Trim().Length; k < 25; k++)
                        {
                            appo = appo + " |";
                        }

                        appo = appo + dt.Rows[i][9].ToString().Trim() + "|";
                        // Same layout as the team sheet, except that the last field is left empty
                        // instead of carrying column 13.
                        appo = appo + dt.Rows[i][10].ToString().Trim() + "||" + cont.ToString().Trim() + "||";
                    }
                    else
                    {
                        for (int k = 0; k < 25; k++)
                        {
                            appo += " |";
                        }

                        appo += "|";
                        // The blank branch pads to the same field count as the branch with
                        // results.
                        appo = appo + "||" + cont.ToString().Trim() + "||";
                    }

                    query = @" insert into gestgaredb.stamperiga values (" + dtSTampetestata.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + EscapeSqlString(appo) + "')";
                    exit = MainWindow._controller.EseguiQueryGenerica(query);
                }


                Process p = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = path;

                var logoCampi = MainWindow.glo.GiochiMediterraneo ? "statinomed" : "statino";
                // Same four-field argument as the team sheet, with the print type taken from
                // glo.tipoStampa.
                byte[] appoBytes = Encoding.UTF8.GetBytes(dtSTampetestata.Rows[0][0].ToString().Trim() + "|" + logoCampi + "|" + logo + "||" + tiporisultati);
                p.StartInfo.Arguments = Convert.ToBase64String(appoBytes);
                p.Start();
                MessageBox.Show("Elaborazione completata");
            }
        }

        /// <summary>
        /// A double-click anywhere in a cell toggles the CheckBox in that cell and copies the new
        /// state into the bound Item. bStampaStatinoCampi_Click reads that IsSelected when it
        /// builds the field list.
        /// </summary>
        private void dgCampiStatino_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ottieni l'elemento su cui è stato fatto il double click
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Risali fino alla cella più vicina
            var cell = FindVisualParent<DataGridCell>(dep);
            // Clicks outside a cell, such as on headers or empty space, are ignored.
            if (cell != null && cell.Column != null)
            {
                // Ottieni il CheckBox all’interno della cella (se presente)
                CheckBox checkBox = FindVisualChild<CheckBox>(cell);
                // Cells without a CheckBox are left unchanged.
                if (checkBox == null) return;


                // Inverti lo stato del CheckBox (toggle)
                checkBox.IsChecked = !checkBox.IsChecked;


                // Aggiorna la proprietà dell’oggetto item (se necessario)
                Item item = (Item)cell.DataContext;
                if (item != null)
                {
                    item.IsSelected = checkBox.IsChecked.Value;
                }
            }


        }

        /// <summary>
        /// Walks up the visual tree starting from the parent of obj, not obj itself, and returns
        /// the first ancestor of type T, or null when the root is reached.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// Depth-first search in child order that returns the first descendant of type T, checking
        /// each child before that child's own children; null when there is none.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T tChild)
                {
                    return tChild;
                }
                var descendant = FindVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal, turning null into an empty string.
        /// Backslashes are doubled first, so the backslash added before each quote is not doubled
        /// again. Example: O'Brien becomes O\'Brien.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            if (value == null) return "";
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
