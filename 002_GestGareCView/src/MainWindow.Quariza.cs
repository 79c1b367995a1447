/*
 * Synchronises registry data held by a remote HTTPS service into local database tables, and also
 * runs the window's timer handlers and some tree lookup helpers. quariza_fitav reads credentials
 * from quariza.fitavapi and logs in. It fetches societies, competition types, municipalities and
 * provinces into in-memory DataTables, and writes them only after all four fetches have succeeded.
 * It then swaps the stored last-update stamp for the current time, fetches members (only changes
 * when a stamp existed) and upserts header and speciality rows. If the member fetch fails, it
 * falls back to scarica_quariza, which loads a pipe-delimited export file instead. Database work
 * goes through _controller, set by SetController, while the timer handlers share state through
 * glo, _inEsecuzione and calcolo_premi_in_corso.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GestGareC_View
{
    public partial class MainWindow : Window, Interface1
    {
        /// <summary>
        /// Does nothing and reports nothing when fitavapi is empty. A non-200 login also returns
        /// without a message, while exceptions during login or any of the four reference fetches
        /// show the message and return before any row is written. Because every catch up to the
        /// member fetch returns, a partial reference download never reaches the database.
        /// </summary>
        private async void quariza_fitav()
        {
            // Sets the protocol process-wide for ServicePointManager-based connections, before the
            // HttpClient below is created.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string qq = "Select * from quariza.fitavapi ";

            // Only the first row is read: column 0 is the user name, column 1 the encrypted
            // password, column 3 the client id. Column 2 is not used here.
            DataTable tFitav = _controller.EseguiQuery(qq);
            if (tFitav.Rows.Count == 0)
                return;

            string url = "https://fidis.fitav.it:9090/auth/login";
            // The user name and client id are trimmed before being placed in the JSON login body,
            // while the decrypted password is inserted as returned by decripta.
            string json = "{\"username\": \"" + tFitav.Rows[0][0].ToString().Trim() + "\", " +
                "\"password\": \"" + _controller.decripta(tFitav.Rows[0][1].ToString(), "DECRYPTION_KEY_PLACEHOLDER") + "\", " +
                "\"clientId\": \"" + tFitav.Rows[0][3].ToString().Trim() + "\"}";
            // The insert loop reads these columns by position: 0 surname, 1 first name, 2 fiscal
            // code, 3 birth date text, 4 sex, 5 card code, 6 society code, 7 joined specialities,
            // 8 membership card code.
            DataTable membri = new DataTable();
            membri.Columns.Add("Cognome");
            membri.Columns.Add("Nome");
            membri.Columns.Add("Codice Fiscale");
            membri.Columns.Add("Data di Nascita");
            membri.Columns.Add("Sesso");
            membri.Columns.Add("Tessera");
            membri.Columns.Add("Società Tessera");
            membri.Columns.Add("Specialità");
            membri.Columns.Add("Codice Numerico");

            // Only positions 0 to 4 are filled by the societies loop and read by the societa
            // insert.
            DataTable asd = new DataTable();
            asd.Columns.Add("Codice Societa");
            asd.Columns.Add("Descrizione");
            asd.Columns.Add("Status");
            asd.Columns.Add("Indirizzo");
            asd.Columns.Add("Città");
            asd.Columns.Add("CodiceIstat");

            DataTable comuni = new DataTable();
            comuni.Columns.Add("id");
            comuni.Columns.Add("descrizione");
            comuni.Columns.Add("provincia");
            comuni.Columns.Add("codiceistat");

            // Position 2 receives the region name, and the province insert reads positions 0 to 3.
            DataTable province = new DataTable();
            province.Columns.Add("id");
            province.Columns.Add("descrizione");
            province.Columns.Add("regione");
            province.Columns.Add("codice");
            province.Columns.Add("codiceistat");

            // Position 4 (corporate) is later written into SQL without quotes, so its string form
            // must be a literal the database accepts unquoted.
            DataTable competitiontype = new DataTable();
            competitiontype.Columns.Add("id");
            competitiontype.Columns.Add("descrizione");
            competitiontype.Columns.Add("tipo");
            competitiontype.Columns.Add("stato");
            competitiontype.Columns.Add("corporate");


            // One client serves the login and all five GET calls, and is disposed when the block
            // ends.
            using (var client = new HttpClient())
            {
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                string rr = "";
                try
                {
                    var response = await client.PostAsync(url, content);
                    // The body is read before the status check, so rr holds the server text
                    // whatever the status. Only a 200 goes on to token parsing.
                    rr = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode != HttpStatusCode.OK)
                        return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }

                // The token parsed here is handed to every later GetWithBodyAsync call in this
                // method.
                AuthResponse aa = _controller.login(rr);
                string year = DateTime.Now.Year.ToString().Trim();
                // The same body, holding only the current local year as a string, is sent to all
                // four reference endpoints. The member call later gets a rebuilt body.
                string requestBody = "{ \"year\" : \"" + year + "\" }";
                try
                {
                    string result = await GetWithBodyAsync(client, "https://fidis.fitav.it:9090/asd/asd", aa.Token, requestBody);
                    // Only the societies call treats a blank reply as "no rows". The other three
                    // pass whatever text comes back straight to their parsers, and any parse
                    // exception lands in the catch.
                    if (result.Trim() != "")
                    {
                        AsdInfo[] xx;
                        xx = _controller.getAsd(result);
                        foreach (var member in xx)
                        {
                            DataRow rdr = asd.NewRow();
                            rdr[0] = member.AsdCode;
                            rdr[1] = member.AsdDescription;
                            rdr[2] = member.AsdAffStatus;
                            rdr[3] = member.LegalResidence.Address;
                            // Address and City are read through LegalResidence, so a society
                            // without it throws and, through the catch, aborts the whole sync.
                            rdr[4] = member.LegalResidence.City;
                            asd.Rows.Add(rdr);
                        }

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                try
                {
                    string result = await GetWithBodyAsync(client, "https://fidis.fitav.it:9090/competitionType/competitionType", aa.Token, requestBody);
                    CompetitionType[] xx;
                    xx = _controller.getCompetitionType(result);
                    foreach (var member in xx)
                    {
                        DataRow rdr = competitiontype.NewRow();
                        rdr[0] = member.id;
                        rdr[1] = member.name;
                        rdr[2] = member.type;
                        rdr[3] = member.status;
                        rdr[4] = member.corporate;

                        competitiontype.Rows.Add(rdr);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                try
                {
                    string result = await GetWithBodyAsync(client, "https://fidis.fitav.it:9090/localita/comuni", aa.Token, requestBody);
                    Comune[] xx;
                    xx = _controller.getComuni(result);
                    foreach (var member in xx)
                    {
                        DataRow rdr = comuni.NewRow();
                        rdr[0] = member.Id;
                        rdr[1] = member.Nome;
                        rdr[2] = member.SiglaProvincia;
                        rdr[3] = member.CodiceIstat;
                        comuni.Rows.Add(rdr);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                try
                {
                    string result = await GetWithBodyAsync(client, "https://fidis.fitav.it:9090/localita/province", aa.Token, requestBody);
                    Provincia[] xx;
                    xx = _controller.getProvince(result);
                    foreach (var member in xx)
                    {
                        DoEvents();
                        DataRow rdr = province.NewRow();
                        rdr[0] = member.Id;
                        rdr[1] = member.Nome;
                        // Reads the region name through Regione. A province without a region
                        // throws into the catch and stops the sync before any writes.
                        rdr[2] = member.Regione.Nome;
                        rdr[3] = member.Codice;
                        province.Rows.Add(rdr);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                // Writes start here, only after all four fetches completed. Each society is one
                // MySQL-style upsert: a new code inserts code, description, status, address, year
                // and the value in asd column 4, and an existing key has those same fields
                // overwritten. The year goes in unquoted as a number.
                for (int i = 0; i < asd.Rows.Count; i++)
                {
                    string sql = "insert into quariza.societa values (" +
                    "'" + _controller.Safe(asd.Rows[i][0].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(asd.Rows[i][1].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(asd.Rows[i][2].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(asd.Rows[i][3].ToString().Trim()) + "', " +
                    year + "," +
                    "'" + _controller.Safe(asd.Rows[i][4].ToString().Trim()) + "') ON DUPLICATE KEY UPDATE" +
                    " ragionesociale = '" + _controller.Safe(asd.Rows[i][1].ToString().Trim()) + "', " +
                    "status = '" + _controller.Safe(asd.Rows[i][2].ToString().Trim()) + "', " +
                    "indirizzo = '" + _controller.Safe(asd.Rows[i][3].ToString().Trim()) + "', " +
                    "Anno = " + year + " , " +
                    "codiceistat = '" + _controller.Safe(asd.Rows[i][4].ToString().Trim()) + "'";
                    _controller.EseguiQueryGenerica(sql);
                }
                // INSERT IGNORE leaves an existing competition type untouched, so changes to a
                // known id are not picked up. The table name has no schema prefix, so it resolves
                // against the connection's default database.
                for (int i = 0; i < competitiontype.Rows.Count; i++)
                {
                    string sql = "insert IGNORE into competitiontype values (" +
                    "'" + _controller.Safe(competitiontype.Rows[i][0].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(competitiontype.Rows[i][1].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(competitiontype.Rows[i][2].ToString().Trim()) + "'," +
                    "'" + _controller.Safe(competitiontype.Rows[i][3].ToString().Trim()) + "', " +
                    "" + competitiontype.Rows[i][4].ToString().Trim() + ") ";
                    _controller.EseguiQueryGenerica(sql);
                }
                // Upserts each municipality; on a duplicate key, the description, province
                // abbreviation and ISTAT code are overwritten.
                for (int i = 0; i < comuni.Rows.Count; i++)
                {
                    string sql = "insert into quariza.comuni values (" +
                    "'" + _controller.Safe(comuni.Rows[i][0].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(comuni.Rows[i][1].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(comuni.Rows[i][2].ToString().Trim()) + "'," +
                    "'" + _controller.Safe(comuni.Rows[i][3].ToString().Trim()) + "') ON DUPLICATE KEY UPDATE" +
                    " descrizione = '" + _controller.Safe(comuni.Rows[i][1].ToString().Trim()) + "', " +
                    "provincia = '" + _controller.Safe(comuni.Rows[i][2].ToString().Trim()) + "', " +
                    "codiceistat = '" + _controller.Safe(comuni.Rows[i][3].ToString().Trim()) + "'";
                    _controller.EseguiQueryGenerica(sql);
                }
                // Upserts each province with id, name, region name and code; on a duplicate key,
                // the last three are overwritten.
                for (int i = 0; i < province.Rows.Count; i++)
                {
                    string sql = "insert into quariza.province values (" +
                    "'" + _controller.Safe(province.Rows[i][0].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(province.Rows[i][1].ToString().Trim()) + "' , " +
                    "'" + _controller.Safe(province.Rows[i][2].ToString().Trim()) + "'," +
                    "'" + _controller.Safe(province.Rows[i][3].ToString().Trim()) + "') ON DUPLICATE KEY UPDATE" +
                    " descrizione = '" + _controller.Safe(province.Rows[i][1].ToString().Trim()) + "', " +
                    "regione = '" + _controller.Safe(province.Rows[i][2].ToString().Trim()) + "'," +
                    "codice = '" + _controller.Safe(province.Rows[i][3].ToString().Trim()) + "'";
                    _controller.EseguiQueryGenerica(sql);
                }

                // The first value of aggiornamentoanates is taken as the last successful member
                // sync. When present, it is added as lastUpdate, giving a body like { "year" : "Y"
                // ,"lastUpdate" : "S"}. With no row, only the year is sent.
                DataTable tt = _controller.EseguiQuery("Select * from gestgaredb.aggiornamentoanates");
                string formattedDate = "";
                if (tt.Rows.Count > 0)
                {
                    formattedDate = ",\"lastUpdate\" : \"" + tt.Rows[0][0].ToString().Trim() + "\"";
                }
                requestBody = "{ \"year\" : \"" + year + "\" " + formattedDate + "}";
                DateTime now = DateTime.Now;
                // The T is copied literally and zz gives the signed hour offset without minutes,
                // for example +02 for a zone two hours ahead.
                string newFormattedDate = now.ToString("yyyy-MM-ddTHH:mm:sszz");
                // The stamp is replaced before the member request is sent, so the stored time
                // marks the start of this fetch rather than its end.
                _controller.EseguiQueryGenerica("delete from gestgaredb.aggiornamentoanates");
                _controller.EseguiQueryGenerica("insert into gestgaredb.aggiornamentoanates values ('" + newFormattedDate + "')");

                try
                {
                    string result = await GetWithBodyAsync(client, "https://fidis.fitav.it:9090/member/getMembers", aa.Token, requestBody);
                    Response[] xx;
                    // An empty reply means no members to process; the insert loop below then runs
                    // over an empty table.
                    if (result != "")
                    {
                        xx = _controller.getMembers(result);
                        foreach (var member in xx)
                        {
                            DoEvents();
                            DataRow rdr = membri.NewRow();
                            rdr[0] = member.Data.PersonalInfo.LastName;
                            rdr[1] = member.Data.PersonalInfo.FirstName;
                            rdr[2] = member.Data.PersonalInfo.Cf;
                            rdr[3] = member.Data.PersonalInfo.BirthDate;
                            rdr[4] = member.Data.PersonalInfo.Gender;
                            rdr[5] = member.Data.SportingInfo.Code;
                            rdr[6] = member.Data.SportingInfo.AsdCode;
                            // Each speciality is appended as Speciality-Category-Qualification
                            // followed by a pipe, so two entries give "A-B-C|D-E-F|". The trailing
                            // pipe produces an empty last piece when split later, which the insert
                            // loop skips.
                            string spec = "";
                            if (member.Data.SportingInfo.SpecialitiesDetail != null)
                            {
                                for (int i = 0; i < member.Data.SportingInfo.SpecialitiesDetail.Count; i++)
                                {
                                    spec += member.Data.SportingInfo.SpecialitiesDetail[i].Speciality + "-" +
                                        member.Data.SportingInfo.SpecialitiesDetail[i].Category + "-" +
                                        member.Data.SportingInfo.SpecialitiesDetail[i].Qualification + "|";

                                }
                            }

                            rdr[7] = spec;
                            rdr[8] = member.Data.SportingInfo.CodeMembershipCard;
                            // Only writes a console line for one specific card code; the row
                            // itself is added unchanged.
                            if (member.Data.SportingInfo.Code == "XXX00XX01")
                            {
                                Console.WriteLine("Passo da qui");
                            }
                            membri.Rows.Add(rdr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Starts the export-file import as a fallback without awaiting it, then
                    // returns before any member row is written.
                    MessageBox.Show(ex.Message);
                    scarica_quariza();
                    return;
                }
                for (int i = 0; i < membri.Rows.Count; i++)
                {
                    string dataFinale = "";
                    string dataOriginale = membri.Rows[i][3].ToString().Trim();
                    DateTime dataConvertita;
                    // Only text exactly in dd/MM/yyyy HH:mm:ss with invariant culture converts to
                    // yyyy-MM-dd. Anything else leaves dataFinale empty, which becomes SQL NULL
                    // below.
                    if (DateTime.TryParseExact(dataOriginale, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dataConvertita))
                    {
                        dataFinale = dataConvertita.ToString("yyyy-MM-dd");
                    }
                    // Cognome_Nome is the surname and first name joined by a space. Anno is the
                    // current year and Anno_Precedente is one less. Tessera_Precedente takes the
                    // membership card code, Societa_Precedente is empty and Nazionalita is fixed
                    // to ITA. On a duplicate key, only Societa, Anno, Anno_Precedente and
                    // Tessera_Precedente change, so name, birth date, sex and fiscal code keep
                    // their stored values.
                    string sql = "insert into quariza.tiratoritestata (" +
                    "Cognome_Nome," +
                    "Data_Nascita," +
                    "Sesso," +
                    "Anno," +
                    "Tessera," +
                    "Societa," +
                    "Anno_Precedente," +
                    "Tessera_Precedente," +
                    "Societa_Precedente," +
                    "Codice_Fiscale," +
                    "Nazionalita) values (" +
                    "'" + _controller.Safe(membri.Rows[i][0].ToString().Trim()) + " " +
                    _controller.Safe(membri.Rows[i][1].ToString().Trim()) + "', " +

                    (dataFinale == "" ? "NULL" : "'" + dataFinale + "'") + " , " +
                    "'" + _controller.Safe(membri.Rows[i][4].ToString().Trim()) + "', " +
                    year + " ," +
                    "'" + _controller.Safe(membri.Rows[i][5].ToString().Trim()) + "', " +
                    "'" + _controller.Safe(membri.Rows[i][6].ToString().Trim()) + "', " +
                    (Convert.ToInt32(year) - 1).ToString() + ", " +
                    "'" + _controller.Safe(membri.Rows[i][8].ToString().Trim()) + "'" + "," +
                    "''" + ",'" + _controller.Safe(membri.Rows[i][2].ToString().Trim()) + "', 'ITA') ON DUPLICATE KEY UPDATE" +
                    " Societa = '" + _controller.Safe(membri.Rows[i][6].ToString().Trim()) + "'," +
                    " Anno = " + year + "," +
                     " Anno_Precedente = " + (Convert.ToInt32(year) - 1).ToString() + ", " +
                    "Tessera_Precedente = '" + _controller.Safe(membri.Rows[i][8].ToString().Trim()) + "'";
                    _controller.EseguiQueryGenerica(sql);
                    // Speciality rows are replaced as a set per card: all rows for the Tessera are
                    // deleted, then one row is inserted per non-empty pipe piece. A member with no
                    // specialities ends up with none.
                    string[] split = membri.Rows[i][7].ToString().Trim().Split(new Char[] { '|' });
                    sql = "delete from quariza.tiratoririga where Tessera = '" + _controller.Safe(membri.Rows[i][5].ToString().Trim()) + "'";
                    _controller.EseguiQueryGenerica(sql);
                    for (int j = 0; j < split.Length; j++)
                    {
                        if (split[j] != "")
                        {
                            // Each piece was built as three dash-joined parts, and positions 0 to
                            // 2 become speciality, category and qualification.
                            string[] split1 = split[j].Split(new Char[] { '-' });
                            sql = "insert into quariza.tiratoririga values ('" + _controller.Safe(membri.Rows[i][5].ToString().Trim()) + "', '" +
                                _controller.Safe(split1[0]) + "', '" +
                                _controller.Safe(split1[1]) + "', '" +
                                _controller.Safe(split1[2]) + "')";
                            _controller.EseguiQueryGenerica(sql);
                        }
                    }


                }
            }
        }
        /// <summary>
        /// Downloads the current year's export, stores it as a timestamped .txt file, renames it to
        /// .csv, then replays it line by line into tiratoritestata and tiratoririga. Errors on one
        /// line are logged and skipped; any other error ends the method silently through the outer
        /// catch.
        /// </summary>
        private async void scarica_quariza()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                if (!Directory.Exists("C:/GestGare25/quariza/"))
                {
                    Directory.CreateDirectory("C:/GestGare25/quariza/");
                }
                // WebRequest.GetResponse is synchronous and the method has no await, so the
                // download and the import run on the calling thread.
                var webRequest = WebRequest.Create("https://sif2020.fitav.it/api/quariza/getExport/" + DateTime.Now.Year);
                // The timestamp uses dashes for the time parts because a colon is not allowed in
                // Windows file names. It also keeps each run's file apart at one-second
                // resolution.
                string data = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                string pathTxt = "c:/GestGare25/quariza/quariza " + data + ".txt";
                string pathCsv = "c:/GestGare25/quariza/quariza " + data + ".csv";
                using (var response = webRequest.GetResponse())
                using (var content = response.GetResponseStream())
                using (var reader = new StreamReader(content, Encoding.UTF8))
                {
                    string strContent = reader.ReadToEnd();
                    // Splitting on all three newline forms and rewriting with Environment.NewLine
                    // normalises line endings. Text ending in a newline yields a final empty
                    // entry, written as an empty line.
                    string[] lines = strContent.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                    // Per ogni riga
                    foreach (var line in lines)
                    {
                        File.AppendAllText(pathTxt, line + Environment.NewLine, Encoding.UTF8);
                    }

                }
                // File.Move throws if a .csv of that name already exists, and the outer catch then
                // ends the import without a message.
                File.Move(pathTxt, pathCsv);
                using (FileStream fileStream = File.OpenRead("c:/GestGare25/quariza/quariza " + data + ".csv"))
                using (var streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 128))
                {
                    String line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        try
                        {
                            // The first empty line ends the whole import, not just that line. This
                            // is how the trailing empty line from the download stops the loop.
                            if (line == "")
                            {
                                break;
                            }
                            // Fields used by position: 0 card, 2 surname, 3 name, 5 birth date as
                            // dd/MM/yyyy, 8 sex, 9 fiscal code, 11 previous card, 12 year, 13
                            // society, 16 speciality list.
                            string[] split = line.Split(new Char[] { '|' });
                            // The row is deleted and then inserted without an upsert, so the
                            // export fully replaces name, birth date and the other stored fields.
                            // The unnamed value list follows the column order listed in
                            // quariza_fitav, with an empty nationality.
                            string sql = "delete from quariza.tiratoritestata where Tessera = '" + _controller.Safe(split[0]) + "'";
                            _controller.EseguiQueryGenerica(sql);
                            sql = "insert into quariza.tiratoritestata values (";
                            sql += "'" + _controller.Safe(split[2] + " " + split[3]) + "' , "; // cognome e nome
                            string risultato = "NULL";
                            DateTime dt;

                            if (DateTime.TryParseExact(split[5], "dd/MM/yyyy",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out dt))
                            {
                                risultato = "'" + dt.ToString("yyyy-MM-dd") + "'"; // "2012-06-14"
                            }
                            sql += risultato + " , ";
                            sql += "'" + _controller.Safe(split[8]) + "' , ";
                            sql += "'" + _controller.Safe(split[12]) + "' , ";
                            sql += "'" + _controller.Safe(split[0]) + "' , ";
                            sql += "'" + _controller.Safe(split[13]) + "' , ";
                            // Anno_Precedente is field 12 minus one, so a year of Y stores Y-1. A
                            // non-numeric year throws FormatException into the per-line catch.
                            sql += "'" + (Convert.ToInt32(split[12]) - 1) + "' , ";
                            sql += "'" + _controller.Safe(split[11]) + "' , "; // tessera precedente
                            sql += "'', "; // societa precedente
                            sql += "'" + _controller.Safe(split[9]) + "' , "; // codice fiscale
                            sql += "'') ";
                            // Only for one specific card code is the statement also passed to
                            // WriteToFile; execution is the same either way.
                            if (split[0] == "XXX00XX02")
                            {
                                _controller.WriteToFile(sql);
                            }
                            _controller.EseguiQueryGenerica(sql);
                            sql = "delete from quariza.tiratoririga where Tessera = '" + _controller.Safe(split[0]) + "'";
                            _controller.EseguiQueryGenerica(sql);
                            // Field 16 holds semicolon-separated entries, each with three
                            // comma-separated parts. For example, a,b,c;d,e,f builds one multi-row
                            // insert with the rows (a,b,c) and (d,e,f). An entry with fewer than
                            // three parts throws into the per-line catch.
                            string[] catqua = split[16].Split(new Char[] { ';' });
                            sql = "insert into quariza.tiratoririga values ";
                            for (int j = 0; j < catqua.Length; j++)
                            {
                                string[] dett = catqua[j].Split(new Char[] { ',' });
                                sql += "  ('" + _controller.Safe(split[0]) + "', '" + _controller.Safe(dett[0]) + "' , '" + _controller.Safe(dett[1]) + "', '" + _controller.Safe(dett[2]) + "')";
                                if (j != (catqua.Length - 1))
                                    sql += " , ";
                            }
                            _controller.EseguiQueryGenerica(sql);
                        }
                        catch (Exception ex)
                        {
                            // The per-line catch only writes to the console and moves on to the
                            // next line.
                            Console.WriteLine(ex.Message);
                        }


                    }
                }

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Works like scarica_quariza for a given year, writing into the _storico tables. Deletes
        /// are limited to that card and year, so other years' history is kept. Each speciality row
        /// also stores the year as its second value.
        /// </summary>
        private async void scarica_quariza_storico(int anno)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                if (!Directory.Exists("C:/GestGare25/quariza/"))
                {
                    Directory.CreateDirectory("C:/GestGare25/quariza/");
                }
                var webRequest = WebRequest.Create("https://sif2020.fitav.it/api/quariza/getExport/" + anno);
                string data = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                string pathTxt = "c:/GestGare25/quariza/quariza " + data + ".txt";
                string pathCsv = "c:/GestGare25/quariza/quariza " + data + ".csv";
                using (var response = webRequest.GetResponse())
                using (var content = response.GetResponseStream())
                using (var reader = new StreamReader(content, Encoding.UTF8))
                {
                    string strContent = reader.ReadToEnd();
                    string[] lines = strContent.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                    // Per ogni riga
                    foreach (var line in lines)
                    {
                        File.AppendAllText(pathTxt, line + Environment.NewLine, Encoding.UTF8);
                    }

                }
                File.Move(pathTxt, pathCsv);
                using (FileStream fileStream = File.OpenRead("c:/GestGare25/quariza/quariza " + data + ".csv"))
                using (var streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 128))
                {
                    String line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        try
                        {
                            if (line == "")
                            {
                                break;
                            }
                            string[] split = line.Split(new Char[] { '|' });
                            // The header delete filters on the anno argument, while the speciality
                            // delete below filters on the year read from field 12 of the line.
                            string sql = "delete from quariza.tiratoritestata_storico where Tessera = '" + _controller.Safe(split[0]) + "' and Anno = " + anno;
                            _controller.EseguiQueryGenerica(sql);
                            sql = "insert into quariza.tiratoritestata_storico values (";
                            sql += "'" + _controller.Safe(split[2] + " " + split[3]) + "' , "; // cognome e nome
                            string risultato = "NULL";
                            DateTime dt;

                            if (DateTime.TryParseExact(split[5], "dd/MM/yyyy",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out dt))
                            {
                                risultato = "'" + dt.ToString("yyyy-MM-dd") + "'"; // "2012-06-14"
                            }
                            sql += risultato + " , ";
                            sql += "'" + _controller.Safe(split[8]) + "' , ";
                            sql += "'" + _controller.Safe(split[12]) + "' , ";
                            sql += "'" + _controller.Safe(split[0]) + "' , ";
                            sql += "'" + _controller.Safe(split[13]) + "' , ";
                            sql += "'" + (Convert.ToInt32(split[12]) - 1) + "' , ";
                            sql += "'" + _controller.Safe(split[11]) + "' , "; // tessera precedente
                            sql += "'', "; // societa precedente
                            sql += "'" + _controller.Safe(split[9]) + "' , "; // codice fiscale
                            sql += "'') ";
                            _controller.EseguiQueryGenerica(sql);
                            sql = "delete from quariza.tiratoririga_storico where Tessera = '" + _controller.Safe(split[0]) + "' and anno = " + Convert.ToInt32(split[12]);
                            _controller.EseguiQueryGenerica(sql);
                            string[] catqua = split[16].Split(new Char[] { ';' });
                            sql = "insert into quariza.tiratoririga_storico values ";
                            for (int j = 0; j < catqua.Length; j++)
                            {
                                string[] dett = catqua[j].Split(new Char[] { ',' });
                                sql += "  ('" + _controller.Safe(split[0]) + "','" + _controller.Safe(split[12]) + "' , '" + _controller.Safe(dett[0]) + "' , '" + _controller.Safe(dett[1]) + "', '" + _controller.Safe(dett[2]) + "')";
                                if (j != (catqua.Length - 1))
                                    sql += " , ";
                            }
                            _controller.EseguiQueryGenerica(sql);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }


                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        #region timerFunction
        /// <summary>
        /// Returns true only when the service exists and reports Running. A missing service or an
        /// access error is caught and reported as false.
        /// </summary>
        private static bool IsServiceRunning(string serviceName)
        {
            try
            {
                var service = new System.ServiceProcess.ServiceController(serviceName);
                return service.Status == System.ServiceProcess.ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                // Se il servizio non esiste o c'è un errore di accesso
                return false;
            }
        }
        /// <summary>
        /// Takes the process name without its extension and returns true if at least one instance
        /// is found.
        /// </summary>
        private static bool IsProgramRunning(string processName)
        {
            var processes = System.Diagnostics.Process.GetProcessesByName(processName);
            return processes.Any();
        }

        /// <summary>
        /// Stops itself after one tick, so statoGara runs once for each time timerStato is started.
        /// </summary>
        private void TimerStato_Tick(object sender, EventArgs e)
        {
            statoGara(glo.idgara);
            timerStato.Stop();
        }

        /// <summary>
        /// Flips the diagnostics button between red and yellow by comparing against Brushes.Red.
        /// Any other background becomes red on the first tick.
        /// </summary>
        private void timerLampeggio_Tick(object sender, EventArgs e)
        {
            if (bDiagnostica.Background == Brushes.Red)
                bDiagnostica.Background = Brushes.Yellow;
            else
                bDiagnostica.Background = Brushes.Red;

        }
        /// <summary>
        /// Only handles the control unit whose code is EL. Once centralinaAttiva is true, the
        /// process lookup is no longer repeated. The button turns green only when verificaElfipa,
        /// which may refill campiCentralina through ref, returns true; otherwise it stays red.
        /// </summary>
        private void timerCentraline_Tick(object sender, EventArgs e)
        {
            if (glo.centralinaInUso == "EL")
            {
                if (!glo.centralinaAttiva)
                    glo.centralinaAttiva = IsProgramRunning("ElfipaCentrale25");
                pieCentralina.Content = "ELFIPA";
                bCentralina.Background = Brushes.Red;
                if (glo.centralinaAttiva)
                {
                    glo.centralinaFunzionante = verificaElfipa(ref glo.campiCentralina);
                    int a = glo.campiCentralina[0];
                    if (glo.centralinaFunzionante)
                        bCentralina.Background = Brushes.Green;
                    else
                        bCentralina.Background = Brushes.Red;
                }
                else
                {
                    bCentralina.Background = Brushes.Red;
                }
            }

        }
        private async void timerPremiRiservati_Tick(object sender, EventArgs e)
        {
            // The flag, together with stopping the timer, keeps at most one calculation running.
            // The finally block restarts the timer and clears the flag even if the background work
            // throws.
            if (_inEsecuzione) return;

            _inEsecuzione = true;
            timerPremiRiservati.Stop(); // evita rientri mentre gira

            try
            {
                // The calculation runs on a thread-pool thread, so it must not touch UI elements.
                await System.Threading.Tasks.Task.Run(() => CalcolaPremiRiservati());
            }
            finally
            {
                _inEsecuzione = false;
                timerPremiRiservati.Start(); // riarma il timer solo quando hai finito
            }
        }
        #endregion

        /// <summary>
        /// For each programme not cancelled and running today (Data_Inizio on or before today and
        /// Data_Fine on or after), it lists the distinct reserved prize groups. For each group, it
        /// reads NumeroPremiRiservato from the first matching prize row. The controller then
        /// returns per-prize counts, which are written back. Any exception stops the remaining
        /// groups and only clears calcolo_premi_in_corso.
        /// </summary>
        private void CalcolaPremiRiservati()
        {
            try
            {
                calcolo_premi_in_corso = true;
                string select = @"SELECT *
                    FROM programma a where Annullata = 0 and Data_Inizio <= DATE(NOW()) and Data_Fine >= DATE(NOW())";
                DataTable t = _controller.EseguiQuery(select);
                for (int i = 0; i < t.Rows.Count; i++)
                {
                    DataTable t1 = _controller.EseguiQuery("select Anno,Gara, GruppoPremioRiservato from gestgaredb.premi where Riservato = 'S' and Anno = " +
                        t.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + t.Rows[i]["Gara"].ToString().Trim() +
                        " group by Anno,Gara, GruppoPremioRiservato order by Anno,Gara, GruppoPremioRiservato");
                    for (int j = 0; j < t1.Rows.Count; j++)
                    {
                        select = "select NumeroPremiRiservato from gestgaredb.premi where Anno = " + t1.Rows[j][0].ToString() +
                            " and Gara = " + t1.Rows[j][1].ToString() +
                            " and GruppoPremioRiservato = " + t1.Rows[j][2].ToString() + " limit 0,1";
                        DataTable t2 = _controller.EseguiQuery(select);
                        // t2.Rows[0] is read here, so a group without a matching row throws into
                        // the outer catch.
                        DataTable t3 = _controller._01_CalcolaPremiRiservati(Convert.ToInt32(t2.Rows[0][0].ToString().Trim()), t1.Rows[j][2].ToString(),
                            Convert.ToInt32(t1.Rows[j][0].ToString().Trim()), Convert.ToInt32(t1.Rows[j][1].ToString().Trim()));
                        if (t3 == null || t2 == null)
                        {
                        }
                        else
                        {
                            // Column 0 of t3 is the prize id. Importo_Lordo becomes the reserved
                            // unit amount times the count, so a unit of 50 with NumeroPremi 3
                            // stores 150. The same count is copied to premi_importi.
                            for (int h = 0; h < t3.Rows.Count; h++)
                            {
                                select = "update gestgaredb.premi set Numero_Premi = " + t3.Rows[h]["NumeroPremi"].ToString().Trim() +
                                        ",Importo_Lordo = Importo_Lordo_Riservati * " + t3.Rows[h]["NumeroPremi"].ToString().Trim() +
                                        " where id = " + t3.Rows[h][0].ToString().Trim();
                                _controller.EseguiQuery(select);
                                select = "update gestgaredb.premi_importi set NumeroPremi = " + t3.Rows[h]["NumeroPremi"].ToString().Trim() +
                                    " where IdPremi = " + t3.Rows[h][0].ToString().Trim();
                                _controller.EseguiQuery(select);
                            }
                        }
                    }
                }
                calcolo_premi_in_corso = false;
            }
            catch (Exception)
            {

                calcolo_premi_in_corso = false;
            }
        }

        /// <summary>
        /// Stops timer before the base close handling runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            timer.Stop();
            base.OnClosed(e);
        }
        /// <summary>
        /// Assigns the controller first, then runs the language and menu setup.
        /// </summary>
        public void SetController(UserController controller)
        {

            _controller = controller;
            InizializzaLingua();
            InizializzaMenu();

        }
        public static TreeViewItem FindTreeViewItemByTag(TreeView treeView, string tag)
        {
            return FindTreeViewItemByTag(treeView.Items, tag);
        }

        /// <summary>
        /// Searches depth-first in pre-order and returns the first item whose Tag, turned to a
        /// string, equals tag, so an int Tag of 5 matches "5". Entries that are not TreeViewItem
        /// are skipped along with anything under them. Returns null when nothing matches.
        /// </summary>
        public static TreeViewItem FindTreeViewItemByTag(ItemCollection items, string tag)
        {
            foreach (var item in items)
            {
                if (item is TreeViewItem tvi)
                {
                    if (tvi.Tag != null && tvi.Tag.ToString() == tag)
                        return tvi;

                    // Cerca ricorsivamente nei figli
                    var found = FindTreeViewItemByTag(tvi.Items, tag);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

    }
}
