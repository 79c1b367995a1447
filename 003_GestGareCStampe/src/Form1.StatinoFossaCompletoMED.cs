/*
 * Builds and shows or prints the per-squad score sheet for one print job. StatinoFossaCompletoMED
 * opens a MySQL connection from encrypted INI settings and reads the job's rows. It unpacks each
 * pipe-delimited row into a fixed column layout and fills in each series' description and start
 * time. It then derives the event name and the shooters' sex, loads a Crystal report and sets its
 * P1–P25 column headers, and either leaves it in the viewer or sends it to the default printer.
 * The helpers query, eseguiinsert and scrivilog, the AES pair and IniFile supply the database
 * access, error logging and configuration that this flow and other forms share.
 */
using CrystalDecisions.CrystalReports.Engine;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Security.Cryptography;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Uses the form fields id, anno, gara and modostampa and the viewer crptw. Any exception
        /// in the database or report steps is caught once at the end, logged to the errori table
        /// and reported with a generic message.
        /// </summary>
        private void StatinoFossaCompletoMED()
        {

            //carico la connectstring
            string sql = "";
            // The INI file name is relative, so FileInfo resolves it against the process's current
            // directory. Each value is stored Base64 and encrypted, and is decrypted with the same
            // passphrase used by scrivilog.
            GestGareC_Stampe.Form1.IniFile ini = new GestGareC_Stampe.Form1.IniFile("GestGareCMySQL.ini");
            string par1 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string par2 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string par3 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string par4 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            // An SSLMode of "S" or an empty value enables SslMode=Required, and anything else
            // leaves it unset. AES_Decrypt returns "" when a key is missing or cannot be
            // decrypted, so such cases also require SSL.
            string par5 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connectionString = "server=" + par1 + ";database=" + "gestgaredb;uid=" + par2 + @";port=" + par4 + @";UseCompression=True;Pwd=" + par3 + @";" +
                ((par5 == "S" || par5 == "") ? "SslMode=Required;" : "");
            // sql holds the text of the most recent statement so the catch block can log which
            // query failed.
            try
            {
                // The connection stays open for the whole method because query reuses it for every
                // lookup.
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                   
                    //-------carico la stampa
                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    // Rows come back ordered by Progressivo, so the report lists them in the
                    // sequence the print job stored them.
                    DataTable dtstampe = query(sql, connection, new MySqlParameter("@id", this.id));

                    //ricopio la datatatable in una nuova per poter aggiungere le colonne
                    DataTable dtstampeOrdinato = new DataTable();
                    // Column positions matter. Row fields are copied by index into the first
                    // columns, so Anno is index 0, S1–S25 are 10–34, Zeri/Ok/Giuria are 35–37, ID
                    // is 38, OraSerie 39, Pettorale 40 and Descrizione 41.
                    dtstampeOrdinato.Columns.Add("Anno");
                    dtstampeOrdinato.Columns.Add("Gara");
                    dtstampeOrdinato.Columns.Add("Data");
                    dtstampeOrdinato.Columns.Add("Campo");
                    dtstampeOrdinato.Columns.Add("Batteria");
                    dtstampeOrdinato.Columns.Add("Squadra");
                    dtstampeOrdinato.Columns.Add("Serie");
                    dtstampeOrdinato.Columns.Add("Posizione");
                    dtstampeOrdinato.Columns.Add("Tiratore");
                    dtstampeOrdinato.Columns.Add("Categoria");
                    dtstampeOrdinato.Columns.Add("S1");
                    dtstampeOrdinato.Columns.Add("S2");
                    dtstampeOrdinato.Columns.Add("S3");
                    dtstampeOrdinato.Columns.Add("S4");
                    dtstampeOrdinato.Columns.Add("S5");
                    dtstampeOrdinato.Columns.Add("S6");
                    dtstampeOrdinato.Columns.Add("S7");
                    dtstampeOrdinato.Columns.Add("S8");
                    dtstampeOrdinato.Columns.Add("S9");
                    dtstampeOrdinato.Columns.Add("S10");
                    dtstampeOrdinato.Columns.Add("S11");
                    dtstampeOrdinato.Columns.Add("S12");
                    dtstampeOrdinato.Columns.Add("S13");
                    dtstampeOrdinato.Columns.Add("S14");
                    dtstampeOrdinato.Columns.Add("S15");
                    dtstampeOrdinato.Columns.Add("S16");
                    dtstampeOrdinato.Columns.Add("S17");
                    dtstampeOrdinato.Columns.Add("S18");
                    dtstampeOrdinato.Columns.Add("S19");
                    dtstampeOrdinato.Columns.Add("S20");
                    dtstampeOrdinato.Columns.Add("S21");
                    dtstampeOrdinato.Columns.Add("S22");
                    dtstampeOrdinato.Columns.Add("S23");
                    dtstampeOrdinato.Columns.Add("S24");
                    dtstampeOrdinato.Columns.Add("S25");
                    dtstampeOrdinato.Columns.Add("Zeri");
                    dtstampeOrdinato.Columns.Add("Ok");
                    dtstampeOrdinato.Columns.Add("Giuria");

                    // ID is the only typed column. A non-numeric value assigned here would throw
                    // and abort the whole print through the outer catch.
                    dtstampeOrdinato.Columns.Add("ID", typeof(int));
                    dtstampeOrdinato.Columns.Add("OraSerie");

                    dtstampeOrdinato.Columns.Add("Pettorale");
                    dtstampeOrdinato.Columns.Add("Descrizione");

                    // A single-row table that feeds the report's first subreport with the venue
                    // header.
                    DataTable dt_SedeGara = new DataTable();
                    dt_SedeGara.Columns.Add("Sede");
                    dt_SedeGara.Columns.Add("Disciplina");
                    dt_SedeGara.Columns.Add("Nome_Evento");
                    dt_SedeGara.Columns.Add("Gruppo");
                    dt_SedeGara.Columns.Add("Match");

                    DataTable dtProgramma;
                    DataTable dtSpecialita;
                    DataTable dtImpostazioni;
                    DataTable dtSchemi;

                    for (int ri = 0; ri < dtstampe.Rows.Count; ri++)
                    {
                        // Column 2 of stamperiga holds one sheet row as pipe-separated fields.
                        // Assigning anno and gara here updates the form fields, so after the loop
                        // they hold the last row's year and competition, and those values drive
                        // the later programma, schemipedane and iscrizioni lookups.
                        string[] ry = dtstampe.Rows[ri][2].ToString().Trim().Split('|');
                        anno = ry[0];
                        gara = ry[1];
                        DataRow dr = dtstampeOrdinato.NewRow();
                        //inserisco la descrizione della serie
                        for (int c = 0; c < ry.Length-3; c++)
                        {
                            // Only the first Length-3 fields are copied by position. For example,
                            // a row of 41 fields fills columns 0–37 (through Giuria).
                            dr[c] = ry[c];
                        }
                        // The second-to-last field goes into column Length-1. With 41 fields,
                        // ry[39] lands in column 40, Pettorale, and ID and OraSerie are left for
                        // later steps.
                        dr[ry.Length - 1] = ry[ry.Length - 2];

                        //dichiaro
                        string squadraRiga = dr["Squadra"].ToString().Trim();
                        string serieRiga = dr["Serie"].ToString().Trim();
                        string descrizioneRiga = "";

                        //leggo la descrizione in tabella batterie
                        sql = "SELECT Descrizione FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Squadra = @squadra AND Serie = @serie";
                        // Looks up the series description by year, competition, squad and series.
                        // If no match is found, the description stays empty rather than failing.
                        DataTable dtdescrizioneSerie = query(sql, connection,
                            new MySqlParameter("@anno", anno),
                            new MySqlParameter("@gara", gara),
                            new MySqlParameter("@squadra", squadraRiga),
                            new MySqlParameter("@serie", serieRiga));

                        if (dtdescrizioneSerie.Rows.Count > 0)
                        {
                            descrizioneRiga = dtdescrizioneSerie.Rows[0]["Descrizione"].ToString().Trim();
                        }

                        dr["Descrizione"] = descrizioneRiga;

                        dtstampeOrdinato.Rows.Add(dr);
                    }

                    if (dtstampeOrdinato.Rows.Count > 0)
                    {
                        var rows = dtstampeOrdinato.Rows;
                        // A second pass makes one query per row to copy the batterie start time
                        // into OraSerie. The locals anno and gara read from each row shadow the
                        // form fields only inside this loop.
                        for (int i = 0; i < rows.Count; i++)
                        {
                            string anno = rows[i]["Anno"].ToString().Trim();
                            string gara = rows[i]["Gara"].ToString().Trim();
                            string serie = rows[i]["Serie"].ToString().Trim();
                            string squadra = rows[i]["Squadra"].ToString().Trim();

                            string sqlOra = @"
                                     SELECT Orario 
                                     FROM gestgaredb.batterie 
                                     WHERE Anno = @anno AND Gara = @gara AND Serie = @serie AND Squadra = @squadra 
                                     LIMIT 1";

                            DataTable dtOra = query(sqlOra, connection,
                                new MySqlParameter("@anno", anno),
                                new MySqlParameter("@gara", gara),
                                new MySqlParameter("@serie", serie),
                                new MySqlParameter("@squadra", squadra));

                            if (dtOra.Rows.Count > 0)
                            {
                                // If no batterie row matches, OraSerie stays empty for that row.
                                rows[i]["OraSerie"] = dtOra.Rows[0]["Orario"].ToString().Trim();
                            }
                        }
                    }

                    //Recupero i parametri della specialità
                    sql = "select * from programma where Anno = @anno and Gara = @gara";

                    // If programma has no row for this year and competition, Rows[0] on the next
                    // line throws and the whole print ends in the outer catch.
                    dtProgramma = query(sql, connection, new MySqlParameter("@anno", this.anno), new MySqlParameter("@gara", this.gara));

                    sql = "select Descrizione from tabspecialita where Codice = @codice";
                    // The specialty code from the competition program picks the discipline
                    // description used as the event name.
                    dtSpecialita = query(sql, connection, new MySqlParameter("@codice", dtProgramma.Rows[0]["Specialita"].ToString().Trim()));

                    // dtImpostazioni is loaded but not read again in this method.
                    sql = "select * from impostazioni";
                    dtImpostazioni = query(sql, connection);

                    sql = "SELECT * FROM gestgaredb.schemipedane where anno = @anno and Gara = @gara";
                    dtSchemi = query(sql, connection, new MySqlParameter("@anno", this.anno), new MySqlParameter("@gara", this.gara));

                    string sesso = "";

                    // Counts male and female registrations in one query. Conditional SUMs return
                    // NULL instead of 0 when no rows match, hence the DBNull checks below.
                    sql = "SELECT " +
                          "SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'M' THEN 1 ELSE 0 END) AS NumM," +
                          "SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'F' THEN 1 ELSE 0 END) AS NumF " +
                          "FROM gestgaredb.iscrizioni " +
                          "WHERE Anno = @anno AND Gara = @gara";

                    DataTable dtSesso = query(sql, connection, new MySqlParameter("@anno", this.anno), new MySqlParameter("@gara", this.gara));

                    int numUomini = 0;
                    int numDonne = 0;
                    if (dtSesso.Rows.Count > 0)
                    {
                        if (dtSesso.Rows[0]["NumM"] != DBNull.Value)
                            numUomini = Convert.ToInt32(dtSesso.Rows[0]["NumM"]);
                        if (dtSesso.Rows[0]["NumF"] != DBNull.Value)
                            numDonne = Convert.ToInt32(dtSesso.Rows[0]["NumF"]);
                    }

                    // "Men" or "Woman" is chosen only when every counted entrant has the same sex.
                    // For example, 12 M and 0 F gives "Men", while 12 M and 3 F, or no
                    // registrations, gives "". The value is computed but not passed to the report
                    // here.
                    if (numUomini > 0 && numDonne == 0)
                    {
                        sesso = "Men";
                    }
                    else if (numDonne > 0 && numUomini == 0)
                    {
                        sesso = "Woman";
                    }
                    else
                    {
                        sesso = ""; // caso misto o nessun tiratore
                    }

                    string speEvento = "";
                    // The specialty name is compared ignoring case. "FOSSA OLIMPICA" becomes
                    // "Trap", "SKEET" becomes "Skeet", and any other description is shown trimmed
                    // but unchanged.
                    if (dtSpecialita.Rows.Count > 0 && dtSpecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        speEvento = dtSpecialita.Rows[0]["Descrizione"].ToString().Trim();

                        // MODIFICA: sostituzione nome evento
                        if (speEvento.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            speEvento = "Trap"; 
                        }
                        else if (speEvento.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            speEvento = "Skeet"; 
                        }
                    }

                    // Venue and discipline are fixed strings. Gruppo and Match are left blank for
                    // the subreport.
                    DataRow drSede = dt_SedeGara.NewRow();
                    drSede["Sede"] = "Green Hill Shooting Range";
                    drSede["Disciplina"] = "Shooting";
                    drSede["Nome_Evento"] = speEvento;
                    drSede["Gruppo"] = "";
                    drSede["Match"] = "";
                    dt_SedeGara.Rows.Add(drSede);

                    StatinoMED_RPT mab = new StatinoMED_RPT();
                    // The main section binds to the report's table named "DataTable1", so the
                    // column names built above must match the fields that table defines.
                    mab.Database.Tables["DataTable1"].SetDataSource(dtstampeOrdinato);
                    mab.Subreports[0].SetDataSource(dt_SedeGara);
                    // MakeaBreak "0" numbers the 25 target headers 1 to 25 in order. "1" takes
                    // them from the competition's SchemaMab layout. Any other value sets no P
                    // parameters.
                    if (dtProgramma.Rows[0]["MakeaBreak"].ToString().Trim() == "0")
                    {
                        mab.SetParameterValue("P1", "1");
                        mab.SetParameterValue("P2", "2");
                        mab.SetParameterValue("P3", "3");
                        mab.SetParameterValue("P4", "4");
                        mab.SetParameterValue("P5", "5");
                        mab.SetParameterValue("P6", "6");
                        mab.SetParameterValue("P7", "7");
                        mab.SetParameterValue("P8", "8");
                        mab.SetParameterValue("P9", "9");
                        mab.SetParameterValue("P10", "10");
                        mab.SetParameterValue("P11", "11");
                        mab.SetParameterValue("P12", "12");
                        mab.SetParameterValue("P13", "13");
                        mab.SetParameterValue("P14", "14");
                        mab.SetParameterValue("P15", "15");
                        mab.SetParameterValue("P16", "16");
                        mab.SetParameterValue("P17", "17");
                        mab.SetParameterValue("P18", "18");
                        mab.SetParameterValue("P19", "19");
                        mab.SetParameterValue("P20", "20");
                        mab.SetParameterValue("P21", "21");
                        mab.SetParameterValue("P22", "22");
                        mab.SetParameterValue("P23", "23");
                        mab.SetParameterValue("P24", "24");
                        mab.SetParameterValue("P25", "25");
                    }
                    else if (dtProgramma.Rows[0]["MakeaBreak"].ToString().Trim() == "1")
                    {
                        // SchemaMab is a dash-separated list read from the first schemipedane row.
                        // For example, "3-1-2" sets P1=3, P2=1 and P3=2 and leaves P4–P25 unset.
                        // Entries beyond the 25th are ignored.
                        if (dtSchemi.Rows.Count > 0)
                        {
                            string schema25 = dtSchemi.Rows[0]["SchemaMab"].ToString();
                            string[] array = schema25.Split('-');
                            if (array.Count() >= 1) mab.SetParameterValue("P1", array[0]);
                            if (array.Count() >= 2) mab.SetParameterValue("P2", array[1]);
                            if (array.Count() >= 3) mab.SetParameterValue("P3", array[2]);
                            if (array.Count() >= 4) mab.SetParameterValue("P4", array[3]);
                            if (array.Count() >= 5) mab.SetParameterValue("P5", array[4]);
                            if (array.Count() >= 6) mab.SetParameterValue("P6", array[5]);
                            if (array.Count() >= 7) mab.SetParameterValue("P7", array[6]);
                            if (array.Count() >= 8) mab.SetParameterValue("P8", array[7]);
                            if (array.Count() >= 9) mab.SetParameterValue("P9", array[8]);
                            if (array.Count() >= 10) mab.SetParameterValue("P10", array[9]);
                            if (array.Count() >= 11) mab.SetParameterValue("P11", array[10]);
                            if (array.Count() >= 12) mab.SetParameterValue("P12", array[11]);
                            if (array.Count() >= 13) mab.SetParameterValue("P13", array[12]);
                            if (array.Count() >= 14) mab.SetParameterValue("P14", array[13]);
                            if (array.Count() >= 15) mab.SetParameterValue("P15", array[14]);
                            if (array.Count() >= 16) mab.SetParameterValue("P16", array[15]);
                            if (array.Count() >= 17) mab.SetParameterValue("P17", array[16]);
                            if (array.Count() >= 18) mab.SetParameterValue("P18", array[17]);
                            if (array.Count() >= 19) mab.SetParameterValue("P19", array[18]);
                            if (array.Count() >= 20) mab.SetParameterValue("P20", array[19]);
                            if (array.Count() >= 21) mab.SetParameterValue("P21", array[20]);
                            if (array.Count() >= 22) mab.SetParameterValue("P22", array[21]);
                            if (array.Count() >= 23) mab.SetParameterValue("P23", array[22]);
                            if (array.Count() >= 24) mab.SetParameterValue("P24", array[23]);
                            if (array.Count() >= 25) mab.SetParameterValue("P25", array[24]);
                        }
                    }
                    // The source is cleared before being reassigned so the viewer drops the
                    // previous document and redraws the new one.
                    crptw.ReportSource = null;
                    crptw.ReportSource = mab;
                    // "ANT" is preview only, leaving the report in the viewer. "STM" prints
                    // without showing the form.
                    if (this.modostampa == "ANT")
                    {
                    }
                    else if (this.modostampa == "STM")
                    {
                        try
                        {

                            // Ottieni il nome della stampante predefinita
                            mab.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            mab.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one copy of all pages, with collation off.
                            mab.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            // Print failures are shown locally instead of being logged, and the
                            // form still closes afterwards.
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the exception message with the last SQL text, and the year
                // and competition. An empty anno or gara is logged as "0".
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Writes one row to gestgaredb.errori, timestamped by the server with NOW(). The arguments
        /// are, in order, procedure name, description, year and competition.
        /// </summary>
        private void scrivilog(string a, string b, string c, string d)
        {
            GestGareC_Stampe.Form1.IniFile ini = new GestGareC_Stampe.Form1.IniFile("GestGareCMySQL.ini");
            string par1 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string par2 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string par3 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string par4 = GestGareC_Stampe.Form1.AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            // Unlike the report connection, this one always uses SslMode=Required and ignores the
            // SSLMode setting.
            string connectionString = "server=" + par1 + "; database=" + "gestgaredb;uid=" + par2 + ";port=" + par4 + ";UseCompression=True;Pwd=" + par3 + @";SslMode=Required";
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    string sql = @"
                    INSERT INTO gestgaredb.errori (DataOra, Procedura, Descrizione, Anno, Gara)
                    VALUES (NOW(),
                    @procedura,
                    @descrizione,
                    @anno,
                    @gara)";
                    // The boolean result is discarded. A failed insert is silent, and a failure to
                    // connect is also swallowed by the catch below.
                    var test = eseguiinsert(sql, connection,
                        new MySqlParameter("@procedura", a),
                        new MySqlParameter("@descrizione", b),
                        new MySqlParameter("@anno", c),
                        new MySqlParameter("@gara", d));
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }
        /// <summary>
        /// Runs a parameterised SELECT on the caller's open connection and returns the rows in a
        /// new DataTable. Exceptions are not caught here, so they reach the caller's handler.
        /// </summary>
        private DataTable query(string sql, MySqlConnection connection, params MySqlParameter[] parametri)
        {
            MySqlDataAdapter dataAdapter = new MySqlDataAdapter();
            dataAdapter.SelectCommand = new MySqlCommand(sql, connection);
            // The caller's parameter objects are attached to this command. Each query call in this
            // file builds fresh MySqlParameter instances for that reason.
            dataAdapter.SelectCommand.Parameters.AddRange(parametri);
            DataTable dataTable = new DataTable();
            dataAdapter.Fill(dataTable);
            return dataTable;
        }
        /// <summary>
        /// Runs a non-query statement and reports success as true or false instead of throwing. Any
        /// exception, including a lost connection, yields false.
        /// </summary>
        private bool eseguiinsert(string sql, MySqlConnection connection, params MySqlParameter[] parametri)
        {
            try
            {
                MySqlCommand command = new MySqlCommand(sql, connection);
                command.Parameters.AddRange(parametri);
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the Base64 ciphertext of input, or "" if anything throws. Only ASCII text
        /// round-trips, since other characters are encoded as '?'.
        /// </summary>
        public static string AES_Encrypt(string input, string pass)
        {
            RijndaelManaged AES = new RijndaelManaged();
            MD5CryptoServiceProvider Hash_AES = new MD5CryptoServiceProvider();
            string result = "";
            try
            {
                byte[] hash = new byte[32];
                // The 16-byte MD5 digest of the passphrase fills indexes 0–15 and is copied again
                // starting at index 15. That makes a 32-byte key whose index 15 holds the digest's
                // first byte and whose index 31 stays zero. AES_Decrypt builds the key the same
                // way, so both must change together.
                byte[] temp = Hash_AES.ComputeHash(ASCIIEncoding.ASCII.GetBytes(pass));
                Array.Copy(temp, 0, hash, 0, 16);
                Array.Copy(temp, 0, hash, 15, 16);
                AES.Key = hash;
                // ECB mode with the default padding encrypts each 16-byte block on its own and
                // needs no IV to decrypt.
                AES.Mode = CipherMode.ECB;
                ICryptoTransform DESEncrypter = AES.CreateEncryptor();
                byte[] Buffer = ASCIIEncoding.ASCII.GetBytes(input);
                result = Convert.ToBase64String(DESEncrypter.TransformFinalBlock(Buffer, 0, Buffer.Length));
                return result;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Reverses AES_Encrypt. Invalid Base64, a wrong passphrase (which usually fails the
        /// padding check) or an empty input all return "" instead of throwing.
        /// </summary>
        public static string AES_Decrypt(string input, string pass)
        {
            RijndaelManaged AES = new RijndaelManaged();
            MD5CryptoServiceProvider Hash_AES = new MD5CryptoServiceProvider();
            string result = "";
            try
            {
                byte[] hash = new byte[32];
                byte[] temp = Hash_AES.ComputeHash(ASCIIEncoding.ASCII.GetBytes(pass));
                Array.Copy(temp, 0, hash, 0, 16);
                Array.Copy(temp, 0, hash, 15, 16);
                AES.Key = hash;
                AES.Mode = CipherMode.ECB;
                ICryptoTransform DESDecrypter = AES.CreateDecryptor();
                byte[] Buffer = Convert.FromBase64String(input);
                result = ASCIIEncoding.ASCII.GetString(DESDecrypter.TransformFinalBlock(Buffer, 0, Buffer.Length));
                return result;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Reads and writes a Windows INI file through the Win32 profile API. When no section is
        /// given, the executing assembly's name is used as the section.
        /// </summary>
        public class IniFile
        {
            string Path;
            string EXE = Assembly.GetExecutingAssembly().GetName().Name;

            [DllImport("kernel32", CharSet = CharSet.Unicode)]
            static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

            [DllImport("kernel32", CharSet = CharSet.Unicode)]
            static extern int GetPrivateProfileString(string Section, string Key,
                string Default, StringBuilder RetVal, int Size, string FilePath);

            public IniFile(string IniPath = null)
            {
                // Without a path, the file is named after the assembly (for example "App.ini").
                // Either form is made absolute against the current working directory.
                Path = new FileInfo(IniPath ?? EXE + ".ini").FullName;
            }

            public string Read(string Key, string Section = null)
            {
                // Values longer than 254 characters are cut off, since the buffer holds 255
                // characters including the terminator. A missing key or file returns "".
                var RetVal = new StringBuilder(255);
                GetPrivateProfileString(Section ?? EXE, Key, "", RetVal, 255, Path);
                return RetVal.ToString();
            }

            public void Write(string Key, string Value, string Section = null)
            {
                WritePrivateProfileString(Section ?? EXE, Key, Value, Path);
            }

            public void DeleteKey(string Key, string Section = null)
            {
                // Writing a null value asks the profile API to remove the key.
                Write(Key, null, Section ?? EXE);
            }

            public void DeleteSection(string Section = null)
            {
                // A null key removes the whole section.
                Write(null, null, Section ?? EXE);
            }

            public bool KeyExists(string Key, string Section = null)
            {
                // A key whose stored value is empty is reported as absent.
                return Read(Key, Section).Length > 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer-generated layout. The report viewer crptw fills the form, and Form1_Load and
        /// crptw_Load are the startup hooks.
        /// </summary>
        private void InitializeComponent()
        {
            this.crptw = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();
            // 
            // crptw
            // 
            this.crptw.ActiveViewIndex = -1;
            this.crptw.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crptw.Cursor = System.Windows.Forms.Cursors.Default;
            this.crptw.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crptw.Location = new System.Drawing.Point(0, 0);
            this.crptw.Name = "crptw";
            this.crptw.Size = new System.Drawing.Size(926, 531);
            this.crptw.TabIndex = 0;
            this.crptw.Load += new System.EventHandler(this.crptw_Load);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(926, 531);
            this.Controls.Add(this.crptw);
            this.Name = "Form1";
            this.Text = "GestGareC - Anteprima Stampe";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Returns a new list with letter-initial entries first, sorted by the default string
        /// comparison, then digit-initial entries in numeric order. Empty strings and entries
        /// starting with any other character are dropped. For example, ["10","B","2","","A","#x"]
        /// gives ["A","B","2","10"].
        /// </summary>
        internal static List<string> dl(List<string> lista)
        {
            List<string> letters = new List<string>();
            List<string> digits = new List<string>();

            // Step 1: Separate strings
            foreach (var item in lista)
            {
                // An empty string is skipped before item[0] is read, which would otherwise throw.
                if (item != "")
                {
                    char first = item[0];

                    if (Char.IsLetter(first))
                        letters.Add(item);
                    else if (Char.IsDigit(first))
                        digits.Add(item);
                }
            }

            // Step 2: Sort alphabetical
            letters.Sort();

            // Step 3: Sort numeric by integer value
            digits.Sort((a, b) =>
            {
                int numA, numB;
                // Entries such as "12A" start with a digit but do not parse as integers.
                bool isA = int.TryParse(a, out numA);
                bool isB = int.TryParse(b, out numB);

                // A numeric comparison is used only when both sides parse. For example, "2" sorts
                // before "10". If either side fails to parse, the pair is compared as strings, so
                // "10" sorts before "1A".
                if (isA && isB)
                    return numA.CompareTo(numB);
                else
                    return a.CompareTo(b); // fallback to string comparison
            });

            // Step 4: Combine
            List<string> finalList = new List<string>();
            // Letters come before digits in the output regardless of how the input was ordered,
            // and the input list is left unchanged.
            foreach (var item in letters) finalList.Add(item);
            foreach (var item in digits) finalList.Add(item);
            List<string> lista1 = finalList;
            return lista1;
        }
    }
}
