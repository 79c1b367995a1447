/*
 * Adds handlers to the registrations page for bulk and single team registration, printing, lookups
 * and grid filling, all of which go through the shared MainWindow._controller for database access
 * and read or set the MainWindow.glo settings. The random generator builds SQL from the form
 * filters, picks clubs at random as teams and writes one-row DataTables through
 * _02C_ScriviIscrizioni. The team-sheet path inserts a header in stampetestata, reads back its id,
 * writes pipe-separated rows to stamperiga and then starts the external print program named in
 * gestgarecstampe.ini, passing Base64 UTF-8 arguments. The receipt path does the same launch with
 * counts returned by the controller. Every text value placed in a SQL literal goes through
 * sqlEscape.
 */
using GestGareC_Controller;
using GestGare25Utility;
using System;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

namespace GestGareC_View
{
    public partial class Iscrizioni : System.Windows.Controls.Page, GestGareC_Controller.Interface1
    {

        /// <summary>
        /// Creates random registrations for the current race, grouped into teams named after clubs.
        /// With modo 1, numero is the total to register and nsquadre is the team count; each team
        /// gets numero / nsquadre, and the last team gets whatever remains. With modo 2, nsquadre
        /// is read as shooters per team and the team count becomes numero / nsquadre. Example: modo
        /// 2, numero 25, nsquadre 5 gives 5 teams of 5. Example: modo 1, numero 20, nsquadre 3
        /// gives quotas of 6, 6 and then 20 - 12 = 8, if the first two teams fill up.
        /// </summary>
        private void _91_GeneraIscrittiCasualiSquadre(int modo, int numero, int nsquadre, int nazioni)
        {
            // The wait cursor is cleared again on every exit path below, including the early
            // returns and the catch block.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                // A team parameter of 0 falls back to 10. From here on mSquadre keeps that
                // original value: it is the per-team size in modo 2 and is recomputed per team in
                // modo 1.
                if (nsquadre == 0) nsquadre = 10;
                int mSquadre = nsquadre;
                // Integer division: numero 23 with 5 per team gives 4 teams, and the 3 left over
                // are not placed in any team.
                if (modo == 2)
                    nsquadre = numero / mSquadre; //NSquadre
                // This case is reached in modo 2 when numero is smaller than the team size, for
                // example 3 / 5 = 0.
                if (nsquadre == 0)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    System.Windows.MessageBox.Show("Numero di iscritti inferiore al numero di tiratori per squadra");
                    return;
                }

                // One slot per team. Each slot holds a distinct club name, and every team's
                // category is set to "A".
                string[] squadre = new string[nsquadre];
                string[] categorie = new string[nsquadre];
                string cSquadra = "";
                int progressivo = 0;
                string SQL = "";

                System.Data.DataTable tGara;
                System.Data.DataTable tSpecialita;
                System.Data.DataTable tCategorie;
                System.Data.DataTable tQual;
                System.Data.DataTable tConcorrentiExtra;
                System.Data.DataTable tTiratori;
                System.Data.DataTable tProgramma;


                if (chNazioni.IsChecked == true)
                {
                    //Prendo l'elenco delle nazioni non ammissibili in gara
                    tNaz = MainWindow._controller.EseguiQuery("SELECT CODICE FROM TABNAZIONI");
                }


                tGara = new System.Data.DataTable();
                tSpecialita = new System.Data.DataTable();
                tCategorie = new System.Data.DataTable();
                tQual = new System.Data.DataTable();
                tConcorrentiExtra = new System.Data.DataTable();
                tProgramma = new System.Data.DataTable();
                // LeggiGara fills the race tables through ref parameters. Below, only column 1 of
                // tCategorie and of tQual is read, to build the category and qualification
                // filters.
                bool xOk = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara,
                    ref tGara, ref tSpecialita, ref tCategorie, ref tQual, ref tConcorrentiExtra, ref tProgramma);

                tTiratori = MainWindow._controller.EseguiQuery(SQL);


                Random rnd = new System.Random();
                // The base query joins the shooter header and detail rows on Tessera, for the
                // page's current speciality. DATE_FORMAT returns the birth date as yyyy-mm-dd
                // text, and the column aliases are the names read from the rows further down.
                string selez = "SELECT  tiratoritestata.Cognome_Nome 'Tiratore', tiratoritestata.Tessera, tiratoritestata.Sesso, tiratoririga.CATEGORIA, tiratoririga.QUALIFICA,  DATE_FORMAT(tiratoritestata.Data_Nascita, '%Y-%m-%d') 'Data_Nascita', tiratoritestata.Societa FROM quariza.tiratoririga, quariza.tiratoriTESTATA WHERE tiratoririga.TESSERA = tiratoriTESTATA.TESSERA AND SPECIALITA = '" + sqlEscape(codice_specialita) + "' ";

