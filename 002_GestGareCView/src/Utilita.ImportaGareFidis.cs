/*
 * Backs a WPF utility page that imports upcoming competitions from a remote federation API into
 * the local database, sends email with an attachment, picks files through dialogs, runs database
 * dumps and toggles controls. The import runs as follows: bImportaGare_Click reads the stored
 * credentials and posts a login, then sends a GET with a JSON body through GetWithBodyAsync, which
 * writes raw HTTP over TLS and parses the reply with IndexOfSequence and DecodeChunkedBytes. Each
 * competition is flattened into a DataTable row, and every row not yet linked in Programma2 is
 * inserted into programma and its category, qualification and group tables. All database work goes
 * through the shared MainWindow._controller. Page_Loaded sets the Italian culture that the date
 * formatting relies on, and the backup button reads the dump path saved by bMySqlDUMP_Click.
 */
using GestGareC_Controller;
using GestGareC_Model;

using MailKit.Net.Smtp;
using MimeKit;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Net.Http;

using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using GestGareC_View;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Utilita.xaml
    /// </summary>
    public partial class Utilita : Page
    {
        /// <summary>
        /// The handler has no body, so clicking this button does nothing.
        /// </summary>
        private void bCercaGaraVecchio_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Writes diagnostics to the console only: it shows how the text would read if its bytes in
        /// the named encoding were misread as UTF-8, and it returns nothing to the caller.
        /// </summary>
        private static void TestEncoding(string encodingName, string text)
        {
            try
            {
                // An unknown encoding name throws here; the catch below prints the error, so the
                // caller never sees an exception.
                Encoding fromEncoding = Encoding.GetEncoding(encodingName);
                // For example, "è" in ISO-8859-1 is the single byte 0xE8, which is not valid UTF-8
                // on its own, so decoding it below gives the replacement character.
                byte[] bytes = fromEncoding.GetBytes(text);

                // Prova a decodificare in UTF-8 (non con il fromEncoding!)
                string convertedText = Encoding.UTF8.GetString(bytes);

                Console.WriteLine($"Testo convertito da {encodingName} a UTF-8:");
                Console.WriteLine(convertedText);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Errore con {encodingName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends a GET request that carries a body by writing the HTTP/1.1 request by hand over a
        /// TcpClient wrapped in an SslStream; the HttpClient argument is never touched. It returns
        /// the response body decoded as UTF-8, after removing chunked framing when the headers
        /// announce it.
        /// </summary>
        private static async Task<string> GetWithBodyAsync(HttpClient clientUnused, string url, string token, string jsonBody)
        {
            var uri = new Uri(url);
            string host = uri.Host;
            int port = uri.Port;
            string pathAndQuery = uri.PathAndQuery;

            // A null body becomes empty, which sends Content-Length: 0 and skips the body write
            // below.
            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody ?? "");

            // Costruisci manualmente header con GET + body
            var sb = new StringBuilder();
            sb.Append("GET ").Append(pathAndQuery).Append(" HTTP/1.1\r\n");
            // The port is always written, so the header reads like "host:9090" even for a default
            // port.
            sb.Append("Host: ").Append(host).Append(":").Append(port).Append("\r\n");
            sb.Append("Authorization: Bearer ").Append(token).Append("\r\n");
            sb.Append("Content-Type: application/json\r\n");
            sb.Append("Content-Length: ").Append(bodyBytes.Length).Append("\r\n");
            // Connection: close makes the server end the connection after one response, and the
            // read loop below depends on that to see end of stream.
            sb.Append("Connection: close\r\n");
            sb.Append("\r\n");

            // ASCII encoding turns any non-ASCII character in the path or token into '?'.
            byte[] headerBytes = Encoding.ASCII.GetBytes(sb.ToString());

            using (var tcp = new TcpClient())
            {
                await tcp.ConnectAsync(host, port);

                using (var netStream = tcp.GetStream())
                using (var ssl = new SslStream(netStream, false))
                {
                    // Negotiates TLS 1.2 only, with no client certificates and no revocation
                    // check; with no validation callback the default certificate checks apply, and
                    // a failed handshake throws to the caller's catch.
                    await ssl.AuthenticateAsClientAsync(host, null, SslProtocols.Tls12, false);

                    // Scrivi header, poi body
                    await ssl.WriteAsync(headerBytes, 0, headerBytes.Length);
                    if (bodyBytes.Length > 0)
                        await ssl.WriteAsync(bodyBytes, 0, bodyBytes.Length);
                    // Flushes so the whole request is on the wire before the read loop starts.
                    await ssl.FlushAsync();

                    // Leggi tutta la risposta grezza (header + chunked body)
                    byte[] raw;
                    using (var ms = new MemoryStream())
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        // Reads until ReadAsync returns 0, meaning the server closed the stream;
                        // the whole response is buffered in memory.
                        while ((read = await ssl.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            ms.Write(buffer, 0, read);
                        raw = ms.ToArray();
                    }

                    // Parse risposta: separa header e body
                    int headerEnd = IndexOfSequence(raw, Encoding.ASCII.GetBytes("\r\n\r\n"));
                    // With no blank line separating headers from body, the whole raw response,
                    // status line included, is returned as text.
                    if (headerEnd < 0)
                        return Encoding.UTF8.GetString(raw); // fallback, ritorna tutto

                    string headersText = Encoding.ASCII.GetString(raw, 0, headerEnd);
                    // Adds 4 to skip the CRLF CRLF separator itself.
                    int bodyStart = headerEnd + 4;
                    byte[] responseBody = new byte[raw.Length - bodyStart];
                    Array.Copy(raw, bodyStart, responseBody, 0, responseBody.Length);

                    // Gestisci chunked encoding se serve
                    if (headersText.IndexOf("Transfer-Encoding: chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The header check is a case-insensitive substring match; a body with any
                        // other transfer coding is returned as received.
                        responseBody = DecodeChunkedBytes(responseBody);
                    }

                    // The status line is never inspected, so the caller gets the body whatever the
                    // status code is.
                    return Encoding.UTF8.GetString(responseBody);
                }
            }
        }

        // Trova sequenza di byte dentro un buffer
        private static int IndexOfSequence(byte[] buffer, byte[] pattern)
        {
            // Naive scan that stops where the pattern would run past the end. For example, buffer
            // "ab\r\n\r\nX" with pattern "\r\n\r\n" returns 2; a buffer shorter than the pattern
            // returns -1, and an empty pattern returns 0.
            for (int i = 0; i <= buffer.Length - pattern.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (buffer[i + j] != pattern[j]) { match = false; break; }
                }
                if (match) return i;
            }
            return -1;
        }

        // Decodifica corpo chunked a byte[]
        private static byte[] DecodeChunkedBytes(byte[] data)
        {
            // Walks the chunk framing: a hex size line, CRLF, that many data bytes, CRLF, and so
            // on until a zero-size chunk. For "5\r\nhello\r\n0\r\n\r\n", the first pass finds CRLF
            // at 1, reads size 5, writes "hello" from offset 3 and moves idx to 3+5+2=10; the next
            // pass reads size 0 and stops.
            using (var ms = new MemoryStream())
            {
                int idx = 0;
                var crlf = Encoding.ASCII.GetBytes("\r\n");

                while (idx < data.Length)
                {
                    // Leggi lunghezza chunk (esadecimale) finché \r\n
                    var remaining = new byte[data.Length - idx];
                    // Copies the tail so the CRLF search starts at idx; crlfPos is therefore
                    // relative to idx, not to the start of data.
                    Array.Copy(data, idx, remaining, 0, remaining.Length);

                    int crlfPos = IndexOfSequence(remaining, crlf);
                    // A size line with no CRLF ends decoding, and the chunks gathered so far are
                    // returned.
                    if (crlfPos < 0) break;

                    string lenHex = Encoding.ASCII.GetString(data, idx, crlfPos);
                    int semi = lenHex.IndexOf(';');
                    // Drops chunk extensions after ';', so "1a;name=x" leaves "1a".
                    if (semi >= 0) lenHex = lenHex.Substring(0, semi);

                    // Parses the size as hexadecimal, so "1a" gives 26; a size line that is not
                    // hex throws FormatException up to the caller.
                    int chunkLen = Convert.ToInt32(lenHex.Trim(), 16);
                    // A zero-size chunk is the terminator; any trailer headers after it are
                    // ignored.
                    if (chunkLen == 0) break;

                    int chunkStart = idx + crlfPos + 2;
                    // Throws if the declared size runs past the end of the buffer.
                    ms.Write(data, chunkStart, chunkLen);

                    // Adds 2 to skip the CRLF that follows every chunk's data.
                    idx = chunkStart + chunkLen + 2;
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Async void handler: it logs in, fetches the competitions for the next seven days, builds
        /// a DataTable from them and writes every competition not already recorded to the database,
        /// then shows a completion message.
        /// </summary>
        private async void bImportaGare_Click(object sender, RoutedEventArgs e)
        {
            // Reads the API settings: row 0 supplies the username in column 0, the encrypted
            // password in column 1 and the client id in column 3.
            string qq = "Select * from quariza.fitavapi ";
            DataTable tFitav = MainWindow._controller.EseguiQuery(qq);
            if (tFitav.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("Impostazioni API Fitav non inserite");
                return;
            }

            string url = "https://fidis.fitav.it:9090/auth/login";

            // Values are concatenated without JSON escaping, so a quote or backslash in them
            // produces malformed JSON.
            string json = "{\"username\": \"" + tFitav.Rows[0][0].ToString().Trim() + "\", \"password\": \"" + MainWindow._controller.decripta(tFitav.Rows[0][1].ToString(), "DECRYPTION_KEY_PLACEHOLDER") + "\", \"clientId\": \"" + tFitav.Rows[0][3].ToString().Trim() + "\"}";





            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                string rr = "";
                try
                {
                    // The status code is not checked; whatever body comes back goes to login, and
                    // only transport exceptions reach the catch.
                    var response = await client.PostAsync(url, content);
                    rr = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    return;
                }

                // login turns the response text into an AuthResponse whose Token becomes the
                // Bearer value of the next request.
                AuthResponse auth = MainWindow._controller.login(rr);

                // Despite its name, this variable holds the isFederal flag, not a year.
                string year = "1";

                // The window runs from today to seven days ahead; '/' in the format is the current
                // culture's date separator, and Page_Loaded sets the Italian culture, which uses
                // '/'. This keeps the dates parseable by the split on '/' further down.
                var requestBody = "{ \"isFederal\" : \"" + year + "\" , \"from\" : \"" + DateTime.Now.ToString("dd/MM/yyyy") + "\", \"to\" : \"" + DateTime.Now.AddDays(7).ToString("dd/MM/yyyy") + "\", \"asdCode\" : \"" + MainWindow.glo.codiceSocieta + "\"}";  // tipogara,  1 = federale , 0 = non federale

                string result = "";
                try
                {
                    result = await GetWithBodyAsync(client, "https://fidis.fitav.it:9090/gare/getCompetitions", auth.Token, requestBody);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    return;
                }

                // An empty response ends the handler silently, without the completion message.
                if (result == "") return;
                var competitions = MainWindow._controller.getCompetition(result);

                // Creazione DataTable
                var dataTable = new System.Data.DataTable();
                // Column order matters: the insert loop reads columns 0 to 4 and 6 to 8 by index.
                dataTable.Columns.Add("CompetitionCode", typeof(string));
                dataTable.Columns.Add("CompetitionName", typeof(string));
                dataTable.Columns.Add("AsdCode", typeof(string));
                dataTable.Columns.Add("From", typeof(string));
                dataTable.Columns.Add("To", typeof(string));
                dataTable.Columns.Add("CompetitionType", typeof(string));
                dataTable.Columns.Add("Speciality", typeof(string));
                dataTable.Columns.Add("Categories", typeof(string));
                dataTable.Columns.Add("Qualifications", typeof(string));
                dataTable.Columns.Add("Price", typeof(string));
                dataTable.Columns.Add("Judges", typeof(string));
                dataTable.Columns.Add("Groups", typeof(string));
                dataTable.Columns.Add("composition", typeof(string));
                dataTable.Columns.Add("numberComponents", typeof(string));
                dataTable.Columns.Add("numberPlates", typeof(string));
                foreach (var competition in competitions)
                {
                    // An exception while filling one competition is printed to the console and
                    // only that competition is left out.
                    try
                    {
                        var row = dataTable.NewRow();
                        row["CompetitionCode"] = competition.CompetitionCode;

                        // test codifiche inizio
                        string originalText = competition.CompetitionName;
                        // These calls only print to the console; the row gets the name unchanged.
                        TestEncoding("ISO-8859-1", originalText);
                        TestEncoding("Windows-1252", originalText);
                        TestEncoding("UTF-16", originalText);
                        TestEncoding("UTF-32", originalText);
                        TestEncoding("ASCII", originalText);

                        // test codifiche fine
                        row["CompetitionName"] = competition.CompetitionName;
                        row["AsdCode"] = competition.AsdCode;
                        row["From"] = competition.From;
                        row["To"] = competition.To;
                        row["CompetitionType"] = competition.CompetitionType;
                        row["Speciality"] = string.Join(", ", competition.Speciality);
                        // Null categories become an empty string, which later still splits into a
                        // single empty category.
                        row["Categories"] = competition.Categories == null ? "" : string.Join(", ", competition.Categories);
                        row["Qualifications"] = string.Join(", ", competition.Qualifications);
                        row["Price"] = competition.Price;
                        // Judges falls back to "N/A" when null.
                        row["Judges"] = competition.Judges != null ? competition.Judges.ToString() : "N/A";
                        string groupsText = "";

                        // Encodes each group as six fields joined by U+001F (id, name, speciality,
                        // categories, qualifications, final type), with groups joined by " | ".
                        // For example, id G1, name "A-B", categories c1 and c2 and no
                        // qualifications becomes "G1␟A B␟sp␟c1,c2␟␟F"; hyphens in the name become
                        // spaces.
                        if (competition.Groups != null)
                            groupsText = string.Join(" | ", competition.Groups.Select(g =>
                                $"{g.GroupIdSIF}\u001F{g.GroupName.Replace('-', ' ')}\u001F{g.Speciality}\u001F{string.Join(",", g.Categories ?? new List<string>())}\u001F{string.Join(",", g.Qualifications ?? new List<string>())}\u001F{g.FinalType}"));

                        row["Groups"] = groupsText;
                        // Reduces the composition to one letter: I, S or X. Any other value leaves
                        // the column empty, and later aggCompo stays empty too.
                        switch (competition.composition)
                        {
                            case "INDIVIDUALE":
                                row["composition"] = "I";
                                break;
                            case "SQUADRE":
                                row["composition"] = "S";
                                break;
                            case "MISTA":
                                row["composition"] = "X";
                                break;
                        }

                        row["numberComponents"] = competition.numberComponents;
                        row["numberPlates"] = competition.numberPlates;
                        dataTable.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

                // Row 0 of Impostazioni supplies the organiser name, locality, province, email,
                // postal code and tax code, in columns 0 to 5, for every inserted competition.
                string sql = $@"Select Nome1, Localita, Provincia,Indirizzo_Email, Cap,CodiceFiscale,Logo from
                        Impostazioni";
                DataTable tbimp = MainWindow._controller.EseguiQuery(sql);


                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Programma2 links a remote competition code to a local (Anno, Gara) pair, so
                    // a competition already linked is skipped and repeated imports add nothing
                    // twice.
                    sql = "select * from Programma2 where CompetitionCode = '" + dataTable.Rows[i][0].ToString().Trim().Replace("'", "''") + "' ";
                    DataTable dtCC = MainWindow._controller.EseguiQuery(sql);
                    if (dtCC.Rows.Count == 0)
                    {
                        // inserimento della gara 
                        string[] datada = dataTable.Rows[i][3].ToString().Trim().Replace("'", "''").Split('/');
                        // Dates arrive as dd/MM/yyyy, so after the split index 0 is the day, 1 the
                        // month and 2 the year.
                        string[] dataa = dataTable.Rows[i][4].ToString().Trim().Replace("'", "''").Split('/');
                        // A date part containing anything but digits skips the competition; only
                        // the characters are checked, not how many parts there are.
                        if (!PartiDataNumeriche(datada) || !PartiDataNumeriche(dataa))
                            continue;
                        // Finds the highest Gara already used for that year so the new competition
                        // gets the next number.
                        sql = $@"select * from gestgaredb.programma where Anno = '{datada[2]}' order by Gara DESC limit 0,1";
                        DataTable tProgramma = MainWindow._controller.EseguiQuery(sql);
                        int gara = 1;
                        if (tProgramma.Rows.Count > 0)
                        {
                            // For example, if the highest Gara for the year is 14, the new
                            // competition becomes 15; with no competitions that year it stays 1.
                            gara = Convert.ToInt32(tProgramma.Rows[0]["Gara"].ToString().Trim()) + 1;
                        }

                        // aggCompo supplies the last four values of the insert (Individuale,
                        // Squadre_Prefissate, Squadre_Non_Prefissate, MixedTeam): individual sets
                        // Individuale to 'S', teams sets Squadre_Non_Prefissate to 'S', mixed sets
                        // MixedTeam to 1.
                        string aggCompo = "";
                        switch (dataTable.Rows[i]["composition"].ToString().Trim())
                        {
                            case "I":
                                aggCompo = ", 'S','N','N',0";
                                break;
                            case "S":
                                aggCompo = ", 'N','N','S',0";
                                break;
                            case "X":
                                aggCompo = ", 'N','N','N',1";
                                break;
                        }

                        // The name is cut to at most 50 characters, and both dates are reassembled
                        // from dd/MM/yyyy into yyyy-MM-dd.
                        sql = $@"insert into  programma (Anno, Gara,Denominazione1,Codice_Societa,Data_Inizio, Data_Fine,Specialita,
                                    Nome_Societa,Localita,Provincia,Indirizzo_Email,Cap,CodiceFiscale,Logo, Tipo_Competizione,
                                    GaraFederale, GaraOK, Annullata, Classificazione, Piattelli_Ind, 
                                    Individuale, Squadre_Prefissate, Squadre_Non_Prefissate, MixedTeam) values 
                                    ('" + datada[2] + "' , " + gara + " , '" + dataTable.Rows[i][1].ToString().Trim().Substring(0, dataTable.Rows[i][1].ToString().Trim().Length > 50 ? 50 : dataTable.Rows[i][1].ToString().Trim().Length).Replace("'", "''") + "', '" + dataTable.Rows[i][2].ToString().Trim().Replace("'", "''") + "', '" + datada[2] + "-" + datada[1] + "-" + datada[0] + "','" + dataa[2] + "-" + dataa[1] + "-" + dataa[0] + "', '" + dataTable.Rows[i][6].ToString().Trim().Replace("'", "''") + "',";
                        // Appends the organiser fields from Impostazioni, then fixed values for
                        // Logo (''), Tipo_Competizione ('S'), GaraFederale (1), GaraOK (1) and
                        // Annullata (0), then the competition type and plate count.
                        sql = sql + "'" + tbimp.Rows[0][0].ToString().Trim().Replace("'", "''") + "' ,  " +
                        "'" + tbimp.Rows[0][1].ToString().Trim().Replace("'", "''") + "',  '" + tbimp.Rows[0][2].ToString().Trim().Replace("'", "''") + "',  '" + tbimp.Rows[0][3].ToString().Trim().Replace("'", "''") + "',  " +
                        "'" + tbimp.Rows[0][4].ToString().Trim().Replace("'", "''") + "',  '" + tbimp.Rows[0][5].ToString().Trim().Replace("'", "''") + "', '', 'S',1,1,0,'" + dataTable.Rows[i]["CompetitionType"].ToString().Trim().Replace("'", "''") + "', '" + dataTable.Rows[i]["numberPlates"].ToString().Trim().Replace("'", "''") + "' " + aggCompo + ")";

                        MainWindow._controller.EseguiQueryGenerica(sql);
                        // Takes the highest id as the id of the row just inserted, which holds
                        // only if no other insert happened in between.
                        sql = "Select id from gestgaredb.programma order by id desc limit 0,1";
                        DataTable tIDProgramma = MainWindow._controller.EseguiQuery(sql);

                        // Adds one programma_categorie row per comma-separated category; an empty
                        // list still splits into one empty string, so one row with an empty
                        // category is written.
                        for (int j = 0; j < dataTable.Rows[i][7].ToString().Trim().Split(',').Length; j++)
                        {
                            sql = "insert into gestgaredb.programma_categorie values (" + tIDProgramma.Rows[0][0].ToString().Trim() + " , '" + dataTable.Rows[i][7].ToString().Trim().Split(',')[j].Trim().Replace("'", "''") + "') ";
                            MainWindow._controller.EseguiQueryGenerica(sql);
                        }
                        // Same for qualifications, one programma_qualifiche row each, with the
                        // same single empty row when the list is empty.
                        for (int j = 0; j < dataTable.Rows[i][8].ToString().Trim().Split(',').Length; j++)
                        {
                            sql = "insert into gestgaredb.programma_qualifiche values (" + tIDProgramma.Rows[0][0].ToString().Trim() + " ,'" + dataTable.Rows[i][8].ToString().Trim().Split(',')[j].Trim().Replace("'", "''") + "')";
                            MainWindow._controller.EseguiQueryGenerica(sql);
                        }

                        // inserimento programma2 per riferimento gara fitav
                        sql = "Insert into Programma2 (Anno,Gara,CompetitionCode) values ('" + datada[2] + "' , " + gara + ", '" + dataTable.Rows[i][0].ToString().Trim().Replace("'", "''") + "')";
                        // Records the link last, after the programma rows it points to exist.
                        MainWindow._controller.EseguiQueryGenerica(sql);





                        // part categorie/qualifiche
                        if (dataTable.Rows[i]["Groups"].ToString().Trim() != "")
                        {
                            // Groups were joined with " | ", so each piece keeps surrounding
                            // spaces; the fields that need it are trimmed or passed through Safe
                            // below.
                            string[] split = dataTable.Rows[i]["Groups"].ToString().Trim().Split('|');
                            for (int k = 0; k < split.Length; k++)
                            {
                                // Fields by position: 0 remote group id, 1 name, 2 speciality (not
                                // read here), 3 categories, 4 qualifications, 5 final type.
                                string[] sp = split[k].Split('\u001F');
                                string nome = sp[1];
                                string[] cat = sp[3].Split(',');
                                string[] qual = sp[4].Split(',');
                                string tipofinale = sp[5];

                                // A group is stored only when it has at least one category or
                                // qualification; the group number k+1 is still its position in the
                                // full list, so skipped groups leave gaps.
                                if (cat[0].Trim() != "" || qual[0].Trim() != "")
                                {
                                    // Creates the group with Tipo 'C' and Online 'S', linked to
                                    // the programma id and to Anno and Gara.
                                    sql = @"insert into gestgaredb.gruppi (IdGara,Anno,Gara,Tipo,Gruppo,Descrizione,TipoFinale,Online) values (" + tIDProgramma.Rows[0][0].ToString().Trim() + @" ,  '" + datada[2] + "' , " + gara + @" ,'C', " + (k + 1) + @" ,
                                            '" + MainWindow._controller.Safe(sp[1]) + "', '" + tipofinale.Trim().Replace("'", "''") + "','S')";
                                    MainWindow._controller.EseguiQueryGenerica(sql);
                                    // Takes the highest gruppi id as the new group's id, on the
                                    // same assumption as for programma.
                                    sql = "select id from gestgaredb.gruppi order by ID desc limit 0,1";
                                    DataTable tIdGruppi = MainWindow._controller.EseguiQuery(sql);

                                    // Maps the remote group id to the local year, competition
                                    // number and group number.
                                    sql = "insert into gestgaredb.gruppi_id_fitav values ( '" + sp[0].Trim().Replace("'", "''") + "','" + datada[2] + "' , " + gara + " , " + (k + 1) + ")";
                                    MainWindow._controller.EseguiQueryGenerica(sql);
                                    // A group without categories of its own takes the
                                    // competition's category list crossed with its own
                                    // qualifications: categories "A, B" with qualifications
                                    // "Q1,Q2" gives four gruppi_catqua rows.
                                    if (cat[0].Trim() == "")
                                    {
                                        for (int j = 0; j < dataTable.Rows[i][7].ToString().Trim().Split(',').Length; j++)
                                        {
                                            for (int h = 0; h < qual.Length; h++)
                                            {
                                                if (qual[h].Trim() != "")
                                                {
                                                    sql = @"INSERT into gestgaredb.gruppi_catqua values 
                                                        (" + tIdGruppi.Rows[0][0].ToString().Trim() + " , '" + dataTable.Rows[i][7].ToString().Trim().Split(',')[j].Trim().Replace("'", "''") + "', '" + qual[h].Trim().Replace("'", "''") + "')";
                                                    MainWindow._controller.EseguiQueryGenerica(sql);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With both lists present, every non-empty category is
                                        // paired with every non-empty qualification.
                                        if (qual[0].Trim() != "")
                                        {
                                            for (int g = 0; g < cat.Length; g++)
                                            {
                                                if (cat[g].Trim() != "")
                                                {
                                                    for (int h = 0; h < qual.Length; h++)
                                                    {
                                                        if (qual[h].Trim() != "")
                                                        {
                                                            sql = @"INSERT into gestgaredb.gruppi_catqua values 
                                                        (" + tIdGruppi.Rows[0][0].ToString().Trim() + " , '" + cat[g].Trim().Replace("'", "''") + "', '" + qual[h].Trim().Replace("'", "''") + "')";
                                                            MainWindow._controller.EseguiQueryGenerica(sql);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With only categories, each one gets a row with an
                                            // empty qualification.
                                            for (int h = 0; h < cat.Length; h++)
                                            {
                                                if (cat[h].Trim() != "")
                                                {
                                                    sql = @"INSERT into gestgaredb.gruppi_catqua values 
                                                        (" + tIdGruppi.Rows[0][0].ToString().Trim() + " , '" + cat[h].Trim().Replace("'", "''") + "', '')";
                                                    MainWindow._controller.EseguiQueryGenerica(sql);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }




            // Shown after the import loop even when nothing was inserted; the early returns above
            // skip it.
            System.Windows.MessageBox.Show("Elaborazione completata");

        }

        // Verifica che le parti di una data (giorno/mese/anno) contengano solo cifre
        private static bool PartiDataNumeriche(string[] parti)
        {
            // Returns true for an empty array or empty parts, since there are no characters to
            // reject.
            foreach (string parte in parti)
            {
                foreach (char c in parte)
                {
                    // Accepts ASCII digits only; signs, spaces and other digit characters fail.
                    if (c < '0' || c > '9')
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the chosen .gg25 path, or an empty string when the dialog is cancelled.
        /// </summary>
        public string SelezionaFileCry()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "File GG25 (*.gg25)|*.gg25|Tutti i file (*.*)|*.*";
            ofd.Title = "Seleziona il copia gara (.gg25)";

            if (ofd.ShowDialog() == true)
            {
                return ofd.FileName; // Restituisce il percorso completo del file
            }
            return "";
        }

        /// <summary>
        /// Returns the chosen .txt path, or an empty string on cancel.
        /// </summary>
        public string SelezionaFileTxt()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "File Fitav (*.txt)|*.txt|Tutti i file (*.*)|*.*";
            ofd.Title = "Seleziona il copia gara (.txt)";

            if (ofd.ShowDialog() == true)
            {
                return ofd.FileName; // Restituisce il percorso completo del file
            }
            return "";
        }

        /// <summary>
        /// Returns the chosen executable path, or an empty string on cancel.
        /// </summary>
        public string SelezionaMySQLDump()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "File EXE (*.exe)|*.exe|Tutti i file (*.*)|*.*";
            ofd.Title = "Seleziona MySQLDUMP";

            if (ofd.ShowDialog() == true)
            {
                return ofd.FileName; // Restituisce il percorso completo del file
            }
            return "";
        }

        /// <summary>
        /// Reset to false at the start of each send and set to true only after Send and Disconnect
        /// both succeed.
        /// </summary>
        private bool _ultimoInvioRiuscito; // Esito dell'ultimo invio email

        /// <summary>
        /// Builds a MIME message with an HTML body and an optional attachment, then sends it over
        /// SMTP with the given credentials; errors are shown in a message box instead of being
        /// thrown.
        /// </summary>
        public void InviaEmailConAllegato(string smtpServer, int smtpPort, string username, string password, string destinatario, string oggetto, string corpo, string percorsoAllegato)
        {
            _ultimoInvioRiuscito = false;
            try
            {
                var message = new MimeMessage();
                // The username serves as both the sender's display name and address.
                message.From.Add(new MailboxAddress(username, username));

                // Recipients are separated by ';'; empty entries such as the one after a trailing
                // ';' are skipped, but entries are not trimmed.
                string[] dest = destinatario.Split(';');
                for (int i = 0; i < dest.Length; i++)
                {
                    if (dest[i] != "")
                        message.To.Add(new MailboxAddress(dest[i], dest[i]));
                }

                message.Subject = oggetto;

                var builder = new BodyBuilder
                {
                    HtmlBody = corpo
                };

                // Se c'è un allegato, aggiungilo
                if (!string.IsNullOrEmpty(percorsoAllegato))
                {
                    string nomeFile = Path.GetFileName(percorsoAllegato);
                    // The file is attached as application/octet-stream under its bare file name.
                    builder.Attachments.Add(percorsoAllegato, new ContentType("application", "octet-stream")).ContentDisposition.FileName = nomeFile;
                }

                message.Body = builder.ToMessageBody();

                using (var client = new SmtpClient())
                {
                    // SecureSocketOptions.Auto lets MailKit choose implicit SSL or STARTTLS from
                    // the port and the server's capabilities.
                    client.Connect(smtpServer, smtpPort, MailKit.Security.SecureSocketOptions.Auto);
                    client.Authenticate(username, password);
                    client.Send(message);
                    client.Disconnect(true);
                    _ultimoInvioRiuscito = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in building, connecting, authenticating or sending ends up here, and
                // _ultimoInvioRiuscito stays false.
                MessageBox.Show(ex.Message);
            }
        }


        private void cbOperazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 shows the year and competition fields, 1 shows the email field, 2 hides
            // both; any other index, such as -1 when nothing is selected, leaves the controls
            // unchanged.
            switch (cbOperazione.SelectedIndex)
            {
                case 0:
                    lGG.Visibility = Visibility.Visible;
                    tAnnoGG.Visibility = Visibility.Visible;
                    tGaraGG.Visibility = Visibility.Visible;
                    lEmail.Visibility = Visibility.Hidden;
                    tEmail.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    lGG.Visibility = Visibility.Hidden;
                    tAnnoGG.Visibility = Visibility.Hidden;
                    tGaraGG.Visibility = Visibility.Hidden;
                    lEmail.Visibility = Visibility.Visible;
                    tEmail.Visibility = Visibility.Visible;
                    break;
                case 2:
                    lGG.Visibility = Visibility.Hidden;
                    tAnnoGG.Visibility = Visibility.Hidden;
                    tGaraGG.Visibility = Visibility.Hidden;
                    lEmail.Visibility = Visibility.Hidden;
                    tEmail.Visibility = Visibility.Hidden;
                    break;
            }
        }
        private void bMySqlDUMP_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the dialog stores nothing and shows no message.
            string file = SelezionaMySQLDump();
            if (file != "")
            {
                MainWindow._controller.scrivi_conf_dump(file);
                System.Windows.MessageBox.Show("Dato memorizzato");
            }

        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The culture is applied to the current thread and then edited; because both
            // properties hold this same object, the dd/MM/yyyy pattern takes effect too.
            CultureInfo newCulture = new CultureInfo("it");

            Thread.CurrentThread.CurrentUICulture = newCulture;
            Thread.CurrentThread.CurrentCulture = newCulture;
            newCulture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            // Captions come from resources after the UI culture is set, so they resolve in
            // Italian.
            tabFineGara.Header = GestGareC_View.Resources.Resource.Importa___Esporta_Gare;
            lAnnoGara.Content = GestGareC_View.Resources.Resource.Anno___Gara;
            bCerca.Content = GestGareC_View.Resources.Resource.Cerca_Gara;
            lESPORTAVSGESTGARE.Content = GestGareC_View.Resources.Resource.ESPORTA_VS_GESTGARE;
            lIMPORTADAGESTGARE.Content = GestGareC_View.Resources.Resource.IMPORTA_DA_GESTGARE;
            lESPORTAVSGG25.Content = GestGareC_View.Resources.Resource.ESPORTA_VS_GG25__Copia_Gara_;
            lIMPORTADAGG25.Content = GestGareC_View.Resources.Resource.IMPORTA_DA_GG25__ripristino_Copia_Gara_;
            lEmail_Copy1.Content = GestGareC_View.Resources.Resource.Messaggio23;
            TabAdeguaFileFITAV.Header = GestGareC_View.Resources.Resource.Adegua_File_FITAV;
            
            lSelezionailfile.Content = GestGareC_View.Resources.Resource.Seleziona_il_file;
            bCercaFitavTessera.Content = GestGareC_View.Resources.Resource.Cerca;
            bConvertiFitavTessera.Content = GestGareC_View.Resources.Resource.Converti;
            TabImportadaFileFITAV.Header = GestGareC_View.Resources.Resource.Importa_da_File_FITAV___txt_;
            lSelezionailfile2.Content = GestGareC_View.Resources.Resource.Seleziona_il_file;
            bCercaFitav.Content = GestGareC_View.Resources.Resource.Cerca;
            bImportaFitav.Content = GestGareC_View.Resources.Resource.Importa;
            TabFederazione.Header = GestGareC_View.Resources.Resource.Federazione;
            
            bImportaGare.Content = GestGareC_View.Resources.Resource.Conferma;


            bMySqlDUMP.Content = GestGareC_View.Resources.Resource.Seleziona___;
            bEseguiBackup.Content = GestGareC_View.Resources.Resource.Esegui_Backup;

            // Shows the dump executable path stored by bMySqlDUMP_Click, read without decryption.
            string file2 = MainWindow._controller.leggi_ini_File_no_cry("GestGareCMySQLdump.ini", "Generale", "MySQLDump");
            tMySqlDump.Text = file2;

        }

        /// <summary>
        /// Runs the command the controller builds for one database and writes its standard output
        /// to a timestamped .sql file in the backup folder.
        /// </summary>
        private void creabk(string database, string mysqlpath)
        {
            var psi = new ProcessStartInfo();
            var proc = new Process();

            // Creates the backup folder on first use.
            if (!Directory.Exists("C:/GestGare25/Backup"))
            {
                Directory.CreateDirectory("C:/GestGare25/Backup");
            }

            psi.FileName = MainWindow._controller.chiamata_backup(database, mysqlpath);

            psi.CreateNoWindow = false;
            // UseShellExecute must be false for standard output to be redirected.
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.Verb = "runas";
            proc.StartInfo = psi;
            proc.Start();

            // Reads all output before WaitForExit, so the process cannot stall on a full output
            // pipe while this thread waits.
            string data = proc.StandardOutput.ReadToEnd();
            // The timestamp uses dots instead of colons, which are not allowed in Windows file
            // names, giving names like "…_gestgaredb.sql".
            File.WriteAllText("c:\\GestGare25\\Backup\\" + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + "_" + database + ".sql", data);

            proc.WaitForExit();
        }
        private void bEseguiBackup_Click(object sender, RoutedEventArgs e)
        {
            // Dumps the three databases one after another on the UI thread; an unset path does
            // nothing and shows no message.
            string mysqldump = MainWindow._controller.leggi_ini_File_no_cry("GestGareCMySQLdump.ini", "Generale", "MySQLDump");
            if (mysqldump != "")
            {
                creabk("gestgaredb", mysqldump);
                creabk("visgare", mysqldump);
                creabk("gestpremi", mysqldump);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void EsportaGG25_Click(object sender, RoutedEventArgs e)
        {
            copiagara();

        }

        /// <summary>
        /// The label holds the chosen path, so a cancelled dialog leaves it empty and triggers the
        /// prompt.
        /// </summary>
        private void ImportaGG25_Click(object sender, RoutedEventArgs e)
        {
            lCry.Content = SelezionaFileCry();
            if (lCry.Content.ToString().Trim() != "")
            {
                importagara(lCry.Content.ToString().Trim());
            }
            else
            {

                MessageBox.Show("Prego Selezionare il Copia Gara");
            }

        }

        private void EsportaVsGG_Click(object sender, RoutedEventArgs e)
        {
            ribalta();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void daGGaGG25_Click(object sender, RoutedEventArgs e)
        {
            _daGGaGG25();
        }

        /// <summary>
        /// Opens the ImportaIscrittiDaGestGare window modally and returns when it closes.
        /// </summary>
        private void _daGGaGG25()
        {
            int n = 0;
            ImportaIscrittiDaGestGare i = new ImportaIscrittiDaGestGare();

            i.ShowDialog();
        }

        /// <summary>
        /// Shows the chosen .txt path in the label, or clears it when the dialog is cancelled.
        /// </summary>
        private void bCercaFitav_Click(object sender, RoutedEventArgs e)
        {
            lFileFitav.Content = SelezionaFileTxt();
        }
    }
}
