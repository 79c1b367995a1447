/*
 * Sends the current day's competition results to a remote results service as JSON, one competition
 * at a time. It reads stored login data, then selects every competition whose date range includes
 * today and that has a competition code. For each one it builds an individual ranking per shooting
 * group from the controller's classification tables. It logs in, posts that ranking with the
 * returned bearer token, and then builds and posts team rankings: a general one and one per team
 * category. Each request and response is appended through the controller's file writer.
 */
using GestGareC_Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using GestGareC_Model;
using GestGare25Utility;
using GestGareC_Model.Model;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net;

namespace GestGareC_View
{
    /// <summary>
    /// Holds five public boolean flags, all false when the object is created; callers set them
    /// field by field.
    /// </summary>
    public class LicenzeClass
    {
        public LicenzeClass() { }
        public bool gg = false;
        public bool gp = false;
        public bool vc = false;
        public bool live = false;
        public bool iol = false;
    }




    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Interface1
    {
        /// <summary>
        /// Runs as one pass over today's qualifying competitions and returns nothing. A login
        /// failure shows a message box and ends the whole pass, so later competitions are not sent.
        /// A failure while building or posting the team results is logged, and the loop moves on to
        /// the next competition.
        /// </summary>
        private async Task FidisInvioRisultati()
        {
            string strsql = "";
            DataTable dt;
            strsql = "Select Nome1, Localita, Provincia,Indirizzo_Email, Cap,CodiceFiscale,Logo, Codice_Societa from\r\n                                Impostazioni";
            dt = _controller.EseguiQuery(strsql);

            // The first row of this table supplies the login: column 0 is the username, column 1
            // the encrypted password and column 3 the client id.
            DataTable dtDefinitivi;
            // Cheking connection stored params
            dtDefinitivi = _controller.EseguiQuery("Select * from quariza.fitavapi ");
            // Without a stored credentials row nothing is built or sent.
            if (dtDefinitivi.Rows.Count == 0) return;


            // Choose "official" competition to be sent
            strsql = "Select Anno, Gara, (select Specialita from gestgaredb.programma b where a.anno = b.anno and a.gara = b.gara) 'Specialita' from gestgaredb.programma2 a where CompetitionCode is not null and CompetitionCode <> '' and \r\n            exists (select * from gestgaredb.programma b where a.anno = b.anno and a.gara = b.gara and b.Data_Inizio <= DATE(NOW()) and b.Data_Fine >= DATE(NOW()))";
            // Each row has Anno, Gara and Specialita. The query only returns competitions with a
            // non-empty CompetitionCode whose Data_Inizio..Data_Fine range covers today's date.
            DataTable dt2 = _controller.EseguiQuery(strsql);

            // Each competition is processed on its own: it gets its own login, individual post and
            // team post.
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                string serie = "";

                // The selection above guarantees a non-empty CompetitionCode for this Anno/Gara,
                // so row 0 exists when it is read into competitionCode.
                strsql = "Select CompetitionCode from gestgaredb.programma2 where Anno = " + dt2.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + dt2.Rows[i]["Gara"].ToString().Trim() + " ";
                DataTable dtRootDef = _controller.EseguiQuery(strsql);

                // Building individuals Classification info
                Root Posizioni = new Root()
                {
                    asdCode = glo.codiceSocieta,
                    competitionCode = dtRootDef.Rows[0][0].ToString().Trim(),
                    isDefinitive = "0",
                    isCorrection = "0",
                    classifications = new List<Classification>()
                };

                DataTable dtPrg, dtPrg2, dtGruppi, dtPartecipanti, dtGruppiSel, dtDett;
                dtPrg = new DataTable();
                dtPrg2 = new DataTable();
                dtGruppi = new DataTable();
                dtPartecipanti = new DataTable();
                dtGruppiSel = new DataTable();
                dtDett = new DataTable();

                // LeggiGara fills the six tables by ref. Only dtPrg row 0 is used below. When it
                // returns false the competition is skipped entirely, team results included.
                bool eseguito = _controller.LeggiGara(Convert.ToInt32(dt2.Rows[i]["Anno"].ToString().Trim()), Convert.ToInt32(dt2.Rows[i]["Gara"].ToString().Trim()), ref dtPrg, ref dtPrg2, ref dtGruppi, ref dtPartecipanti, ref dtGruppiSel, ref dtDett);
                if (eseguito == true)
                {
                    Decimal result, result2;
                    // The series count is derived as total individual targets divided by targets
                    // per series, e.g. Piattelli_Ind 100 and PiattelliSerie 25 give 4, kept as the
                    // text "4". If either value does not parse or the divisor is 0, serie stays
                    // empty.
                    bool parseSuccess = Decimal.TryParse(dtPrg.Rows[0]["Piattelli_Ind"].ToString().Trim(), out result);
                    if (parseSuccess == true)
                    {
                        parseSuccess = Decimal.TryParse(dtPrg.Rows[0]["PiattelliSerie"].ToString().Trim(), out result2);
                        if (parseSuccess == true && result2 != 0)
                        {
                            Decimal div = result / result2;
                            serie = div.ToString().Trim();
                        }
                    }
                    DataTable dtCls = new DataTable();
                    // Check that bird throwing has been performed
                    strsql = "Select * from gestgaredb.gruppi a where  Anno = " + dt2.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + dt2.Rows[i]["Gara"].ToString().Trim() + " order by Gruppo";
                    // One row per group of this competition, ordered by Gruppo. Each group is
                    // ranked and sent as its own classification.
                    DataTable dt3 = _controller.EseguiQuery(strsql);
                    for (int j = 0; j < dt3.Rows.Count; j++)
                    {
                        // The group's ranking is requested with the competition, the group number
                        // and the series count as text. The other arguments are fixed for every
                        // call made here.
                        dtCls = _controller._05_Classifica(Convert.ToInt32(dt2.Rows[i]["Anno"].ToString().Trim()),
                                                                                 Convert.ToInt32(dt2.Rows[i]["Gara"].ToString().Trim()),
                                                                                 Convert.ToInt32(dt3.Rows[j]["Gruppo"].ToString().Trim()),
                                                                                 "1",
                                                                                 serie.ToString(),
                                                                                 0,
                                                                                 "",
                                                                                 false,
                                                                                 "T",
                                                                                 true,
                                                                                 -1);


                        // A group whose ranking comes back empty adds no classification to the
                        // payload.
                        if (dtCls.Rows.Count != 0)
                        {
                            Classification classifica = new Classification();

                            DataTable dtFitavGrid;
                            // A matching row in gruppi_id_fitav means the group already has an
                            // external id, taken from its first column.
                            strsql = "select * from gestgaredb.gruppi_id_fitav where Anno = " + dt2.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + dt2.Rows[i]["Gara"].ToString().Trim() + "  and Gruppo = " + dt3.Rows[j]["Gruppo"] + " order by Gruppo";
                            dtFitavGrid = _controller.EseguiQuery(strsql);

                            // With an external id, only groupIdSIF is filled and the local GG
                            // fields are null. Otherwise the local group number, description and
                            // competition speciality are sent, with groupIdSIF null.
                            if (dtFitavGrid.Rows.Count > 0)
                            {
                                classifica = new Classification()
                                {
                                    groupIdGG = null,
                                    groupIdSIF = dtFitavGrid.Rows[0][0].ToString().Trim(),
                                    groupNameGG = null,
                                    groupSpecialityGG = null,
                                    finalType = dt3.Rows[j]["TipoFinale"].ToString().Trim(),
                                    positions = new List<Position>()
                                };
                            }
                            else
                            {
                                classifica = new Classification()
                                {
                                    groupIdGG = dt3.Rows[j]["Gruppo"].ToString().Trim(),
                                    groupIdSIF = null,
                                    groupNameGG = dt3.Rows[j]["Descrizione"].ToString().Trim(),
                                    groupSpecialityGG = dt2.Rows[i]["Specialita"].ToString().Trim(),
                                    finalType = dt3.Rows[j]["TipoFinale"].ToString().Trim(),
                                    positions = new List<Position>()
                                };
                            }
                            // The classification is added to the payload before its positions are
                            // filled. Positions added below therefore appear in Posizioni through
                            // this same reference.
                            Posizioni.classifications.Add(classifica);

                            // Row order of the ranking table becomes the sent order; each position
                            // number is the row index plus one.
                            for (int h = 0; h < dtCls.Rows.Count; h++)
                            {
                                List<int> lstSeriePt = new List<int>();
                                // Reads columns Serie1..SerieN, where N is the series count. A
                                // blank cell counts as 0.
                                for (int z = 1; z <= Convert.ToInt32(serie); z++)
                                {
                                    string elemento = string.Format("Serie{0}", z);
                                    string std = dtCls.Rows[h][elemento].ToString();
                                    lstSeriePt.Add(string.IsNullOrWhiteSpace(std) ? 0 : Convert.ToInt32(std));
                                }

                                // Pads the list to exactly 8 entries. With serie "4",
                                // Serie1..Serie4 are followed by four zeros; with "8" this loop
                                // does not run.
                                for (int z = Convert.ToInt32(serie) + 1; z <= 8; z++)
                                {
                                    lstSeriePt.Add(0);
                                }

                                // Shootin In
                                List<int> lstShootinPt = new List<int>();
                                // SerieA holds space-separated shoot-in scores that may carry a
                                // leading plus sign.
                                string[] arrShoot = dtCls.Rows[h]["SerieA"].ToString().Trim().Split(' ');

                                for (int z = 0; z < arrShoot.Length; z++)
                                {
                                    // Each token loses its plus signs before conversion, and an
                                    // empty token becomes 0. For example, "+1 +2" gives [1, 2]. An
                                    // empty cell splits into one empty token and gives [0], and
                                    // double spaces add a 0 in between.
                                    lstShootinPt.Add(string.IsNullOrEmpty(arrShoot[z]) ? 0 : Convert.ToInt32(arrShoot[z].Replace("+", "")));
                                }

                                // Shootout In
                                arrShoot = dtCls.Rows[h]["SerieB"].ToString().Trim().Split(' ');
                                // SerieB is parsed with the same token rules into the shoot-off
                                // list.
                                List<int> lstShootoutPt = new List<int>();
                                for (int z = 0; z < arrShoot.Length; z++)
                                {
                                    lstShootoutPt.Add(string.IsNullOrEmpty(arrShoot[z]) ? 0 : Convert.ToInt32(arrShoot[z].Replace("+", "")));
                                }

                                // **************' ISSF STEPS
                                List<int> lstIssfPt = new List<int>();
                                // Always five entries, from columns "ISSF Step 1" to "ISSF Step
                                // 5", with a blank cell counted as 0.
                                for (int z = 1; z <= 5; z++)
                                {
                                    string elemento = string.Format("ISSF Step {0}", z);
                                    string std = dtCls.Rows[h][elemento].ToString();
                                    lstIssfPt.Add(string.IsNullOrWhiteSpace(std) ? 0 : Convert.ToInt32(std));
                                }

                                // Retrieving previous semestral tesseraMC
                                strsql = "Select Tessera_Precedente from quariza.tiratoritestata where Tessera = '" + _controller.Safe(dtCls.Rows[h]["Tessera"].ToString().Trim()) + "' order by Anno desc limit 0,1";
                                // Takes the Tessera_Precedente of the most recent Anno for this
                                // card. An empty result means the current card number is sent
                                // instead.
                                DataTable dtPrevTess = _controller.EseguiQuery(strsql);

                                // Fields with no source in the ranking table get fixed values:
                                // empty bib, shotgun and cartridges, calibre 12, not retired and
                                // barrage 0.
                                Position position = new Position()
                                {
                                    n = h + 1,
                                    code = dtCls.Rows[h]["Tessera"].ToString().Trim(),
                                    codeMemberShipCard = dtPrevTess.Rows.Count == 0 ? dtCls.Rows[h]["Tessera"].ToString().Trim() : dtPrevTess.Rows[0][0].ToString().Trim(),
                                    category = dtCls.Rows[h]["Qualifica"].ToString().Trim() == "" ? dtCls.Rows[h]["Categoria"].ToString().Trim() : "",
                                    qualification = dtCls.Rows[h]["Qualifica"].ToString().Trim(),
                                    bibNumber = "",
                                    shotgun = "",
                                    cartridges = "",
                                    calibre = 12,
                                    retired = "0",
                                    seriePt = lstSeriePt,
                                    shootInPt = lstShootinPt,
                                    issfPt = lstIssfPt,
                                    shootOffPt = lstShootoutPt,
                                    finalPt = Convert.ToInt32(dtCls.Rows[h]["TotaleFinale"].ToString().Trim() != "" ? dtCls.Rows[h]["TotaleFinale"].ToString().Trim() : "0"),
                                    totPt = Convert.ToInt32(dtCls.Rows[h]["TotaleQualifica"].ToString().Trim() != "" ? dtCls.Rows[h]["TotaleQualifica"].ToString().Trim() : "0"),
                                    barragePt = 0
                                };
                                classifica.positions.Add(position);
                            }
                            // Clearing the local reference does not remove the classification,
                            // which stays in Posizioni.classifications.
                            classifica = null;
                            dtFitavGrid = null;
                        }
                    }
                    // The individual payload is serialized once, after every group of the
                    // competition has been added.
                    String jsonString = _controller.json_individuale(Posizioni);
                    string url = "https://fidis.fitav.it:9090/auth/login";
                    // The login body is assembled as a JSON string from the stored row, with the
                    // password decrypted from column 1 just before sending.
                    string data = "{\"username\": \"" + dtDefinitivi.Rows[0][0].ToString().Trim() + "\", \"password\": \"" + _controller.decripta(dtDefinitivi.Rows[0][1].ToString().Trim(), "DECRYPTION_KEY_PLACEHOLDER") + "\", \"clientId\": \"" + dtDefinitivi.Rows[0][3].ToString().Trim() + "\"}";

                    // A fresh login is made for every competition, so each one uses its own token.
                    using (var httpClient = new HttpClient())
                    {

                        var content = new StringContent(data, Encoding.UTF8, "application/json");
                        string response = "";

                        try
                        {
                            // PostAsync does not throw for an error status code, so any response
                            // body reaches the login parsing below. Only transport-level failures
                            // land in the catch.
                            var httpResponseMessage = await httpClient.PostAsync(url, content);
                            response = await httpResponseMessage.Content.ReadAsStringAsync();
                            Console.WriteLine(response);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            // Returning here stops the entire method, not only this competition.
                            return;
                        }
                        // The token parsed from the login response authorizes both the individual
                        // post and the team post that follow.
                        Token tok = _controller.login(response);

                        url = "https://fidis.fitav.it:9090/gare/individualResults";
                        data = jsonString;
                        using (var httpClient2 = new HttpClient())
                        {
                            // The token is sent as a Bearer authorization header on this client
                            // only.
                            httpClient2.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tok.Token);
                            var content2 = new StringContent(data, Encoding.UTF8, "application/json");
                            // This post sits outside the team try/catch, so an exception here is
                            // not caught in this method.
                            var myHttpResponse = await httpClient2.PostAsync(url, content2);
                            var response2 = await myHttpResponse.Content.ReadAsStringAsync();
                            // Only the service response is written to file for the individual
                            // results, not the request body.
                            _controller.WriteToFile(response2);
                        }



                        // Building Team Classifcation info
                        try
                        {

                            // Check that team championship has been performed
                            strsql = "Select Cat_Squadra from gestgaredb.iscrizioni where Anno = " + dt2.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + dt2.Rows[i]["Gara"].ToString().Trim() + " and Cat_Squadra <> '' and Cat_Squadra is not null group by Cat_Squadra order by Cat_Squadra ";
                            // The query returns the distinct non-empty team categories of the
                            // competition, sorted. Each becomes a category classification below.
                            DataTable dt4 = _controller.EseguiQuery(strsql);
                            // With no team categories entered, no team payload is built or posted
                            // for this competition.
                            if (dt4.Rows.Count > 0)
                            {

                                // Building Team Classification info
                                RootSq SquadrePosizioni = new RootSq()
                                {
                                    asdCode = glo.codiceSocieta,
                                    competitionCode = dtRootDef.Rows[0][0].ToString().Trim(),
                                    isDefinitive = "0",
                                    isCorrection = "0",
                                    classifications = new List<ClassificationSq>()
                                };

                                // Placing General Classification 300
                                ClassificationSq classifica = new ClassificationSq()
                                {
                                    groupIdGG = "300",
                                    groupNameGG = "GENERALE SQUADRE",
                                    groupSpecialityGG = dt2.Rows[i]["Specialita"].ToString().Trim(),
                                    teamPosition = new List<TeamPositionSq>()
                                };


                                // The general classification always uses groupIdGG "300" and is
                                // added before its teams are filled.
                                SquadrePosizioni.classifications.Add(classifica);
                                DataTable dtClsSq;
                                // An empty category argument asks for the overall team ranking. A
                                // null result skips to the next competition without posting team
                                // results.
                                dtClsSq = _controller._05_ClassificheSquadraNew(Convert.ToInt32(dt2.Rows[i]["Anno"].ToString().Trim()),
                                                                          Convert.ToInt32(dt2.Rows[i]["Gara"].ToString().Trim()),
                                                                          true, "1", serie, "");


                                // Hardening sent BBAPP

                                if (dtClsSq == null) continue;
                                // The table mixes team rows (second column filled) with shooter
                                // rows (second column blank). Each run of shooter rows is attached
                                // to the first team row at or after it. For example, rows
                                // [s,s,s,T,s,s,s,T] give two teams with three shooters each.
                                for (int j = 0; j < dtClsSq.Rows.Count; j++)
                                {
                                    TeamPositionSq team = new TeamPositionSq();

                                    // Looks ahead from j for the next team row, builds that team
                                    // and adds it to the classification. The shooter loop below
                                    // then fills the same team object.
                                    for (int z = j; z < dtClsSq.Rows.Count; z++)
                                    {

                                        if (dtClsSq.Rows[z][1].ToString().Trim() != "")
                                        {
                                            strsql = "Select Societa from gestgaredb.iscrizioni where Anno = " + dt2.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + dt2.Rows[i]["Gara"].ToString().Trim() + " " +
                                                "and Squadra = '" + _controller.Safe(dtClsSq.Rows[z][1].ToString().Trim()) + "' and Cat_Squadra = '" + _controller.Safe(dtClsSq.Rows[z]["Categoria_Squadra"].ToString().Trim()) + "' group by Societa";
                                            DataTable dtAsd = _controller.EseguiQuery(strsql);
                                            string asd = null;
                                            // The team's club is set only when exactly one
                                            // distinct Societa matches the team and category. With
                                            // none, or with more than one, teamAsd is sent as
                                            // null.
                                            if (dtAsd.Rows.Count > 0)
                                            {
                                                if (dtAsd.Rows.Count == 1)
                                                {
                                                    asd = dtAsd.Rows[0][0].ToString().Trim();
                                                }
                                            }
                                            List<int> lstTeamSeriePt = new List<int>();
                                            // Team series keep only values that parse as integers.
                                            // The list can therefore be shorter than the series
                                            // count, and unlike shooters it is not padded to 8.
                                            for (int t = 1; t <= Convert.ToInt32(serie); t++)
                                            {
                                                bool tryb = Int32.TryParse(dtClsSq.Rows[z]["Serie" + t.ToString()].ToString().Trim(), out int valoreSerie);
                                                if (tryb) lstTeamSeriePt.Add(Convert.ToInt32(dtClsSq.Rows[z]["Serie" + t.ToString()]));
                                            }

                                            // The rank comes from the first column of the team
                                            // row, not from the row position. The total is sent as
                                            // text.
                                            team = new TeamPositionSq()
                                            {
                                                n = Convert.ToInt32(dtClsSq.Rows[z][0].ToString().Trim()),
                                                teamPt = dtClsSq.Rows[z]["Totale"].ToString().Trim(),
                                                teamCode = dtClsSq.Rows[z]["Squadra"].ToString().Trim(),
                                                teamAsd = asd,
                                                teamCategory = dtClsSq.Rows[z]["Categoria_Squadra"].ToString().Trim(),
                                                teamSeriePt = lstTeamSeriePt,
                                                teamShootInPt = new List<int>(),
                                                teamShootOffPt = new List<int>(),
                                                shootersDetail = new List<ShooterDetailSq>()
                                            };
                                            classifica.teamPosition.Add(team);
                                            break;
                                        }
                                    }
                                    // Adds shooter rows from j up to the next team row. Setting j
                                    // to that team row's index and then letting the for loop
                                    // increment it moves the scan to the row just after the team.
                                    for (int z = j; z < dtClsSq.Rows.Count; z++)
                                    {
                                        if (dtClsSq.Rows[z][1].ToString().Trim() != "")
                                        {
                                            j = z;
                                            break;
                                        }
                                        List<int> lstSeriePt = new List<int>();
                                        for (int y = 1; y <= Convert.ToInt32(serie); y++)
                                        {
                                            string elemento = string.Format("Serie{0}", y);
                                            string std = dtClsSq.Rows[z][elemento].ToString();
                                            lstSeriePt.Add(string.IsNullOrWhiteSpace(std) ? 0 : Convert.ToInt32(std));
                                        }

                                        // Pads each shooter's series to 8 entries, the same way as
                                        // the individual results.
                                        for (int y = Convert.ToInt32(serie) + 1; y <= 8; y++)
                                        {
                                            lstSeriePt.Add(0);
                                        }

                                        // Retrieving previous semestral tesseraMC
                                        strsql = "Select Tessera_Precedente from quariza.tiratoritestata where Tessera = '" + _controller.Safe(dtClsSq.Rows[z]["Tessera"].ToString().Trim()) + "' order by Anno desc limit 0,1";
                                        DataTable dtPrevTess = _controller.EseguiQuery(strsql);

                                        // Shooter details reuse the individual rules for the
                                        // previous card and for category versus qualification.
                                        // Shoot-in and shoot-off lists are empty.
                                        ShooterDetailSq shooter = new ShooterDetailSq()
                                        {
                                            code = dtClsSq.Rows[z]["Tessera"].ToString().Trim(),
                                            codeMC = dtPrevTess.Rows.Count == 0 ? dtClsSq.Rows[z]["Tessera"].ToString().Trim() : dtPrevTess.Rows[0][0].ToString().Trim(),
                                            category = dtClsSq.Rows[z]["Qualifica"].ToString().Trim() == "" ? dtClsSq.Rows[z]["Categoria"].ToString().Trim() : "",
                                            qualification = dtClsSq.Rows[z]["Qualifica"].ToString().Trim(),
                                            seriePt = lstSeriePt,
                                            shootInPt = new List<int>(),
                                            shootOffPt = new List<int>(),
                                            totPt = Convert.ToInt32(dtClsSq.Rows[z]["Totale"].ToString().Trim()),
                                            retired = "0",
                                            shotgun = "", cartridges = "", calibre = 12, bibNumber = ""
                                        };
                                        team.shootersDetail.Add(shooter);
                                    }
                                }



                                // Category classifications are numbered from 301 in dt4 order. For
                                // example, categories "A" and "B" give 301 "CATEGORIA A" and 302
                                // "CATEGORIA B".
                                for (int j = 0; j < dt4.Rows.Count; j++)
                                {

                                    // Placing Catagory Classification info ( if more than 1 dtClsSq.Rows )
                                    classifica = new ClassificationSq()
                                    {
                                        groupIdGG = (300 + j + 1).ToString().Trim(),
                                        groupNameGG = "CATEGORIA " + dt4.Rows[j][0].ToString().Trim(),
                                        groupSpecialityGG = dt2.Rows[i]["Specialita"].ToString().Trim(),
                                        teamPosition = new List<TeamPositionSq>()
                                    };

                                    // The category classification is added before the row-count
                                    // check, so it is sent even when it gets no teams.
                                    SquadrePosizioni.classifications.Add(classifica);
                                    // The same team ranking call as the general one, restricted to
                                    // this category by the last argument.
                                    dtClsSq = _controller._05_ClassificheSquadraNew(Convert.ToInt32(dt2.Rows[i]["Anno"].ToString().Trim()),
                                                                              Convert.ToInt32(dt2.Rows[i]["Gara"].ToString().Trim()),
                                                                              true, "1", serie, dt4.Rows[j][0].ToString().Trim());

                                    // Hardening sent BBAPP
                                    if (dtClsSq.Rows.Count > 1)
                                    {
                                        // Pairs each run of shooter rows with the first team row
                                        // at or after it, exactly as in the general classification
                                        // loop above, using y and z in place of z and j.
                                        for (int z = 0; z < dtClsSq.Rows.Count; z++)
                                        {
                                            TeamPositionSq team = new TeamPositionSq();

                                            for (int y = z; y < dtClsSq.Rows.Count; y++)
                                            {
                                                if (dtClsSq.Rows[y][1].ToString().Trim() != "")
                                                {
                                                    strsql = "Select Societa from gestgaredb.iscrizioni where Anno = " + dt2.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + dt2.Rows[i]["Gara"].ToString().Trim() + " " +
                                                        "and Squadra = '" + _controller.Safe(dtClsSq.Rows[y][1].ToString().Trim()) + "' and Cat_Squadra = '" + _controller.Safe(dtClsSq.Rows[y]["Categoria_Squadra"].ToString().Trim()) + "' group by Societa";
                                                    DataTable dtAsd = _controller.EseguiQuery(strsql);
                                                    string asd = null;
                                                    if (dtAsd.Rows.Count > 0)
                                                    {
                                                        if (dtAsd.Rows.Count == 1)
                                                        {
                                                            asd = dtAsd.Rows[0][0].ToString().Trim();
                                                        }
                                                    }
                                                    // Category series are read from the team row y, under
                                                    // the same keep-only-parseable rule as above.
                                                    List<int> lstTeamSeriePt = new List<int>();
                                                    for (int t = 1; t <= Convert.ToInt32(serie); t++)
                                                    {
                                                        bool tryb = Int32.TryParse(dtClsSq.Rows[y]["Serie" + t.ToString()].ToString().Trim(), out int valoreSerie);
                                                        if (tryb) lstTeamSeriePt.Add(Convert.ToInt32(dtClsSq.Rows[y]["Serie" + t.ToString()]));
                                                    }


                                                    team = new TeamPositionSq()
                                                    {
                                                        n = Convert.ToInt32(dtClsSq.Rows[y][0].ToString().Trim()),
                                                        teamPt = dtClsSq.Rows[y]["Totale"].ToString().Trim(),
                                                        teamCode = dtClsSq.Rows[y]["Squadra"].ToString().Trim(),
                                                        teamAsd = asd,
                                                        teamCategory = dtClsSq.Rows[y]["Categoria_Squadra"].ToString().Trim(),
                                                        teamSeriePt = lstTeamSeriePt,
                                                        teamShootInPt = new List<int>(),
                                                        teamShootOffPt = new List<int>(),
                                                        shootersDetail = new List<ShooterDetailSq>()
                                                    };
                                                    classifica.teamPosition.Add(team);
                                                    break;
                                                }
                                            }
                                            // Setting z to the team row's index makes the for loop
                                            // continue from the row just after it.
                                            for (int y = z; y < dtClsSq.Rows.Count; y++)
                                            {
                                                if (dtClsSq.Rows[y][1].ToString().Trim() != "")
                                                {
                                                    z = y;
                                                    break;
                                                }
                                                List<int> lstSeriePt = new List<int>();
                                                for (int a = 1; a <= Convert.ToInt32(serie); a++)
                                                {
                                                    string elemento = string.Format("Serie{0}", a);
                                                    string std = dtClsSq.Rows[y][elemento].ToString();
                                                    lstSeriePt.Add(string.IsNullOrWhiteSpace(std) ? 0 : Convert.ToInt32(std));
                                                }

                                                for (int a = Convert.ToInt32(serie) + 1; a <= 8; a++)
                                                {
                                                    lstSeriePt.Add(0);
                                                }

                                                // Retrieving previous semestral tesseraMC
                                                strsql = "Select Tessera_Precedente from quariza.tiratoritestata where Tessera = '" + _controller.Safe(dtClsSq.Rows[y]["Tessera"].ToString().Trim()) + "' order by Anno desc limit 0,1";
                                                DataTable dtPrevTess = _controller.EseguiQuery(strsql);

                                                ShooterDetailSq shooter = new ShooterDetailSq()
                                                {
                                                    code = dtClsSq.Rows[y]["Tessera"].ToString().Trim(),
                                                    codeMC = dtPrevTess.Rows.Count == 0 ? dtClsSq.Rows[y]["Tessera"].ToString().Trim() : dtPrevTess.Rows[0][0].ToString().Trim(),
                                                    category = dtClsSq.Rows[y]["Qualifica"].ToString().Trim() == "" ? dtClsSq.Rows[y]["Categoria"].ToString().Trim() : "",
                                                    qualification = dtClsSq.Rows[y]["Qualifica"].ToString().Trim(),
                                                    seriePt = lstSeriePt,
                                                    shootInPt = new List<int>(),
                                                    shootOffPt = new List<int>(),
                                                    totPt = Convert.ToInt32(dtClsSq.Rows[y]["Totale"].ToString().Trim()),
                                                    retired = "0",
                                                    shotgun = "", cartridges = "", calibre = 12, bibNumber = ""
                                                };
                                                team.shootersDetail.Add(shooter);
                                            }
                                        }
                                    }
                                }

                                // The team payload holds the general classification followed by
                                // every category classification.
                                string jsonString2 = _controller.json_squadra(SquadrePosizioni);

                                url = "https://fidis.fitav.it:9090/gare/teamResults";
                                data = jsonString2;
                                using (var httpClient3 = new HttpClient())
                                {
                                    // The team post reuses the token from this competition's
                                    // login.
                                    httpClient3.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tok.Token);
                                    var content3 = new StringContent(data, Encoding.UTF8, "application/json");
                                    var myHttpResponse = await httpClient3.PostAsync(url, content3);
                                    var response3 = await myHttpResponse.Content.ReadAsStringAsync();
                                    // Both the team request payload and the service response are
                                    // appended to the file.
                                    _controller.WriteToFile(data);
                                    _controller.WriteToFile(response3);
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // Any failure in the team section is only logged as its message, and
                            // the loop continues with the next competition.
                            _controller.WriteToFile(ex.Message);
                        }
                    }
                }
            }
            // Reached after every selected competition has been processed.
            return;
        }
    }
}