                // A specific category in the test combo gives a single condition. Otherwise an OR
                // list of all the race's categories is built, for example " AND (CATEGORIA='A'  OR
                // CATEGORIA='B' ) ".
                if (cCategoria_Test.Text != "" & cCategoria_Test.Text != "TUTTE")
                {
                    selez += " AND CATEGORIA='" + sqlEscape(cCategoria_Test.Text) + "' ";
                }
                else
                {
                    selez += " AND (";
                    for (int i = 0; i < tCategorie.Rows.Count; i++)
                    {
                        selez += "CATEGORIA='" + sqlEscape(tCategorie.Rows[i][1]?.ToString()) + "' ";
                        if (i < tCategorie.Rows.Count - 1) selez += " OR "; else selez += ") ";
                    }
                }

                // A specific qualification gives a single condition. Otherwise the race's
                // qualifications are OR-ed, with an empty qualification also accepted, for example
                // "(QUALIFICA='Q1'  OR QUALIFICA='Q2'  OR QUALIFICA='') ". If the race has no
                // qualifications, no qualification filter is added.
                if (cQualifica_Test.Text != "" & cQualifica_Test.Text != "TUTTE")
                {
                    selez += " AND QUALIFICA='" + sqlEscape(cQualifica_Test.Text) + "' ";
                }
                else
                {
                    if (tQual.Rows.Count > 0)
                    {
                        selez += " AND (";
                        for (int i = 0; i < tQual.Rows.Count; i++)
                        {
                            selez += "QUALIFICA='" + sqlEscape(tQual.Rows[i][1]?.ToString()) + "' ";
                            if (i < tQual.Rows.Count - 1) selez += " OR "; else selez += " OR QUALIFICA='') ";
                        }

                    }
                }
                // This first run only checks that some shooter matches. selez is kept and is
                // narrowed per club further down.
                System.Data.DataTable xTiratori = MainWindow._controller.EseguiQuery(selez);
                if (xTiratori.Rows.Count == 0)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    System.Windows.MessageBox.Show("Non risultano tiratori con le caratteristiche richieste");
                    return;
                }

                //Scelgo da un minimo di 1 a un massimo di nSocietà diversificate
                int idx = 0;
                // cpSquadre counts the distinct clubs chosen so far, and it becomes the number of
                // teams actually built.
                int cpSquadre = 0;
                int cpVer = 0;
                string xSocieta = "";
                // Each draw picks a random matching shooter and takes that shooter's club, so
                // clubs with more shooters are more likely to be picked. If fewer distinct clubs
                // exist than teams requested, the 1000 draws run out and cpSquadre stays below
                // nsquadre.
                for (int soc = 0; soc < 1000; soc++)
                {
                    idx = rnd.Next(0, xTiratori.Rows.Count);
                    xSocieta = xTiratori.Rows[idx]["Societa"].ToString();
                    cpVer = 0;
                    for (int i = 0; i < cpSquadre; i++) if (squadre[i] == xSocieta) cpVer = 1;
                    if (cpVer == 0)
                    {
                        squadre[cpSquadre] = xSocieta;
                        categorie[cpSquadre] = "A";
                        cpSquadre++;
                        if (cpSquadre == nsquadre)
                        {
                            break;
                        }
                    }
                }



                //Leggo Ultimo Progressivo
                System.Data.DataTable tProgr = MainWindow._controller.EseguiQuery("select progressivo from Iscrizioni where IDGARA=" + MainWindow.glo.idgara.ToString() + " order by Progressivo desc");
                // The query is ordered by descending progressive, so row 0 holds the highest one.
                // New registrations continue from it, or start from 1 when the race has none.
                if (tProgr.Rows.Count > 0)
                {
                    progressivo = System.Convert.ToInt32(tProgr.Rows[0][0]);
                }



                // The running total across all teams. It sets the last team's remainder in modo 1
                // and is shown in the final message.
                int iscrtotal = 0;
                // Column 0 of the first team-criteria row for this year and race becomes
                // Criteri_Squadra on every new row; 1 is used when no row exists.
                System.Data.DataTable Tabella_Criteri_Squadre = MainWindow._controller.EseguiQuery("SELECT * FROM gestgaredb.criterisquadre where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " limit 0,1");

                for (int nsq = 0; nsq < cpSquadre; nsq++)
                {
                    int squadraIscritti = 0;
                    cSquadra = squadre[nsq];
                    // The quota is computed from nsquadre, not from cpSquadre. If fewer clubs were
                    // found, the last club built gets the remainder of numero.
                    if (modo == 1)
                    {
                        mSquadre = numero / nsquadre;
                        if (nsq == cpSquadre - 1) mSquadre = numero - iscrtotal;
                    }
                    // The same filters as before, restricted to the current team's club.
                    SQL = selez + " AND tiratoritestata.Societa='" + sqlEscape(cSquadra) + "'";
                    tTiratori = MainWindow._controller.EseguiQuery(SQL);
                    int iLoop = 0;
                    // The number of attempts equals the club's shooter count, and draws are random
                    // with replacement. A shooter already drawn is caught by the check below, so a
                    // team can end up with fewer than its quota.
                    for (int iscritti = 0; iscritti < tTiratori.Rows.Count; iscritti++)
                    {
                        idx = rnd.Next(0, tTiratori.Rows.Count);
                        //Prima di procedere verifico che non sia già iscritto
                        SQL = "SELECT * FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND TESSERA='" + sqlEscape(tTiratori.Rows[idx]["Tessera"]?.ToString()) + "'";
                        // A shooter counts as already registered if any row for this race has the
                        // same Tessera, including rows added earlier in this same run.
                        System.Data.DataTable tCheck = MainWindow._controller.EseguiQuery(SQL);
                        if (tCheck.Rows.Count == 0)
                        {
                            // The progressive and the total are raised before the write. Only
                            // squadraIscritti depends on the write succeeding.
                            progressivo += 1;
                            iscrtotal += 1;
                            // The single row is added first and the columns after it. Each value
                            // is set right after its column is created, and any column left unset
                            // holds DBNull.
                            System.Data.DataTable tRiga = new System.Data.DataTable();
                            tRiga.Rows.Add();
                            tRiga.Columns.Add("IdGara", typeof(System.Int32));
                            tRiga.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                            tRiga.Columns.Add("Anno", typeof(System.Int32));
                            tRiga.Rows[0]["Anno"] = MainWindow.glo.anno;
                            tRiga.Columns.Add("Gara", typeof(System.Int32));
                            tRiga.Rows[0]["Gara"] = MainWindow.glo.gara;
                            tRiga.Columns.Add("Progressivo", typeof(System.Int32));
                            tRiga.Rows[0]["Progressivo"] = progressivo;
                            tRiga.Columns.Add("Reiscrizione", typeof(System.String));
                            tRiga.Rows[0]["Reiscrizione"] = "0";
                            tRiga.Columns.Add("Cognome_Nome", typeof(System.String));
                            tRiga.Rows[0]["Cognome_Nome"] = tTiratori.Rows[idx]["Tiratore"];
                            tRiga.Columns.Add("Tessera", typeof(System.String));
                            tRiga.Rows[0]["Tessera"] = tTiratori.Rows[idx]["Tessera"];
                            tRiga.Columns.Add("bibNumber", typeof(System.Int32));
                            tRiga.Rows[0]["bibNumber"] = 0;
                            tRiga.Columns.Add("Codice_Regione_Tessera", typeof(System.String));
                            tRiga.Rows[0]["Codice_Regione_Tessera"] = "";
                            tRiga.Columns.Add("Categoria", typeof(System.String));
                            tRiga.Rows[0]["Categoria"] = tTiratori.Rows[idx]["Categoria"];
                            tRiga.Columns.Add("Qualifica", typeof(System.String));
                            // The qualification is copied only when the qualification combo has
                            // text; otherwise it is stored as empty.
                            if (cQualifica_Test.Text != "")
                                tRiga.Rows[0]["Qualifica"] = tTiratori.Rows[idx]["Qualifica"]; else tRiga.Rows[0]["Qualifica"] = "";
                            tRiga.Columns.Add("Nazione", typeof(System.String));
                            tRiga.Rows[0]["Nazione"] = "ITA";
                            tRiga.Columns.Add("Sesso", typeof(System.String));
                            tRiga.Rows[0]["Sesso"] = tTiratori.Rows[idx]["Sesso"];
                            tRiga.Columns.Add("Importo_Iscrizione", typeof(System.Decimal));
                            tRiga.Rows[0]["Importo_Iscrizione"] = 0;
                            tRiga.Columns.Add("Sconto_Soci", typeof(System.Decimal));
                            tRiga.Rows[0]["Sconto_Soci"] = 0;
                            tRiga.Columns.Add("Fucile", typeof(System.String));
                            tRiga.Rows[0]["Fucile"] = "";
                            tRiga.Columns.Add("Cartucce", typeof(System.String));
                            tRiga.Rows[0]["Cartucce"] = "";
                            tRiga.Columns.Add("Importo_Servizio_Campo", typeof(System.Decimal));
                            tRiga.Rows[0]["Importo_Servizio_Campo"] = 0;
                            tRiga.Columns.Add("Calibro", typeof(System.Decimal));
                            tRiga.Rows[0]["Calibro"] = 0;
                            tRiga.Columns.Add("Giorni", typeof(System.Int32));
                            // giorniDiDifferenza is a page field set outside this method.
                            tRiga.Rows[0]["Giorni"] = giorniDiDifferenza;
                            tRiga.Columns.Add("Data_Nascita", typeof(System.String));
                            // A blank birth date is stored as "1900-01-01"; otherwise the
                            // formatted date from the query is kept.
                            tRiga.Rows[0]["Data_Nascita"] = tTiratori.Rows[idx]["Data_Nascita"].ToString().Trim() == "" ? "1900-01-01" : tTiratori.Rows[idx]["Data_Nascita"];
                            tRiga.Columns.Add("Societa", typeof(System.String));
                            tRiga.Rows[0]["Societa"] = tTiratori.Rows[idx]["Societa"];
                            tRiga.Columns.Add("Squadra", typeof(System.String));
                            tRiga.Rows[0]["Squadra"] = cSquadra;
                            tRiga.Columns.Add("Cat_Squadra", typeof(System.String));
                            tRiga.Rows[0]["Cat_Squadra"] = categorie[nsq];
                            tRiga.Columns.Add("Criteri_Squadra", typeof(System.Int32));
                            tRiga.Rows[0]["Criteri_Squadra"] = (Tabella_Criteri_Squadre.Rows.Count == 0 ? 1 : System.Convert.ToInt32(Tabella_Criteri_Squadre.Rows[0][0].ToString().Trim()));
                            tRiga.Columns.Add("MatPom", typeof(System.String));
                            tRiga.Columns.Add("GiornoIsc", typeof(System.Int32));
                            tRiga.Rows[0]["GiornoIsc"] = 0;
                            tRiga.Columns.Add("GruppoSorteggio", typeof(System.String));
                            tRiga.Rows[0]["GruppoSorteggio"] = "";
                            // MatPom is written only when the race uses morning and afternoon
                            // sessions: "P" if the afternoon radio button is checked, otherwise
                            // "M". When the option is off, the column stays DBNull.
                            if (MainWindow.glo.MatPom)
                            {
                                if (rbPomeriggio.IsChecked == true) tRiga.Rows[0]["MatPom"] = "P"; else tRiga.Rows[0]["MatPom"] = "M";
                            }
                            // GiornoIsc becomes 1 only when second-day registration is enabled and
                            // its checkbox is ticked; otherwise it stays 0.
                            if (MainWindow.glo.Isc_2Giorno)
                            {
                                if (chIsc2g.IsChecked == true) tRiga.Rows[0]["GiornoIsc"] = 1;
                            }
                            tRiga.Columns.Add("EscludeReintegro", typeof(System.String));
                            tRiga.Rows[0]["EscludeReintegro"] = "0";
                            tRiga.Columns.Add("Status", typeof(System.Int32));
                            tRiga.Rows[0]["Status"] = 0;
                            tRiga.Columns.Add("IndirizzoEmail", typeof(System.String));
                            tRiga.Rows[0]["IndirizzoEmail"] = "";
                            xOk = MainWindow._controller._02C_ScriviIscrizioni(tRiga);
                            if (xOk) squadraIscritti++;
                            // Once the quota is reached, the code moves on to the next club.
                            if (squadraIscritti >= mSquadre)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Counts draws of shooters who are already registered. The enclosing
                            // loop is already limited to the club's row count, so this limit
                            // matters only for clubs with more than 1000 matching shooters.
                            iLoop++;
                            if (iLoop > 1000)
                            {
                                break; //Evito loop infinito
                            }
                        }
                        tCheck.Dispose();
                    }
                }


                // The registration list is reloaded, and aggiorna_iscritti tells other views to
                // refresh.
                popolaiscritti();
                MainWindow.aggiorna_iscritti = 1;
                System.Windows.Input.Mouse.OverrideCursor = null;
                // The count covers every attempted write, including writes the controller reported
                // as failed.
                System.Windows.MessageBox.Show("Operazione completata. In totale ci sono " + iscrtotal.ToString() + " iscritti");
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                // The error is logged through the controller and nothing is shown to the user.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Iscrizioni", "_91_GeneraIscrittiCasualiSquadre", ex.Message);
            }

        }


        /// <summary>
        /// Opens the import window modally; nothing on this page is refreshed when it closes.
        /// </summary>
        private void bImportaGestGare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ImportaIscrittiDaGestGare xImpIsc = new ImportaIscrittiDaGestGare();
            xImpIsc.ShowDialog();
        }

        /// <summary>
        /// Opens the team-situation window, in scrolling or grid form depending on glo.scorrere.
        /// The chosen team comes back in glo.gloS1 and the position in glo.gloS2.
        /// </summary>
        private void bSituazioneSquadre(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MainWindow.glo.scorrere == 1)
            {
                SitSquadreScorrere xSitSquadre = new SitSquadreScorrere();
                xSitSquadre.ShowDialog();
            }
            else
            {
                // daIscrizioni is set only for the grid variant, and it is reset below only when a
                // valid team and position come back.
                MainWindow.glo.daIscrizioni = true;
                SitSquadreGriglia xSitSquadre = new SitSquadreGriglia();
                xSitSquadre.ShowDialog();
            }

            //Al ritorno devo verificare che non sia stato scelto un valore anomalo
            int posiz = 0;
            int squadra = 0;
            // A string that cannot be parsed leaves 0, which fails the range check. Only positions
            // 1 to 6 are accepted.
            xBool = int.TryParse(MainWindow.glo.gloS2, out posiz);
            if (posiz < 1 | posiz > 6)
            {
                System.Windows.MessageBox.Show("Posizione non consentita");
            }
            else
            {
                xBool = int.TryParse(MainWindow.glo.gloS1, out squadra);
                if (squadra < 1)
                {
                    System.Windows.MessageBox.Show("Squadra non consentita");
                }
                else
                {
                    MainWindow.glo.daIscrizioni = false;
                    // The raw strings from the dialog are copied, not the parsed integers.
                    tNSquadra.Text = MainWindow.glo.gloS1;
                    tNPosizione.Text = MainWindow.glo.gloS2;
                }
            }

        }



        /// <summary>
        /// Closes the team whose number is in tNSquadra by passing a one-row table (programme id,
        /// day, team, speciality) to the controller. Depending on glo.iscrStatino it then prints
        /// the team sheet, and it looks for the next free scrolling position when the close
        /// succeeds.
        /// </summary>
        private void bChiudiSquadra(object sender, System.Windows.RoutedEventArgs e)
        {

            // The day is fixed at 1.
            int giorno = 1;
            int iSquadra = 0;
            bool numerico = int.TryParse(tNSquadra.Text, out iSquadra);

            // Covers both an empty entry and text that is not a number, because TryParse leaves 0.
            if (iSquadra == 0) return;

            System.Data.DataTable tagg = new System.Data.DataTable();
            tagg.Rows.Add();
            tagg.Columns.Add("IdGara", typeof(System.Int32));
            tagg.Rows[0]["IdGara"] = idProgramma;
            tagg.Columns.Add("Giorno", typeof(System.Int32));
            tagg.Rows[0]["Giorno"] = giorno;
            tagg.Columns.Add("Squadra", typeof(System.Int32));
            tagg.Rows[0]["Squadra"] = iSquadra;
            tagg.Columns.Add("Specialita", typeof(System.String));
            tagg.Rows[0]["Specialita"] = MainWindow.glo.specialita;
            numerico = MainWindow._controller._02C02_ChiudiSquadra(tagg);
            // The sheet is printed whether or not the close succeeded. numerico now holds the
            // result of the close, not the result of the parse.
            if (MainWindow.glo.iscrStatino > 0) _80_stampaStatino(iSquadra);
            if (numerico) _01_TrovaPosizioneLiberaScorrere();
        }


        /// <summary>
        /// Has the controller prepare the receipt rows for one registration, which returns how many
        /// rows it prepared and processed through the ref counters. The external print program runs
        /// only when at least one row was processed.
        /// </summary>
        private void _81_stampaRicevutaIscrizioni(int progressivo, string reiscrizione)
        {

            int iStmDaElaborare = 0;
            int iStmElaborate = 0;
            MainWindow._controller._02C1_ScriviRicevutaIscrizioni(MainWindow.glo.idgara, progressivo, reiscrizione, ref iStmDaElaborare, ref iStmElaborate);
            if (iStmElaborate > 0)
            {
                System.Diagnostics.Process myprocess = new System.Diagnostics.Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                myprocess.StartInfo.FileName = path;
                string stampante = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "StampanteScelta");
                // The argument layout is processed|ricevutaisc|toProcess|logo|STM|printer, encoded
                // as UTF-8 and then Base64, so the pipes and spaces reach the program as a single
                // token.
                byte[] parms = System.Text.Encoding.UTF8.GetBytes(iStmElaborate.ToString() + "|ricevutaisc|" + iStmDaElaborare.ToString() + "|" + logo + "|STM|" + stampante);
                myprocess.StartInfo.Arguments = System.Convert.ToBase64String(parms);
                myprocess.Start();
            }
        }


        /// <summary>
        /// Prints the sheet for one team. With Make a Break it requires a pedestal scheme for the
        /// race. When iscrStatino is 1 it asks for confirmation first; any other value prints
        /// without asking.
        /// </summary>
        private void _80_stampaStatino(int squadra)
        {
            if (squadra == 0) return;

            string SQL;
            bool xOk;
            System.Data.DataTable tResult;
            System.Data.DataTable tTxt;

            if (MainWindow.glo.MakeaBreak)
            {
                System.Data.DataTable tSchemi = MainWindow._controller.EseguiQuery("SELECT * FROM SCHEMIPEDANE WHERE IDGARA=" + MainWindow.glo.idgara.ToString());
                if (tSchemi.Rows.Count == 0)
                {
                    System.Windows.MessageBox.Show("ATTENZIONE: Impossibile stampare lo statino. Inserire lo schema pedane in Programma->Varie->Pedane Make a Break");
                    return;
                }

            }
            if (MainWindow.glo.iscrStatino == 1)
            {
                MessageBoxResult xRes = System.Windows.MessageBox.Show("Vuoi la stampa dello statino?", "Stampa statino", MessageBoxButton.YesNo);
                if (xRes == MessageBoxResult.No) return;
            }

            // The header id used for the detail rows is the highest id read right after the
            // insert, which assumes that the newest header has the highest id.
            SQL = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','statino')";
            xOk = MainWindow._controller.EseguiQueryGenerica(SQL);
            tResult = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            // The team is passed as both the start and the end of the range, with "TUTTE" as the
            // last argument.
            tTxt = MainWindow._controller._07_StatinoPerSquadra(MainWindow.glo.anno, MainWindow.glo.gara, squadra, squadra, "TUTTE");
            int printLimit = 0;
            // Each row becomes anno|gara| followed by eight columns, then 25 blank " |" fields, an
            // extra "|", then "||0|" and column 13 with its pipes removed. Column 0 is cut to its
            // first 10 characters, so it must be at least 10 characters long or Substring throws.
            for (int i = 0; i < tTxt.Rows.Count; i++)
            {
                string strRiga = "";
                strRiga = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                for (int j = 0; j < 8; j++)
                {
                    strRiga += (j == 0 ? tTxt.Rows[i][j].ToString().Trim().Substring(0, 10) : tTxt.Rows[i][j].ToString().Trim()) + "|";
                }
                for (int j = 0; j < 25; j++)
                {
                    strRiga += " |";
                }
                strRiga += "|";
                strRiga += "||" + printLimit.ToString().Trim() + "|" + tTxt.Rows[i][13].ToString().Trim().Replace("|", "") + "|";
                // The row number i is the line order within the print header. Single quotes are
                // backslash-escaped, and backslashes doubled, for the SQL string literal.
                SQL = " insert into gestgaredb.stamperiga values (" + tResult.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + sqlEscape(strRiga) + "')";
                xOk = MainWindow._controller.EseguiQueryGenerica(SQL);

            }

            string tipoStampa = MainWindow.glo.tipoStampa;
            System.Diagnostics.Process myprocess = new System.Diagnostics.Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            myprocess.StartInfo.FileName = path;
            // The print program gets headerId|statino|logo||tipoStampa, encoded as UTF-8 and then
            // Base64.
            byte[] parms = System.Text.Encoding.UTF8.GetBytes(tResult.Rows[0][0].ToString().Trim() + "|statino|" + logo + "||" + tipoStampa);
            myprocess.StartInfo.Arguments = System.Convert.ToBase64String(parms);
            myprocess.Start();
        }

        private void dgTiratori_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Splits the team text on '-'. For example, "ROMA-A-2" sets cSquadra to ROMA and the
        /// category to A, and selects the criterion item whose text before its first '-' is 2. Only
        /// text with exactly three parts fills the category and criterion; anything else keeps just
        /// the first part and clears the category. Exceptions are swallowed.
        /// </summary>
        private void cSquadra_Lostfocus(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.ComboBox c = sender as System.Windows.Controls.ComboBox;

                if (c != null)
                {
                    string ss = c.Text;
                    if (ss == null) ss = "";
                    tCatSquadra.Text = "";
                    string[] arrSplit = ss.Split('-');
                    cSquadra.Text = arrSplit[0]; // codice della squadra
                    if (arrSplit.Length == 3) // Categoria della Squadra         
                    {
                        tCatSquadra.Text = arrSplit[1];

                        // The selection is cleared first, so a criterion code that matches nothing
                        // leaves no item selected.
                        cbCriterioSquadra.SelectedIndex = -1;
                        for (int i = 0; i < cbCriterioSquadra.Items.Count; i++)
                        {
                            if (cbCriterioSquadra.Items[i].ToString().Trim().Split('-')[0].Trim() == arrSplit[2])
                            {
                                cbCriterioSquadra.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }

                // Upper-cased after the split, so the stored team code is always upper case.
                cSquadra.Text = cSquadra.Text.ToUpper();
            }
            catch
            {

            }
        }

        private void cSquadra_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void tNPosizione_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void bFiltra_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            popolaiscritti();
        }

        /// <summary>
        /// Looks up the team-category description. The field is cleared first, so an unknown code
        /// leaves it blank.
        /// </summary>
        private void tCatSquadra_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            tDesCatSquadra.Text = "";
            if (tCatSquadra.Text.Trim() != "")
            {
                string SQL = "select descrizione from gestgaredb.tabcatsquadre where codice = '" + sqlEscape(tCatSquadra.Text) + "'";
                System.Data.DataTable t = MainWindow._controller.EseguiQuery(SQL);
                if (t.Rows.Count > 0)
                {
                    tDesCatSquadra.Text = t.Rows[0][0].ToString().Trim();
                }
                t.Dispose();
            }
        }

        private void cSquadra_SelectionChanged_1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes every registration for the race, then the positions of the first battery id
        /// returned, then all of the race's batteries. Positions go before batteries because they
        /// are found through the battery id. The list and the input fields are then cleared.
        /// </summary>
        private void bEliminaIscrittiTutti(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                //Possibile correzione di errori di iscrizione
                MessageBoxResult result = System.Windows.MessageBox.Show("Sei sicuro di voler procedere alla cancellazione di TUTTI gli iscritti?", "ATTENZIONE", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No) return;

                string SQL = "delete from Iscrizioni where  idGara = " + MainWindow.glo.idgara.ToString();
                bool xOk = MainWindow._controller.EseguiQueryGenerica(SQL);
                SQL = "select id from gestgaredb.BATTERIE where idGara = " + MainWindow.glo.idgara.ToString();
                System.Data.DataTable t = MainWindow._controller.EseguiQuery(SQL);
                if (t.Rows.Count > 0)
                {
                    SQL = "DELETE FROM BATTERIE_POSIZIONE WHERE IDBATTERIA = " + t.Rows[0][0]?.ToString();
                    xOk = MainWindow._controller.EseguiQueryGenerica(SQL);
                }
                t.Dispose();
                SQL = "DELETE FROM BATTERIE WHERE IDGARA = " + MainWindow.glo.idgara.ToString();
                xOk = MainWindow._controller.EseguiQueryGenerica(SQL);
                popolaiscritti();
                _02_ClearIscritti();
                MainWindow.aggiorna_iscritti = 1;
                System.Windows.MessageBox.Show("Operazione eseguita");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills one of four grids: morning or afternoon, day 1 or day 2. matPom "P" selects
        /// MATPOM='P', and any other value selects MATPOM&lt;&gt;'P', which under SQL rules skips
        /// rows where MATPOM is NULL. giornoIsc 1 selects rows whose stored GiornoIsc is not 1, and
        /// giornoIsc 2 selects stored GiornoIsc = 1, matching the 0/1 the generator writes.
        /// </summary>
        private void popolaIscrittiFrazionati(string matPom, int giornoIsc)
        {


            string SQL = "SELECT Progressivo 'Pr', Reiscrizione 'R', Cognome_Nome 'Tiratore', GruppoSorteggio 'Gruppo', Categoria 'Cat' , Qualifica 'Qua'  FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString();
            if (matPom == "P") SQL += " AND MATPOM='P' "; else SQL += " AND MATPOM<>'P' ";
            if (giornoIsc == 1) SQL += " AND giornoIsc<>1 "; else SQL += " AND giornoIsc=1 ";
            SQL += " order by GruppoSorteggio, Cognome_Nome";
            System.Data.DataTable t = MainWindow._controller.EseguiQuery(SQL);

            // A total row is appended, with the count of real rows stored in Gruppo. For example,
            // 12 rows become 13 after the add, so "12" is shown.
            t.Rows.Add();
            t.Rows[t.Rows.Count - 1]["Tiratore"] = "* TOTALE *";
            t.Rows[t.Rows.Count - 1]["Gruppo"] = (t.Rows.Count - 1).ToString();

            // Only the combinations M/P with 1/2 are bound; any other arguments run the query
            // without showing it.
            if (matPom == "M" & giornoIsc == 1) dgIscrittiMat1.ItemsSource = t.DefaultView;
            if (matPom == "P" & giornoIsc == 1) dgIscrittiPom1.ItemsSource = t.DefaultView;
            if (matPom == "M" & giornoIsc == 2) dgIscrittiMat2.ItemsSource = t.DefaultView;
            if (matPom == "P" & giornoIsc == 2) dgIscrittiPom2.ItemsSource = t.DefaultView;


            // All four backgrounds are reset on each call, whichever grid was filled.
            dgIscrittiMat1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
            dgIscrittiPom1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
            dgIscrittiMat2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
            dgIscrittiPom2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);

        }

        private void IscrittiMatPom_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Acts only when the element under the mouse sits directly in a DataGridCell and exactly
        /// one row is selected. Columns 0 and 1 are Pr and R from popolaIscrittiFrazionati, and
        /// they select the shooter to load.
        /// </summary>
        private void dgIscrittiMat1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            System.Windows.IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is System.Windows.Controls.DataGridCell)
                {
                    System.Windows.Controls.DataGrid grd = sender as System.Windows.Controls.DataGrid;
                    if (grd != null && grd.SelectedItems != null && grd.SelectedItems.Count == 1)
                    {
                        System.Data.DataRowView rowView = grd.SelectedItem as System.Data.DataRowView;
                        if (rowView != null)
                        {
                            System.Data.DataRow dataRow = (System.Data.DataRow)rowView.Row;
                            string sRiferimento = dataRow.ItemArray[0].ToString().Trim();
                            string sReiscrizione = dataRow.ItemArray[1].ToString().Trim();
                            _01_LeggiTiratore(sRiferimento, sReiscrizione);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same double-click handling as the morning day-1 grid, for the afternoon day-1 grid.
        /// </summary>
        private void dgIscrittiPom1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is System.Windows.Controls.DataGridCell)
                {
                    System.Windows.Controls.DataGrid grd = sender as System.Windows.Controls.DataGrid;
                    if (grd != null && grd.SelectedItems != null && grd.SelectedItems.Count == 1)
                    {
                        System.Data.DataRowView rowView = grd.SelectedItem as System.Data.DataRowView;
                        if (rowView != null)
                        {
                            System.Data.DataRow dataRow = (System.Data.DataRow)rowView.Row;
                            string sRiferimento = dataRow.ItemArray[0].ToString().Trim();
                            string sReiscrizione = dataRow.ItemArray[1].ToString().Trim();
                            _01_LeggiTiratore(sRiferimento, sReiscrizione);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same double-click handling, for the morning day-2 grid.
        /// </summary>
        private void dgIscrittiMat2_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is System.Windows.Controls.DataGridCell)
                {
                    System.Windows.Controls.DataGrid grd = sender as System.Windows.Controls.DataGrid;
                    if (grd != null && grd.SelectedItems != null && grd.SelectedItems.Count == 1)
                    {
                        System.Data.DataRowView rowView = grd.SelectedItem as System.Data.DataRowView;
                        if (rowView != null)
                        {
                            System.Data.DataRow dataRow = (System.Data.DataRow)rowView.Row;
                            string sRiferimento = dataRow.ItemArray[0].ToString().Trim();
                            string sReiscrizione = dataRow.ItemArray[1].ToString().Trim();
                            _01_LeggiTiratore(sRiferimento, sReiscrizione);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same double-click handling, for the afternoon day-2 grid.
        /// </summary>
        private void dgIscrittiPom2_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is System.Windows.Controls.DataGridCell)
                {
                    System.Windows.Controls.DataGrid grd = sender as System.Windows.Controls.DataGrid;
                    if (grd != null && grd.SelectedItems != null && grd.SelectedItems.Count == 1)
                    {
                        System.Data.DataRowView rowView = grd.SelectedItem as System.Data.DataRowView;
                        if (rowView != null)
                        {
                            System.Data.DataRow dataRow = (System.Data.DataRow)rowView.Row;
                            string sRiferimento = dataRow.ItemArray[0].ToString().Trim();
                            string sReiscrizione = dataRow.ItemArray[1].ToString().Trim();

                            _01_LeggiTiratore(sRiferimento, sReiscrizione);

                        }
                    }
                }
            }
        }
        private void dgIscrittiMat1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Loads the previous progressive, never going below 1, as the original registration "0".
        /// Text that cannot be parsed gives 0, then -1, which is raised to 1.
        /// </summary>
        private void bImpegnoIndietro_Click(object sender, RoutedEventArgs e)
        {
            int iRifer = 0;
            xBool = int.TryParse(lProgressivo_Last.Content.ToString(), out iRifer);
            iRifer--;
            if (iRifer < 1) iRifer = 1;
            _01_LeggiTiratore(iRifer.ToString(), "0");
        }

        /// <summary>
        /// Loads the next progressive with no upper bound. Text that cannot be parsed gives 0 + 1 =
        /// 1.
        /// </summary>
        private void bImpegnoAvanti_Click(object sender, RoutedEventArgs e)
        {
            int iRifer = 0;
            xBool = int.TryParse(lProgressivo_Last.Content.ToString(), out iRifer);
            iRifer++;
            _01_LeggiTiratore(iRifer.ToString(), "0");
        }

        private void dgFiltroTiratori_LoadingRow(object sender, DataGridRowEventArgs e)
        {

        }

        /// <summary>
        /// Prepares a re-registration for the displayed shooter. It reads the highest Reiscrizione
        /// for that progressive; for example, if 0 and 1 exist, 2 is proposed. It fills the fee
        /// from IMPORTO_REISCRIZIONE, and in scrolling mode it looks for a free position. Nothing
        /// is written to the database here.
        /// </summary>
        private void bReiscrizione(object sender, System.Windows.RoutedEventArgs e)
        {
            int iRiferimento = 0;
            int reiscr = 0;
            bool numerico = int.TryParse(lProgressivo.Content.ToString(), out iRiferimento);
            if (iRiferimento == 0)
            {
                System.Windows.MessageBox.Show("Per effettuare la reiscrizione è necessario visualizzare un tiratore");
            }
            else
            {
                string SQL = "SELECT * FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND PROGRESSIVO=" + iRiferimento.ToString() + " ORDER BY REISCRIZIONE DESC";
                System.Data.DataTable tResult = MainWindow._controller.EseguiQuery(SQL);
                if (tResult.Rows.Count > 0)
                {
                    numerico = int.TryParse(tResult.Rows[0]["Reiscrizione"].ToString(), out reiscr);
                    // The limit is reached at 9, so re-registration numbers stay between 0 and 9.
                    if (reiscr == 9)
                    {
                        System.Windows.MessageBox.Show("Non è possibile effettuare più di 9 reiscrizioni");
                        tResult.Dispose();
                        return;
                    }
                    reiscr++;
                    tReiscrizione.Text = reiscr.ToString();
                    SQL = "SELECT IMPORTO_REISCRIZIONE FROM PROGRAMMA WHERE ID=" + MainWindow.glo.idgara.ToString();
                    System.Data.DataTable tImporto = MainWindow._controller.EseguiQuery(SQL);
                    if (tImporto.Rows.Count > 0)
                    {
                        tIscrizione.Text = tImporto.Rows[0][0].ToString().Trim();
                    }
                    tImporto.Dispose();

                    if (MainWindow.glo.scorrere == 1) _01_TrovaPosizioneLiberaScorrere();
                }
                tResult.Dispose();

            }
        }

        private void cGruppoSorteggio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cGruppoSorteggio_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stored upper case, so group names that differ only in case are treated as the same
            // group.
            cGruppoSorteggio.Text = cGruppoSorteggio.Text.ToUpper();
        }

        private void tCodReg_LostFocus(object sender, RoutedEventArgs e)
        {
            tRegione.Text = "";
            // Shows the region name for the code; the field is cleared first, so an unknown code
            // leaves it blank.
            string SQL = "SELECT REGIONE FROM QUARIZA.codificaregioni WHERE CODICE='" + sqlEscape(tCodReg.Text) + "'";
            System.Data.DataTable tReg = MainWindow._controller.EseguiQuery(SQL);
            if (tReg.Rows.Count > 0) tRegione.Text = tReg.Rows[0][0].ToString();
            tReg.Dispose();
        }

        /// <summary>
        /// Escapes a value for a quoted SQL literal; null becomes an empty string. Backslashes are
        /// doubled before quotes are escaped; the reverse order would double the backslash just
        /// added before each quote. Example: O'Neil becomes O\'Neil.
        /// </summary>
        private static string sqlEscape(string valore)
        {
            if (valore == null) return "";
            return valore.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
