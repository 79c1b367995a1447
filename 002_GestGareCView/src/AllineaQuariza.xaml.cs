/*
 * Brings the local quariza tables up to date from two sources, driven by two buttons. The sync
 * button reads stored credentials, logs in over HttpClient for a bearer token, then runs curl once
 * per endpoint (societies, competition types, municipalities, provinces, members), parses each
 * reply through the controller into an in-memory DataTable, and only afterwards writes those
 * tables out as SQL statements. The full-import button empties the shooter tables and rebuilds
 * them from a local Access file over OleDb. Both handlers run their long loops on the UI thread,
 * calling DoEvents so the status label and progress bar can repaint. Page_Loaded sets the Italian
 * culture and the button captions.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GestGareC_Controller;
using System.Net.Http;
using GestGareC_Model;
using System.Data.OleDb;
using System.Globalization;
using System.Net;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for AllineaQuariza.xaml
    /// </summary>
    public partial class AllineaQuariza : Page, Interface1
    {
        /// <summary>
        /// Written only by SetController; the handlers below call the static MainWindow._controller
        /// and never read this field.
        /// </summary>
        private UserController _controller;

        DataTable t1 = new DataTable();
        public AllineaQuariza()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores the controller handed in by the hosting code; this is the only assignment to
        /// _controller in the page.
        /// </summary>
        public void SetController(UserController controller)
        {
            this._controller = controller;
        }

        /// <summary>
        /// The only awaits are the login post and its body read; after that everything runs
        /// synchronously on the UI thread. All four reference sets are fetched before any of them
        /// is written, so an early return during fetching leaves the database untouched; the member
        /// timestamp and member rows are written last.
        /// </summary>
        private async void bAllinea_Click(object sender, RoutedEventArgs e)
        {
            // INIZIO ALLINEAMENTO COMPLETO
            string qq = "Select * from quariza.fitavapi ";
            // Only the first row is used: column 0 is the username, column 1 the encrypted
            // password and column 3 the client id; column 2 is not read here.
            DataTable tFitav = MainWindow._controller.EseguiQuery(qq);
            // With no credentials row in quariza.fitavapi the button does nothing and shows no
            // message.
            if (tFitav.Rows.Count == 0)
            {
                return;
            }
            stato.Content = "Interrogazione archivi federali in corso, attendere prego...";
            // Pumps the dispatcher once so the new label text is drawn before the login request
            // starts.
            DoEvents();
            // STEP 1 : AUTENTICAZIONE CARICAMENTO VARIABILI
            string url = "https://fidis.fitav.it:9090/auth/login";
            // The doubled braces produce literal { and } in the interpolated string; username and
            // client id are trimmed, and the password is the decrypted column 1 value.
            string json = $"{{\"username\": \"{tFitav.Rows[0][0].ToString().Trim()}\", " +
                          $"\"password\": \"{MainWindow._controller.decripta(tFitav.Rows[0][1].ToString(), "DECRYPTION_KEY_PLACEHOLDER")}\", " +
                          $"\"clientId\": \"{tFitav.Rows[0][3].ToString().Trim()}\"}}";
            // The member rows are later read back by position: 0 surname, 1 first name, 2 fiscal
            // code, 3 birth date, 4 gender, 5 card code, 6 society code, 7 packed specialities, 8
            // membership card code, so the column order must stay as declared.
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


            // Filled from getAsd; the insert further down reads columns 0 to 4 by index, and
            // nothing in this method fills CodiceIstat.
            DataTable asd = new DataTable();
            asd.Columns.Add("Codice Societa");
            asd.Columns.Add("Descrizione");
            asd.Columns.Add("Status");
            asd.Columns.Add("Indirizzo");
            asd.Columns.Add("Città");
            asd.Columns.Add("CodiceIstat");

            // Filled from getComuni and written to quariza.comuni by position, four columns.
            DataTable comuni = new DataTable();
            comuni.Columns.Add("id");
            comuni.Columns.Add("descrizione");
            comuni.Columns.Add("provincia");
            comuni.Columns.Add("codiceistat");

            // Filled from getProvince; codiceistat stays empty because the loop below fills only
            // the first four columns and the insert writes only those.
            DataTable province = new DataTable();
            province.Columns.Add("id");
            province.Columns.Add("descrizione");
            province.Columns.Add("regione");
            province.Columns.Add("codice");
            province.Columns.Add("codiceistat");

            // Filled from getCompetitionType; corporate holds the value's string form until it is
            // turned into an SQL literal at insert time.
            DataTable competitiontype = new DataTable();
            competitiontype.Columns.Add("id");
            competitiontype.Columns.Add("descrizione");
            competitiontype.Columns.Add("tipo");
            competitiontype.Columns.Add("stato");
            competitiontype.Columns.Add("corporate");




            // STEP 2 : TOKEN
            using (HttpClient client = new HttpClient())
            {
                // Sends the credentials JSON with a UTF-8 application/json content type.
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                string rr = "";
                try
                {
                    // Chiamata al backend

                    HttpResponseMessage response = await client.PostAsync(url, content);
                    // The body is read without checking the HTTP status, so whatever text the
                    // server returns is handed to login to build the token object.
                    rr = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    // A connection-level failure shows its message and ends the handler before any
                    // table has been touched.
                    MessageBox.Show(ex.Message);
                    return;
                }

                // STEP 3 : COMPOSIZIONE DI TUTTE LE RICHIESTE
                AuthResponse datoAuth = MainWindow._controller.login(rr);
                // The local clock's year goes into every request body and becomes Anno in the
                // inserts; a run in year N writes Anno N and Anno_Precedente N-1 for new members.
                DateTime adesso = DateTime.Now;
                string year = adesso.Year.ToString().Trim();


                // SOCIETA 

                string requestBody = "{ \\\"year\\\" : \\\"" + year + "\\\" }";
                // Token
                // Comando curl
                string curlCommand1 = "curl";
                // In the C# literal, \\\" becomes \" in the argument text, so the JSON body
                // survives inside the double-quoted -d argument. With -X GET, curl sends that body
                // on a GET request together with the bearer token.
                string curlArguments1 = $"-X GET \"https://fidis.fitav.it:9090/asd/asd\" -H \"Content-Type: application/json\"  -H \"Authorization: Bearer {datoAuth.Token}\"  -d \"{requestBody}\"";


                // Configurazione del processo curl
                using (Process process = new Process())
                {
                    try
                    {
                        process.StartInfo.FileName = curlCommand1;
                        process.StartInfo.Arguments = curlArguments1;
                        // Redirecting standard output requires UseShellExecute to be false;
                        // CreateNoWindow keeps a console window from appearing.
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        // Start throws if no curl executable can be found on the search path; the
                        // catch below turns that into a message box.
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        // Returning here discards what earlier blocks fetched, because nothing is
                        // written until every fetch has finished.
                        return;
                    }

                    // Counts records only for the status label.
                    int contatore = 0;
                    // Lettura dell'output di curl
                    using (StreamReader reader = process.StandardOutput)
                    {
                        // ReadToEnd blocks until curl closes its output, that is until the request
                        // finishes, and the UI thread does not repaint meanwhile.
                        string result = reader.ReadToEnd();
                        // In the reference fetches, only this society block skips parsing empty or
                        // whitespace output; the competition type, municipality and province
                        // blocks hand any output straight to their parser.
                        if (result.ToString().Trim() != "")
                        {
                            AsdInfo[] tavola = MainWindow._controller.getAsd(result);

                            foreach (var member in tavola)
                            {
                                contatore++;
                                // Updating the label and calling DoEvents for each record costs
                                // one dispatcher round trip per row, but it keeps the count
                                // visible.
                                stato.Content = $"Sto leggendo il record n. {contatore.ToString().Trim()}";
                                DoEvents();
                                DataRow riga = asd.NewRow();
                                riga[0] = member.AsdCode;
                                riga[1] = member.AsdDescription;
                                riga[2] = member.AsdAffStatus;
                                // Address and city both come from the nested LegalResidence
                                // object; the city lands in column 4, which the insert writes
                                // last.
                                riga[3] = member.LegalResidence.Address;
                                riga[4] = member.LegalResidence.City;
                                asd.Rows.Add(riga);
                            }
                        }
                    }
                }

                // COMPETITIONTYPE 

                requestBody = "{ \\\"year\\\" : \\\"" + year + "\\\" }";
                // Comando curl
                curlCommand1 = "curl";
                // Same token and body as the society request, aimed at the competition type
                // endpoint.
                curlArguments1 = $"-X GET \"https://fidis.fitav.it:9090/competitionType/competitionType\" -H \"Content-Type: application/json\"  -H \"Authorization: Bearer {datoAuth.Token}\"  -d \"{requestBody}\"";

                // Configurazione del processo curl
                using (Process process = new Process())
                {
                    try
                    {
                        process.StartInfo.FileName = curlCommand1;
                        process.StartInfo.Arguments = curlArguments1;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }

                    int contatore = 0;
                    // Lettura dell'output di curl
                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        // Parsed without an emptiness check, unlike the society block.
                        CompetitionType[] tavolaCompetitionType = MainWindow._controller.getCompetitionType(result);

                        foreach (var member in tavolaCompetitionType)
                        {
                            contatore++;
                            stato.Content = $"Sto leggendo il record n. {contatore.ToString().Trim()}";
                            DoEvents();
                            DataRow riga = competitiontype.NewRow();
                            riga[0] = member.id;
                            riga[1] = member.name;
                            riga[2] = member.type;
                            riga[3] = member.status;
                            // Kept as its string form here; the insert loop decides whether it
                            // becomes a boolean literal.
                            riga[4] = member.corporate;
                            competitiontype.Rows.Add(riga);
                        }
                    }
                }




                // COMUNI

                requestBody = "{ \\\"year\\\" : \\\"" + year + "\\\" }";
                // Comando curl
                curlCommand1 = "curl";
                // Municipality list, same request shape as the blocks above.
                curlArguments1 = $"-X GET \"https://fidis.fitav.it:9090/localita/comuni\" -H \"Content-Type: application/json\"  -H \"Authorization: Bearer {datoAuth.Token}\"  -d \"{requestBody}\"";

                // Configurazione del processo curl
                using (Process process = new Process())
                {
                    try
                    {
                        process.StartInfo.FileName = curlCommand1;
                        process.StartInfo.Arguments = curlArguments1;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }

                    int contatore = 0;
                    // Lettura dell'output di curl
                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        // Parsed without an emptiness check; each Comune supplies id, name,
                        // province abbreviation and ISTAT code.
                        Comune[] tavolaComuni = MainWindow._controller.getComuni(result);

                        foreach (var member in tavolaComuni)
                        {
                            contatore++;
                            stato.Content = $"Sto leggendo il record n. {contatore.ToString().Trim()}";
                            DoEvents();
                            DataRow riga = comuni.NewRow();
                            riga[0] = member.Id;
                            riga[1] = member.Nome;
                            riga[2] = member.SiglaProvincia;
                            riga[3] = member.CodiceIstat;
                            comuni.Rows.Add(riga);
                        }
                    }
                }

                // PROVINCE

                requestBody = "{ \\\"year\\\" : \\\"" + year + "\\\" }";
                // Comando curl
                curlCommand1 = "curl";
                // Province list, same request shape as the blocks above.
                curlArguments1 = $"-X GET \"https://fidis.fitav.it:9090/localita/province\" -H \"Content-Type: application/json\"  -H \"Authorization: Bearer {datoAuth.Token}\"  -d \"{requestBody}\"";

                // Configurazione del processo curl
                using (Process process = new Process())
                {
                    try
                    {
                        process.StartInfo.FileName = curlCommand1;
                        process.StartInfo.Arguments = curlArguments1;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }

                    int contatore = 0;
                    // Lettura dell'output di curl
                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        Provincia[] tavolaProvince = MainWindow._controller.getProvince(result);

                        foreach (var member in tavolaProvince)
                        {
                            contatore++;
                            stato.Content = $"Sto leggendo il record n. {contatore.ToString().Trim()}";
                            DoEvents();
                            DataRow riga = province.NewRow();
                            riga[0] = member.Id;
                            riga[1] = member.Nome;
                            // The region is stored by name, taken from the nested Regione object.
                            riga[2] = member.Regione.Nome;
                            riga[3] = member.Codice;
                            province.Rows.Add(riga);
                        }
                    }
                }

                // Asd

                dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = null });
                // The grid is rebound to the society table about to be written so its rows are on
                // screen during the inserts.
                dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = asd });
                for (int i = 0; i < asd.Rows.Count; i++)
                {
                    // Without a column list the values follow the table's own column order: code,
                    // description, status, address, the year as an unquoted number, then asd
                    // column 4 (the city). With MySQL's ON DUPLICATE KEY UPDATE an existing code
                    // is refreshed in place rather than rejected.
                    string sql = $"insert into quariza.societa values ('{EscapeSql(asd.Rows[i][0].ToString().Trim())}' , '{EscapeSql(asd.Rows[i][1].ToString().Trim())}' , '{EscapeSql(asd.Rows[i][2].ToString().Trim())}' , '{EscapeSql(asd.Rows[i][3].ToString().Trim())}', {year.ToString()},'{EscapeSql(asd.Rows[i][4].ToString().Trim())}') ON DUPLICATE KEY UPDATE " +
                        $"ragionesociale = '{EscapeSql(asd.Rows[i][1].ToString().Trim())}', status = '{EscapeSql(asd.Rows[i][2].ToString().Trim())}', indirizzo = '{EscapeSql(asd.Rows[i][3].ToString().Trim())}', Anno = {year.ToString()} , codiceistat = '{EscapeSql(asd.Rows[i][4].ToString().Trim())}'";
                    // The returned flag is not checked, so the loop goes on after a statement that
                    // fails.
                    bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                }

                //COMPETITIONTYPE
                dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = null });
                dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = comuni });
                for (int i = 0; i < competitiontype.Rows.Count; i++)
                {
                    string corporate = competitiontype.Rows[i][4].ToString().Trim();
                    bool corporateBool;
                    // bool.TryParse accepts True or false in any letter case and yields a bare
                    // TRUE or FALSE literal; any other text, for example yes, is escaped and
                    // quoted as 'yes'.
                    string valoreCorporate = bool.TryParse(corporate, out corporateBool) ? (corporateBool ? "TRUE" : "FALSE") : $"'{EscapeSql(corporate)}'";
                    // INSERT IGNORE leaves an existing id exactly as stored, unlike the upserts
                    // used for the other tables; the table name has no schema prefix, so it goes
                    // to the connection's current schema.
                    string sql = $"insert IGNORE into competitiontype values ('{EscapeSql(competitiontype.Rows[i][0].ToString().Trim())}' , " +
                        $"'{EscapeSql(competitiontype.Rows[i][1].ToString().Trim())}' , '{EscapeSql(competitiontype.Rows[i][2].ToString().Trim())}'," +
                        $"'{EscapeSql(competitiontype.Rows[i][3].ToString().Trim())}', {valoreCorporate}) ";
                    bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                }


                // Comuni

                for (int i = 0; i < comuni.Rows.Count; i++)
                {
                    // Upsert keyed on the first value; on a duplicate, description, province and
                    // ISTAT code are overwritten with the new values.
                    string sql = $"insert into quariza.comuni values ('{EscapeSql(comuni.Rows[i][0].ToString().Trim())}' , '{EscapeSql(comuni.Rows[i][1].ToString().Trim())}' , '{EscapeSql(comuni.Rows[i][2].ToString().Trim())}','{EscapeSql(comuni.Rows[i][3].ToString().Trim())}') ON DUPLICATE KEY UPDATE " +
                        $"descrizione = '{EscapeSql(comuni.Rows[i][1].ToString().Trim())}', provincia = '{EscapeSql(comuni.Rows[i][2].ToString().Trim())}', codiceistat = '{EscapeSql(comuni.Rows[i][3].ToString().Trim())}'";
                    bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                }

                // Province

                dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = null });
                dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = province });
                for (int i = 0; i < province.Rows.Count; i++)
                {
                    // Four values are written; on a duplicate, description, region and code are
                    // overwritten.
                    string sql = $"insert into quariza.province values ('{EscapeSql(province.Rows[i][0].ToString().Trim())}' , '{EscapeSql(province.Rows[i][1].ToString().Trim())}' , '{EscapeSql(province.Rows[i][2].ToString().Trim())}','{EscapeSql(province.Rows[i][3].ToString().Trim())}') ON DUPLICATE KEY UPDATE " +
                        $"descrizione = '{EscapeSql(province.Rows[i][1].ToString().Trim())}', regione = '{EscapeSql(province.Rows[i][2].ToString().Trim())}',codice = '{EscapeSql(province.Rows[i][3].ToString().Trim())}'";
                    bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                }

                // MEMBRI

                // Comando curl
                string curlCommand = "curl";
                DataTable tt = MainWindow._controller.EseguiQuery("Select * from gestgaredb.aggiornamentoanates");
                string formattedDate = "";
                // formattedDate is still empty at this point, so the body sent for members carries
                // only the year.
                requestBody = "{ \\\"year\\\" : \\\"" + year + "\\\" " + formattedDate + "}";
                string curlArguments = $"-X GET \"https://fidis.fitav.it:9090/member/getMembers\" -H \"Content-Type: application/json\"  -H \"Authorization: Bearer {datoAuth.Token}\"  -d \"{requestBody}\"";
                // T is not a format specifier and is copied literally; zz gives the UTC offset as
                // a sign and two-digit hours.
                formattedDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszz");
                // Deleting then inserting keeps a single row holding the latest run time, and it
                // is written before the member request runs.
                MainWindow._controller.EseguiQueryGenerica("delete from gestgaredb.aggiornamentoanates");
                MainWindow._controller.EseguiQueryGenerica($"insert into gestgaredb.aggiornamentoanates values ('{formattedDate}')");

                // Configurazione del processo curl
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = curlCommand;
                    process.StartInfo.Arguments = curlArguments;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    // Unlike the earlier requests, Start is not inside a try/catch here, so a
                    // failure to launch curl propagates out of the handler.
                    process.Start();

                    int contatore = 0;
                    // Lettura dell'output di curl
                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        // Compared without Trim, so whitespace-only output still reaches
                        // getMembers.
                        if (result != "")
                        {
                            Response[] tavolaMembri = MainWindow._controller.getMembers(result);

                            foreach (var member in tavolaMembri)
                            {
                                contatore++;
                                stato.Content = $"Sto leggendo il record n. {contatore.ToString().Trim()}";
                                DoEvents();
                                DataRow riga = membri.NewRow();
                                riga[0] = member.Data.PersonalInfo.LastName;
                                riga[1] = member.Data.PersonalInfo.FirstName;
                                riga[2] = member.Data.PersonalInfo.Cf;
                                riga[3] = member.Data.PersonalInfo.BirthDate;
                                riga[4] = member.Data.PersonalInfo.Gender;
                                riga[5] = member.Data.SportingInfo.Code;
                                riga[6] = member.Data.SportingInfo.AsdCode;
                                // Specialities are packed as Speciality-Category-Qualification
                                // entries, each ending in |; two entries give A-B-C|D-E-F|, which
                                // the write loop splits back apart.
                                string spec = "";
                                if (member.Data.SportingInfo.SpecialitiesDetail != null)
                                {
                                    for (int i = 0; i < member.Data.SportingInfo.SpecialitiesDetail.Count; i++)
                                    {
                                        spec = $"{spec}{member.Data.SportingInfo.SpecialitiesDetail[i].Speciality}-{member.Data.SportingInfo.SpecialitiesDetail[i].Category}-{member.Data.SportingInfo.SpecialitiesDetail[i].Qualification}|";
                                    }
                                }
                                riga[7] = spec;
                                riga[8] = member.Data.SportingInfo.CodeMembershipCard;
                                membri.Rows.Add(riga);
                            }
                        }
                    }
                    // Waiting only after standard output has been read to the end avoids the
                    // deadlock that comes when the child blocks on a full output pipe while the
                    // parent waits for it to exit.
                    process.WaitForExit();

                    dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = null });
                    dgAnaTiratori.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = membri });
                    // One progress step per member row.
                    pStatus.Maximum = membri.Rows.Count;

                    for (int i = 0; i < membri.Rows.Count; i++)
                    {
                        string dataFinale = "";
                        string dataOriginale = membri.Rows[i][3].ToString().Trim();
                        DateTime dataConvertita;
                        // Only text in day/month/year hour:minute:second form is converted to
                        // year-month-day, dropping the time; anything else leaves dataFinale empty
                        // and the column is written as NULL.
                        if (DateTime.TryParseExact(dataOriginale, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dataConvertita))
                        {
                            dataFinale = dataConvertita.ToString("yyyy-MM-dd");

                        }

                        // Cognome_Nome is surname, a space, then first name; on insert
                        // Tessera_Precedente takes the membership card code and Nazionalita is
                        // fixed to ITA. On a duplicate key only Societa, Anno, Tessera_Precedente
                        // and Anno_Precedente change, with Tessera_Precedente taking the stored
                        // Tessera, so name, birth date and fiscal code keep their first values.
                        string sql = $"insert into quariza.tiratoritestata (Cognome_Nome,Data_Nascita,Sesso,Anno,Tessera,Societa,Anno_Precedente,Tessera_Precedente,Societa_Precedente,Codice_Fiscale,Nazionalita) values ('{EscapeSql(membri.Rows[i][0].ToString().Trim())} {EscapeSql(membri.Rows[i][1].ToString().Trim())}', {(dataFinale == "" ? "NULL" : $"'{dataFinale}'")} , '{EscapeSql(membri.Rows[i][4].ToString().Trim())}', {year} ,'{EscapeSql(membri.Rows[i][5].ToString().Trim())}', '{EscapeSql(membri.Rows[i][6].ToString().Trim())}', {Convert.ToInt32(year) - 1} ,'{EscapeSql(membri.Rows[i][8].ToString().Trim())}','','{EscapeSql(membri.Rows[i][2].ToString().Trim())}','ITA')  ON DUPLICATE KEY UPDATE Societa = '{EscapeSql(membri.Rows[i][6].ToString().Trim())}', Anno = {year} , Tessera_Precedente = Tessera, Anno_Precedente = Anno";
                        bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                        // The trailing | leaves an empty last element, which the check inside the
                        // loop skips.
                        string[] split = membri.Rows[i][7].ToString().Trim().Split('|');
                        // All existing speciality rows for the card are removed first, so a member
                        // whose reply lists no specialities ends up with none stored.
                        sql = $"delete from quariza.tiratoririga where Tessera = '{EscapeSql(membri.Rows[i][5].ToString().Trim())}'";
                        xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                        for (int j = 0; j < split.Length; j++)
                        {
                            if (split[j] != "")
                            {
                                // Each piece is read as three dash-separated parts written in
                                // order speciality, category, qualification.
                                string[] split1 = split[j].Split('-');
                                sql = $"insert into quariza.tiratoririga values ('{EscapeSql(membri.Rows[i][5].ToString().Trim())}', '{EscapeSql(split1[0])}', '{EscapeSql(split1[1])}', '{EscapeSql(split1[2])}')";
                                xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                            }
                        }
                        // Keeps the progress bar in step with the rows finished so far.
                        pStatus.Value = i + 1;
                        stato.Content = $"Sto leggendo il record {i.ToString()} di {membri.Rows.Count.ToString()}";
                        DoEvents();
                    }
                    // Shown once every member row has been processed.
                    stato.Content = "Elaborazione terminata";
                }
            }
        }

        /// <summary>
        /// Rebuilds the shooter header and speciality tables from the anatiratori table of a local
        /// Access file. The work is synchronous on the UI thread, with DoEvents per record keeping
        /// the label moving.
        /// </summary>
        private void bImporta_Click(object sender, RoutedEventArgs e)
        {
            // The Jet 4.0 OLE DB provider is only available to 32-bit processes, and the file path
            // is fixed.
            string connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\GestGare\Quariza.mdb;Jet OLEDB:Database Password=<DB_PASSWORD>;";
            string queryString = "";
            // Both tables are emptied before the Access file is opened, so if reading the file
            // fails they stay empty.
            queryString = "delete from quariza.tiratoritestata";
            MainWindow._controller.EseguiQuery(queryString);
            queryString = "delete from quariza.tiratoririga";
            MainWindow._controller.EseguiQuery(queryString);
            queryString = "select * from anatiratori";
            OleDbConnection conn = new OleDbConnection(connectionString);
            DataSet ds = new DataSet();
            OleDbDataAdapter adap = new OleDbDataAdapter();
            OleDbCommand comm = new OleDbCommand();
            comm.Connection = conn;
            comm.CommandType = CommandType.Text;
            comm.CommandText = queryString;
            adap.SelectCommand = comm;
            // Fill opens and closes the connection by itself, so the code never opens it
            // explicitly.
            adap.Fill(ds, "tabella");
            pStatus.Maximum = ds.Tables[0].Rows.Count;
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                stato.Content = $"Sto importando il record n. {i.ToString().Trim()}";
                DoEvents();
                if (i == 261)
                {
                    System.Console.WriteLine("Passo da qui");
                }
                // Birth dates not in dd/MM/yyyy HH:mm:ss are stored as NULL.
                DateTime dt;
                string formattedDate = "";
                if (DateTime.TryParseExact(ds.Tables[0].Rows[i]["Data_Nascita"].ToString().Trim().Replace("'", "\\'"), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    formattedDate = dt.ToString("yyyy-MM-dd");
                }
                // Rows with an empty Tessera are skipped altogether, header and specialities
                // alike.
                if (ds.Tables[0].Rows[i]["Tessera"].ToString().Trim() != "")
                {
                    // A plain insert with eleven values in the table's column order; no duplicate
                    // handling, since the table was emptied above.
                    queryString = $"insert into quariza.tiratoritestata values ('{EscapeSql(ds.Tables[0].Rows[i]["Cognome_Nome"].ToString().Trim())}' , {(formattedDate == "" ? "NULL" : $"'{formattedDate}'")} ,'{EscapeSql(ds.Tables[0].Rows[i]["Sesso"].ToString().Trim())}' , '{EscapeSql(ds.Tables[0].Rows[i]["Anno"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Tessera"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Societa"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Anno_Precedente"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Tessera_Precedente"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Societa_Precedente"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Codice_Fiscale"].ToString().Trim())}' ,'{EscapeSql(ds.Tables[0].Rows[i]["Nazionalita"].ToString().Trim())}')";

                    MainWindow._controller.EseguiQuery(queryString);
                    int contatore = 0;
                    queryString = "insert into quariza.tiratoririga values ";
                    // Indirizzo holds two-character speciality codes back to back, Luogo_Nascita
                    // one qualification character per speciality and Presso two-character
                    // categories at the same offsets as Indirizzo. With Indirizzo FOSK,
                    // Luogo_Nascita 12 and Presso A1B2 this gives the tuples (card,FO,1,A1) and
                    // (card,SK,2,B2).
                    for (int j = 0; j < ds.Tables[0].Rows[i]["Indirizzo"].ToString().Length; j = j + 2)
                    {
                        try
                        {
                            // A trailing odd character makes Substring throw; the catch writes the
                            // message to the console and skips that pair, and contatore still
                            // advances.
                            string spec = ds.Tables[0].Rows[i]["Indirizzo"].ToString().Substring(j, 2);
                            string qual = ds.Tables[0].Rows[i]["Luogo_Nascita"].ToString().Substring(contatore, 1);
                            string cat = "";
                            // A missing or short category leaves cat empty rather than throwing.
                            if (ds.Tables[0].Rows[i]["Presso"].ToString().Length >= j + 2)
                            {
                                cat = ds.Tables[0].Rows[i]["Presso"].ToString().Substring(j, 2);
                            }
                            // All pairs go into one multi-row INSERT; the leading comma is left
                            // off while the text still ends in values, that is for the first
                            // tuple.
                            queryString = $"{queryString}{(queryString.EndsWith("values ") ? "" : " , ")} ('{EscapeSql(ds.Tables[0].Rows[i]["Tessera"].ToString())}'," +
                            $"'{EscapeSql(spec)}', '{EscapeSql(qual)}', '{EscapeSql(cat)}')";
                        }
                        catch (Exception ex)
                        {
                            System.Console.Write(ex.Message);
                        }
                        contatore++;
                    }
                    // Runs the statement only if at least one tuple was added.
                    if (!queryString.EndsWith("values "))
                    {
                        MainWindow._controller.EseguiQuery(queryString);
                    }
                    // A PT row comes from its own columns and is added when either the category or
                    // the qualification is present; here the category is written before the
                    // qualification.
                    if (ds.Tables[0].Rows[i]["Cat_PT"].ToString().Trim() != "" || ds.Tables[0].Rows[i]["Qua_PT"].ToString().Trim() != "")
                    {
                        queryString = $"insert into quariza.tiratoririga values ('{EscapeSql(ds.Tables[0].Rows[i]["Tessera"].ToString().Trim())}'," +
                            $"'PT', '{EscapeSql(ds.Tables[0].Rows[i]["Cat_PT"].ToString().Trim())}', '{EscapeSql(ds.Tables[0].Rows[i]["Qua_PT"].ToString().Trim())}')";
                        MainWindow._controller.EseguiQuery(queryString);
                    }
                }
            }
            MessageBox.Show("Elaborazione completata");
        }
        /// <summary>
        /// Backslashes are doubled before quotes are escaped; doing it the other way round would
        /// double the backslash just added in front of each quote. O'Neil becomes O\'Neil, and a\b
        /// becomes a\\b, matching MySQL's backslash escaping inside single-quoted strings.
        /// </summary>
        private static string EscapeSql(string valore)
        {
            return valore.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrames at Background priority, which is
        /// lower than input and rendering, so pending repaints and input are handled before the
        /// frame ends. Input is handled too, so buttons can be clicked again while a long loop is
        /// running.
        /// </summary>
        public void DoEvents()
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(ExitFrames), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Setting Continue to false makes the PushFrame call in DoEvents return.
        /// </summary>
        public object ExitFrames(object frame)
        {
            ((System.Windows.Threading.DispatcherFrame)frame).Continue = false;
            return null;
        }

        /// <summary>
        /// The culture is set on the current thread, so later formatting and parsing on this thread
        /// use it unless an invariant culture is given, as the date parsing above does.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Set Culture
            CultureInfo ci = new CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            // Changing the pattern after assignment still takes effect, because the thread holds
            // this same writable CultureInfo instance.
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            // Both captions come from the resource file.
            bAllinea.Content = GestGareC_View.Resources.Resource.Importa_solo_gli_aggiornamenti_per_Quariza;
            bImporta.Content = GestGareC_View.Resources.Resource.Importa_Quariza_Completo__da_usare_per_emergenza_;
        }
    }
}
