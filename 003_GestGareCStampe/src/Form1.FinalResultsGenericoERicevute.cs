using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Reflection;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions;
using CrystalDecisions.Windows;
using CrystalDecisions.ReportSource;



namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Runs a parameterised query on an already open connection and returns every row in a new
        /// DataTable. The caller keeps ownership of the connection. With no parameters the command
        /// runs as written.
        /// </summary>
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsMX8MED.cs
        private DataTable queryParametri(string sql, MySqlConnection conn, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
#endif

        private void FinalResultsGenerico()
        {

           
            string query_ = "";
            Form1.IniFile ini = new Form1.IniFile("GestGareCMySQL.ini");

            string ip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string sslmode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // SslMode=Required is added when the setting is "S" or empty. Any other value leaves
            // the connector's default SSL behaviour in place.
            string strConn = "server=" + ip + ";database=gestgaredb;uid=" + utente + ";port=" + porta+ ";UseCompression=True;Pwd=" + pwd + ";" + ((sslmode == "S" || sslmode == "") ? "SslMode=Required;" : "");
            try
            {

                using (MySqlConnection conn = new MySqlConnection(strConn))
                {

                    conn.Open();

                    query_ = "select * from gestgaredb.stampetestata where id = @id";
                    DataTable dtData = queryParametri(query_, conn, new MySqlParameter("@id", id));

                    // Rows[0] throws when no stampetestata row matches id. The outer catch then
                    // logs the failure and shows the generic message.
                    string descrizione = dtData.Rows[0]["Descrizione"].ToString();

                    string[] parti = descrizione.Split('-');

                    // A description with fewer than three '-' separated parts leaves the missing
                    // fields empty instead of throwing. Gruppo is only copied into each output
                    // row.
                    string anno = (parti.Length > 0) ? parti[0].Trim() : "";
                    string gara = (parti.Length > 1) ? parti[1].Trim() : "";
                    string gruppo = (parti.Length > 2) ? parti[2].Trim() : "";

                    query_ = @"
                             SELECT 
                                   gestgaredb.iscrizioni.Cognome_Nome,
                                   gestgaredb.iscrizioni.Tessera,
                                   gestgaredb.iscrizioni.Categoria,
                                   gestgaredb.iscrizioni.Qualifica,
                                   gestgaredb.iscrizioni.Nazione,
                                   gestgaredb.batterie.Serie,
                                   gestgaredb.batterie_posizione.*
                               FROM 
                                   gestgaredb.batterie_posizione
                               JOIN 
                                    gestgaredb.iscrizioni 
                                 ON gestgaredb.batterie_posizione.Progressivo = gestgaredb.iscrizioni.Progressivo 
                                AND gestgaredb.batterie_posizione.Reiscrizione = gestgaredb.iscrizioni.Reiscrizione
                               JOIN 
                                    gestgaredb.batterie 
                                 ON gestgaredb.batterie_posizione.IDBatteria = gestgaredb.batterie.ID
                              WHERE 
                                    gestgaredb.batterie.Serie IN ('J', 'K', 'L', 'M', 'I','B')
                                AND gestgaredb.batterie.Anno = @anno
                                AND gestgaredb.batterie.Gara = @gara
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";

                    DataTable dt = queryParametri(query_, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    DataTable dtnew = new DataTable();
                    dtnew.Columns.Add("Anno");
                    dtnew.Columns.Add("Gara");
                    dtnew.Columns.Add("Gruppo");
                    dtnew.Columns.Add("Rank");
                    dtnew.Columns.Add("Bib No");
                    dtnew.Columns.Add("Name");
                    dtnew.Columns.Add("Nat");
                    // These loop bounds create 25, 5, 5, 5 and 10 phase columns. The caps in the
                    // splitting loops must keep matching these counts.
                    for (int i = 1; i < 26; i++)
                    {
                        dtnew.Columns.Add("PrimaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dtnew.Columns.Add("SecondaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dtnew.Columns.Add("TerzaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dtnew.Columns.Add("QuartaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 11; i++)
                    {
                        dtnew.Columns.Add("QuintaFase" + i.ToString().Trim());
                    }
                    dtnew.Columns.Add("Total", typeof(int));
                    dtnew.Columns.Add("Shoot-Off");
                    dtnew.Columns.Add("TotaleFittizzio", typeof(int));


                    DataTable tempGrouped = new DataTable();
                    tempGrouped.Columns.Add("Rank");
                    tempGrouped.Columns.Add("Bib No");
                    tempGrouped.Columns.Add("Tiratore");
                    tempGrouped.Columns.Add("Naz");
                    tempGrouped.Columns.Add("SerieI");
                    tempGrouped.Columns.Add("BuoniI");
                    tempGrouped.Columns.Add("SerieJ");
                    tempGrouped.Columns.Add("BuoniJ");
                    tempGrouped.Columns.Add("Seriek");
                    tempGrouped.Columns.Add("Buonik");
                    tempGrouped.Columns.Add("SerieL");
                    tempGrouped.Columns.Add("BuoniL");
                    tempGrouped.Columns.Add("SerieM");
                    tempGrouped.Columns.Add("BuoniM");
                    tempGrouped.Columns.Add("BuoniB");

                    // Struttura intermedia per aggregare per concorrente
                    Dictionary<string, DataRow> tiratoriDict = new Dictionary<string, DataRow>();

                    foreach (DataRow r in dt.Rows)
                    {
                        string nome = r["Cognome_Nome"].ToString();

                        // Shooters are grouped by Cognome_Nome only. Two entrants with the same
                        // name merge into one row, and Bib No and Nazione come from the first row
                        // seen for that name.
                        if (!tiratoriDict.ContainsKey(nome))
                        {
                            DataRow newRow = tempGrouped.NewRow();
                            newRow["Bib No"] = r["Pettorale"].ToString();
                            newRow["Tiratore"] = nome;
                            newRow["Naz"] = r["Nazione"].ToString();
                            tempGrouped.Rows.Add(newRow);
                            tiratoriDict[nome] = newRow;
                        }

                        DataRow target = tiratoriDict[nome];

                        string serie = r["Serie"].ToString().Trim().ToUpper();
                        string piatelli1 = r["Piattelli1"].ToString();
                        string buoni = r["Buoni"].ToString();

                        // A second row of the same series for one shooter overwrites the first, so
                        // only the last row read for each series is kept.
                        if (serie == "I")
                        {
                            target["SerieI"] = piatelli1;
                            target["BuoniI"] = buoni;
                        }
                        else if (serie == "J")
                        {
                            target["SerieJ"] = piatelli1;
                            target["BuoniJ"] = buoni;
                        }
                        else if (serie == "K")
                        {
                            target["Seriek"] = piatelli1;
                            target["Buonik"] = buoni;
                        }
                        else if (serie == "L")
                        {
                            target["SerieL"] = piatelli1;
                            target["BuoniL"] = buoni;
                        }
                        else if (serie == "M")
                        {
                            target["SerieM"] = piatelli1;
                            target["BuoniM"] = buoni;
                        }
                        else if (serie == "B")
                        {
                            // Series B fills only the shoot-off count. Its plates are not split
                            // into any phase columns, and it is left out of Total.
                            target["BuoniB"] = buoni; // colonna unica per la serie B
                        }
                    }

                    foreach (DataRow r in tempGrouped.Rows)
                    {
                        DataRow newRow = dtnew.NewRow();

                        newRow["Anno"] = anno;
                        newRow["Gara"] = gara;
                        newRow["Gruppo"] = gruppo;
                        newRow["Bib No"] = r["Bib No"];
                        newRow["Name"] = r["Tiratore"];
                        newRow["Nat"] = r["Naz"];

                        // Ripartizione splittata per ogni carattere delle serie

                        string serieI = r["SerieI"].ToString();
                        // Each character of the series string becomes one phase cell. Characters
                        // past the column count are dropped: 25 for I, 5 each for J, K and L, 10
                        // for M.
                        for (int i = 0; i < serieI.Length && i < 25; i++) // max 25 caratteri previsti (PrimaFase1PrimaFase25)
                        {
                            newRow["PrimaFase" + (i + 1).ToString()] = serieI[i].ToString();
                        }

                        string serieJ = r["SerieJ"].ToString();
                        for (int i = 0; i < serieJ.Length && i < 5; i++)
                        {
                            newRow["SecondaFase" + (i + 1).ToString()] = serieJ[i].ToString();
                        }

                        string serieK = r["Seriek"].ToString();
                        for (int i = 0; i < serieK.Length && i < 5; i++)
                        {
                            newRow["TerzaFase" + (i + 1).ToString()] = serieK[i].ToString();
                        }

                        string serieL = r["SerieL"].ToString();
                        for (int i = 0; i < serieL.Length && i < 5; i++)
                        {
                            newRow["QuartaFase" + (i + 1).ToString()] = serieL[i].ToString();
                        }

                        string serieM = r["SerieM"].ToString();
                        for (int i = 0; i < serieM.Length && i < 10; i++)
                        {
                            newRow["QuintaFase" + (i + 1).ToString()] = serieM[i].ToString();
                        }

                        // TOTALE
                        int buoniTotali = 0;
                        int val;
                        // An empty or non-numeric Buoni value adds nothing, so a shooter missing a
                        // series is totalled as if that series scored 0.
                        if (int.TryParse(r["BuoniI"]?.ToString(), out val)) buoniTotali += val;
                        if (int.TryParse(r["BuoniJ"]?.ToString(), out val)) buoniTotali += val;
                        if (int.TryParse(r["Buonik"]?.ToString(), out val)) buoniTotali += val;
                        if (int.TryParse(r["BuoniL"]?.ToString(), out val)) buoniTotali += val;
                        if (int.TryParse(r["BuoniM"]?.ToString(), out val)) buoniTotali += val;

                        newRow["Total"] = buoniTotali;

                        // SHOOT-OFF E FITTIZIO
                        string buoniB = r["BuoniB"]?.ToString();

                        // The shoot-off shows as "+n". It stays empty when series B has no value,
                        // including whitespace.
                        newRow["Shoot-Off"] = !string.IsNullOrWhiteSpace(buoniB) ? "+" + buoniB : "";

                        // Calcolo fittizio: es. total 22+ shootoff 4 = 2204
                        if (!string.IsNullOrWhiteSpace(buoniB))
                        {
                            int totaleFittizio = 0;
                            int valB = 0;

                            // This reads back the Total already stored in the row, so it must run
                            // after Total is assigned.
                            int.TryParse(newRow["Total"]?.ToString(), out totaleFittizio);
                            int.TryParse(buoniB, out valB);

                            // The combined key is Total*100 plus the shoot-off score, so 22 with
                            // shoot-off 4 gives 2204 and ranks above a plain 22. It keeps Total as
                            // the leading part only while the shoot-off score stays below 100.
                            newRow["TotaleFittizzio"] = totaleFittizio * 100 + valB;
                        }


                        dtnew.Rows.Add(newRow);
                    }

                    // Ordinamento per Total decrescente
                    DataView dv = dtnew.DefaultView;
                    // TotaleFittizzio decides only between rows with equal Total. It already
                    // contains Total, so it cannot reorder rows whose Total differs.
                    dv.Sort = "Total DESC, TotaleFittizzio DESC";
                    // ToTable copies the rows in the view's sort order. The rank loop below relies
                    // on that order, so the table is replaced before ranks are assigned.
                    dtnew = dv.ToTable();

                    // Assegna ranking crescente
                    int rank = 1;
                    // Ranks are strictly sequential and never shared. Rows equal on both sort keys
                    // still get different ranks, in whatever order the view left them.
                    foreach (DataRow row in dtnew.Rows)
                    {
                        row["Rank"] = rank.ToString();
                        rank++;
                    }

                    query_ = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dtprogramma = queryParametri(query_, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    query_ = "select Descrizione from tabspecialita where Codice = @codice";
                    // Only the first programma row for anno and gara is used. Its Specialita code,
                    // trimmed, looks up the description, and Rows[0] throws when either lookup
                    // finds nothing.
                    DataTable dtspecialita = queryParametri(query_, conn, new MySqlParameter("@codice", dtprogramma.Rows[0]["Specialita"].ToString().Trim()));


                    DataTable dtInfoGara = new DataTable();
                    dtInfoGara.Columns.Add("DescrizioneGara");
                    dtInfoGara.Columns.Add("Specialita");
                    dtInfoGara.Columns.Add("NumeroPiattelli");
                    dtInfoGara.Columns.Add("Societa");
                    dtInfoGara.Columns.Add("Inizio");
                    dtInfoGara.Columns.Add("Fine");

                    DataRow rigaInfo = dtInfoGara.NewRow();
                    rigaInfo["DescrizioneGara"] = dtprogramma.Rows[0]["Denominazione1"];
                    rigaInfo["Specialita"] = dtspecialita.Rows[0]["Descrizione"];
                    rigaInfo["NumeroPiattelli"] = dtprogramma.Rows[0]["Piattelli_Ind"];

                    string dataInizioRaw = dtprogramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dataInizioParsed;
                    if (DateTime.TryParse(dataInizioRaw, out dataInizioParsed))
                    {
                        // The month name follows the current culture of the running thread. A date
                        // that does not parse prints as empty instead of failing.
                        rigaInfo["Inizio"] = dataInizioParsed.ToString("dd MMMM yyyy"); // es: 15 marzo 2025
                    }
                    else
                    {
                        rigaInfo["Inizio"] = "";
                    }

                    string dataFineRaw = dtprogramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dataFineParsed;
                    if (DateTime.TryParse(dataFineRaw, out dataFineParsed))
                    {
                        rigaInfo["Fine"] = dataFineParsed.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rigaInfo["Fine"] = "";
                    }

                    rigaInfo["Societa"] = dtprogramma.Rows[0]["Nome_Societa"];

                    dtInfoGara.Rows.Add(rigaInfo);

                    FinalResultsFossaRPT report = new FinalResultsFossaRPT();

                    // The viewer is pointed at the report before the data is bound. The
                    // null-then-set pair below makes it reload with the bound tables.
                    crptw.ReportSource = report;
                    report.Database.Tables["DataTable1"].SetDataSource(dtnew);
                    // Subreports[0] is taken by position, so the info-panel subreport must stay
                    // first in the report.
                    report.Subreports[0].SetDataSource(dtInfoGara);

                    crptw.ReportSource = null;
                    crptw.ReportSource = report;


                    // In preview mode nothing more happens, and the report stays in the viewer as
                    // loaded above.
                    if (modostampa == "ANT") // redirect to print preview.
                    {


                    }
                    else if (modostampa == "STM")    // redirect to a printer.
                    {

                        try
                        {
                            // First throws when no installed printer is the default. That
                            // exception lands in the inner catch, so a print error is shown
                            // instead of the generic processing message.
                            report.PrintOptions.PrinterName = Enumerable.First(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>(), p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after a print attempt, whether it succeeded or not.
                        this.Close();

                    }


                }
            }
            catch (Exception ex)
            {
                // The query text stored in query_ is logged, so the log shows which statement was
                // running when the failure happened. An empty anno or gara is logged as "0".
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Builds the prize receipt for one movement. It is identified by anno, prog and tipo,
        /// taken from the stampetestata description.
        /// </summary>
        private void RicevutaGestPremi()
        {
            string query_ = "";
            Form1.IniFile ini = new Form1.IniFile("GestGareCMySQL.ini");

            string ip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string sslmode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string strConn =
                "server=" + ip + ";" +
                "database=gestgaredb;" +
                "uid=" + utente + ";" +
                "port=" + porta + ";" +
                "UseCompression=True;" +
                "Pwd=" + pwd + ";" +
                (sslmode == "S" || sslmode == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection conn = new MySqlConnection(strConn))
                {
                    conn.Open();

                    // **Recupero informazioni di intestazione da stampetestata**
                    query_ = "select * from gestgaredb.stampetestata where id = @id";
                    DataTable dtData = queryParametri(query_, conn, new MySqlParameter("@id", id));

                    string descrizione = dtData.Rows[0]["Descrizione"].ToString();
                    string[] parti = descrizione.Split('-');
                    // These indexes are not guarded. A description with fewer than three '-' parts
                    // throws here, and the bare catch shows only the generic message. Parts are
                    // not trimmed, so spaces around '-' go into the query values.
                    string anno = parti[0];
                    string prog = parti[1];
                    string tipo = parti[2];

                    // **Query unica con JOIN per recuperare tutti i dati necessari**
                    query_ = @"
                             SELECT 
                            gestgaredb.impostazioni.Nome1,
                            gestgaredb.impostazioni.Indirizzo,
                            gestgaredb.impostazioni.Localita,

                            gestgaredb.ricevutepremi.Tessera,
                            gestgaredb.ricevutepremi.Nome,
                            gestgaredb.ricevutepremi.Cognome,
                            gestgaredb.ricevutepremi.DataNascita,
                            gestgaredb.ricevutepremi.ComuneNascita,
                            gestgaredb.ricevutepremi.ProvinciaNascita,
                            gestgaredb.ricevutepremi.ComuneResidenza,
                            gestgaredb.ricevutepremi.IndirizzoResidenza,
                            gestgaredb.ricevutepremi.ProvinciaResidenza,
                            gestgaredb.ricevutepremi.CodiceFiscale,
                            gestgaredb.ricevutepremi.EMail,
                            gestgaredb.ricevutepremi.Telefono,
                            gestgaredb.ricevutepremi.IBAN,
                            gestgaredb.ricevutepremi.DataGara,
                            gestgaredb.ricevutepremi.DenominazioneGara,

                            gestpremi.movimenti.Tipo,
                            gestpremi.movimenti.Importo,
                            gestpremi.movimenti.Annullato,
                            gestpremi.movimenti.Imponibile,
                            gestpremi.movimenti.Imposta,
                            gestpremi.movimenti.Reintegro,

                            gestpremi.premi.pagamento,
                            gestpremi.premi.datapagamento

                        FROM 
                            gestgaredb.ricevutepremi,
                            gestpremi.movimenti,
                            gestgaredb.impostazioni,
                            gestpremi.premi

                        WHERE 
                            gestgaredb.ricevutepremi.Progressivo = gestpremi.movimenti.Progressivo
                            AND gestgaredb.ricevutepremi.Anno = gestpremi.movimenti.Anno
                            AND gestgaredb.ricevutepremi.Tipo = gestpremi.movimenti.Tipo

                            AND gestpremi.premi.Progressivo = gestpremi.movimenti.Progressivo
                            AND gestpremi.premi.Anno = gestpremi.movimenti.Anno
                            AND gestpremi.premi.Tipo = gestpremi.movimenti.Tipo

                            AND gestgaredb.ricevutepremi.Anno = @anno
                            AND gestgaredb.ricevutepremi.Progressivo = @prog
                            AND gestgaredb.ricevutepremi.Tipo = @tipo

                            ";

                    // impostazioni is listed with no join condition, so each of its rows pairs
                    // with every matching movement. The society header below is read from the
                    // first resulting row.
                    DataTable dt = queryParametri(query_, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@prog", prog), new MySqlParameter("@tipo", tipo));

                    // **Creazione della nuova DataTable per il report**
                    DataTable dtnew = new DataTable();
                    dtnew.Columns.Add("Tessera Fitav");
                    dtnew.Columns.Add("NOME");
                    dtnew.Columns.Add("COGNOME");
                    dtnew.Columns.Add("DATA DI NASCITA");
                    dtnew.Columns.Add("COMUNE DI NASCITA");
                    dtnew.Columns.Add("PROVINCIA DI NASCITA");
                    dtnew.Columns.Add("COMUNE DI RESIDENZA");
                    dtnew.Columns.Add("INDIRIZZO DI RESIDENZA");
                    dtnew.Columns.Add("PROVINCIA DI RESIDENZA");
                    dtnew.Columns.Add("CODICE FISCALE");
                    dtnew.Columns.Add("EMAIL");
                    dtnew.Columns.Add("NUMERO DI TELEFONO");
                    dtnew.Columns.Add("IBAN");
                    dtnew.Columns.Add("PREMIO DEL GIORNO");
                    dtnew.Columns.Add("DESCRIZIONE");
                    dtnew.Columns.Add("LORDO");
                    dtnew.Columns.Add("NETTO A PAGARE");
                    dtnew.Columns.Add("RITENUTA");
                    dtnew.Columns.Add("REINTEGRO");
                    dtnew.Columns.Add("contante");
                    dtnew.Columns.Add("bonifico bancario");
                    dtnew.Columns.Add("dataPagamento");

                    // Only the copy loop is guarded. When no rows match, the later dt.Rows[0]
                    // reads throw and end in the generic message.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            DataRow newRow = dtnew.NewRow();
                            newRow["Tessera Fitav"] = row["Tessera"].ToString();
                            newRow["NOME"] = row["Nome"].ToString();
                            newRow["COGNOME"] = row["Cognome"].ToString();
                            newRow["DATA DI NASCITA"] = row["DataNascita"].ToString();
                            newRow["COMUNE DI NASCITA"] = row["ComuneNascita"].ToString();
                            newRow["PROVINCIA DI NASCITA"] = row["ProvinciaNascita"].ToString();
                            newRow["COMUNE DI RESIDENZA"] = row["ComuneResidenza"].ToString();
                            newRow["INDIRIZZO DI RESIDENZA"] = row["IndirizzoResidenza"].ToString();
                            newRow["PROVINCIA DI RESIDENZA"] = row["ProvinciaResidenza"].ToString();
                            newRow["CODICE FISCALE"] = row["CodiceFiscale"].ToString();
                            newRow["EMAIL"] = row["EMail"].ToString();
                            newRow["NUMERO DI TELEFONO"] = row["Telefono"].ToString();
                            newRow["IBAN"] = row["IBAN"].ToString();
                            newRow["PREMIO DEL GIORNO"] = row["DataGara"].ToString();
                            newRow["DESCRIZIONE"] = row["DenominazioneGara"].ToString();
                            newRow["LORDO"] = row["Imponibile"].ToString();
                            newRow["NETTO A PAGARE"] = row["Importo"].ToString();
                            newRow["RITENUTA"] = row["Imposta"].ToString();
                            newRow["REINTEGRO"] = row["Reintegro"].ToString();
                            // Both payment columns receive the same pagamento value.
                            newRow["contante"] = row["pagamento"].ToString();
                            newRow["bonifico bancario"] = row["pagamento"].ToString();
                            newRow["dataPagamento"] = row["datapagamento"].ToString();
                            dtnew.Rows.Add(newRow);
                        }
                    }

                    // **Creazione del Report Crystal**
                    RicevutaGestPremiRPT report = new RicevutaGestPremiRPT();
                    crptw.ReportSource = report;
                    report.Database.Tables["DataTable1"].SetDataSource(dtnew);

                    // **Passaggio dei parametri al report da base dati**
                    report.SetParameterValue("Societa", dt.Rows[0]["Nome1"] != DBNull.Value ? dt.Rows[0]["Nome1"].ToString() : "");
                    report.SetParameterValue("Indirizzo", dt.Rows[0]["Indirizzo"] != DBNull.Value ? dt.Rows[0]["Indirizzo"].ToString() : "");
                    report.SetParameterValue("Localita", dt.Rows[0]["Localita"] != DBNull.Value ? dt.Rows[0]["Localita"].ToString() : "");

                    // **Passaggio parametri 'ord' e 'logo'**
                    report.SetParameterValue("Logo", logo);
                    // The image name is anno-prog-tipo plus ".jpg". It is appended straight to ord
                    // with no separator, so ord must already end with one.
                    string fileImmagine = anno + "-" + prog + "-" + tipo + ".jpg";
                    report.SetParameterValue("Logo2", ord + fileImmagine);

                    // Reassigning the source after binding data and parameters makes the viewer
                    // render with the final values.
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;
                }
            }
            catch
            {
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }



        /// <summary>
        /// Builds receipts for every prize recipient of one competition. It uses the same report
        /// layout as RicevutaGestPremi but reads only gestgaredb tables.
        /// </summary>
        private void RicevutaPremi()
        {
            string query_ = "";
            Form1.IniFile ini = new Form1.IniFile("GestGareCMySQL.ini");

            string ip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string sslmode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string strConn =
                "server=" + ip + ";" +
                "database=gestgaredb;" +
                "uid=" + utente + ";" +
                "port=" + porta + ";" +
                "UseCompression=True;" +
                "Pwd=" + pwd + ";" +
                (sslmode == "S" || sslmode == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection conn = new MySqlConnection(strConn))
                {
                    conn.Open();

                    // **Recupero informazioni di intestazione da stampetestata**
                    query_ = "select * from gestgaredb.stampetestata where id = @id";
                    DataTable dtData = queryParametri(query_, conn, new MySqlParameter("@id", id));

                    string descrizione = dtData.Rows[0]["Descrizione"].ToString();
                    string[] parti = descrizione.Split('-');
                    // Only the first two description parts are used, and extra parts are ignored.
                    // Fewer than two parts throws and ends in the generic message.
                    string anno = parti[0];
                    string prog = parti[1];
                   

                    // **Query unica con JOIN per recuperare tutti i dati necessari**
                    query_ = @"
                             SELECT 
                            gestgaredb.impostazioni.Nome1,
                            gestgaredb.impostazioni.Indirizzo,
                            gestgaredb.impostazioni.Localita,

                            gestgaredb.ricevutepremi.Tessera,
                            gestgaredb.ricevutepremi.Nome,
                            gestgaredb.ricevutepremi.Cognome,
                            gestgaredb.ricevutepremi.DataNascita,
                            gestgaredb.ricevutepremi.ComuneNascita,
                            gestgaredb.ricevutepremi.ProvinciaNascita,
                            gestgaredb.ricevutepremi.ComuneResidenza,
                            gestgaredb.ricevutepremi.IndirizzoResidenza,
                            gestgaredb.ricevutepremi.ProvinciaResidenza,
                            gestgaredb.ricevutepremi.CodiceFiscale,
                            gestgaredb.ricevutepremi.EMail,
                            gestgaredb.ricevutepremi.Telefono,
                            gestgaredb.ricevutepremi.IBAN,
                            gestgaredb.ricevutepremi.DataGara,
                            gestgaredb.ricevutepremi.DenominazioneGara,
                            gestgaredb.ricevutepremi.ImportoPremio,
                            gestgaredb.ricevutepremi.Imponibile,
                            gestgaredb.ricevutepremi.Imposta,
                            gestgaredb.ricevutepremi.Reintegro

                        FROM 
                            gestgaredb.ricevutepremi,
                            
                            gestgaredb.impostazioni
                            

                        WHERE 
                            
                            gestgaredb.ricevutepremi.AnnoGara = @anno
                            AND gestgaredb.ricevutepremi.Gara = @prog                           
                            ";

                    // Rows are filtered by AnnoGara and Gara, not by Anno, Progressivo and Tipo.
                    // The result holds one receipt per stored recipient, again multiplied by the
                    // rows of impostazioni.
                    DataTable dt = queryParametri(query_, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@prog", prog));

                    // **Creazione della nuova DataTable per il report**
                    DataTable dtnew = new DataTable();
                    dtnew.Columns.Add("Tessera Fitav");
                    dtnew.Columns.Add("NOME");
                    dtnew.Columns.Add("COGNOME");
                    dtnew.Columns.Add("DATA DI NASCITA");
                    dtnew.Columns.Add("COMUNE DI NASCITA");
                    dtnew.Columns.Add("PROVINCIA DI NASCITA");
                    dtnew.Columns.Add("COMUNE DI RESIDENZA");
                    dtnew.Columns.Add("INDIRIZZO DI RESIDENZA");
                    dtnew.Columns.Add("PROVINCIA DI RESIDENZA");
                    dtnew.Columns.Add("CODICE FISCALE");
                    dtnew.Columns.Add("EMAIL");
                    dtnew.Columns.Add("NUMERO DI TELEFONO");
                    dtnew.Columns.Add("IBAN");
                    dtnew.Columns.Add("PREMIO DEL GIORNO");
                    dtnew.Columns.Add("DESCRIZIONE");
                    dtnew.Columns.Add("LORDO");
                    dtnew.Columns.Add("NETTO A PAGARE");
                    dtnew.Columns.Add("RITENUTA");
                    dtnew.Columns.Add("REINTEGRO");
                    dtnew.Columns.Add("contante");
                    dtnew.Columns.Add("bonifico bancario");
                    


                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            DataRow newRow = dtnew.NewRow();
                            newRow["Tessera Fitav"] = row["Tessera"].ToString();
                            newRow["NOME"] = row["Nome"].ToString();
                            newRow["COGNOME"] = row["Cognome"].ToString();
                            newRow["DATA DI NASCITA"] = row["DataNascita"].ToString();
                            newRow["COMUNE DI NASCITA"] = row["ComuneNascita"].ToString();
                            newRow["PROVINCIA DI NASCITA"] = row["ProvinciaNascita"].ToString();
                            newRow["COMUNE DI RESIDENZA"] = row["ComuneResidenza"].ToString();
                            newRow["INDIRIZZO DI RESIDENZA"] = row["IndirizzoResidenza"].ToString();
                            newRow["PROVINCIA DI RESIDENZA"] = row["ProvinciaResidenza"].ToString();
                            newRow["CODICE FISCALE"] = row["CodiceFiscale"].ToString();
                            newRow["EMAIL"] = row["EMail"].ToString();
                            newRow["NUMERO DI TELEFONO"] = row["Telefono"].ToString();
                            newRow["IBAN"] = row["IBAN"].ToString();
                            newRow["PREMIO DEL GIORNO"] = row["DataGara"].ToString();
                            newRow["DESCRIZIONE"] = row["DenominazioneGara"].ToString();
                            newRow["LORDO"] = row["Imponibile"].ToString();
                            // Net payable comes from ImportoPremio here, instead of the movement
                            // amount used by RicevutaGestPremi.
                            newRow["NETTO A PAGARE"] = row["ImportoPremio"].ToString();
                            newRow["RITENUTA"] = row["Imposta"].ToString();
                            newRow["REINTEGRO"] = row["Reintegro"].ToString();
                            // The payment method is left blank on these receipts, and no payment
                            // date column exists in this table.
                            newRow["contante"] = "";
                            newRow["bonifico bancario"] = "";
                            dtnew.Rows.Add(newRow);
                        }
                    }

                    // **Creazione del Report Crystal**
                    RicevutaGestPremiRPT report = new RicevutaGestPremiRPT();
                    crptw.ReportSource = report;
                    report.Database.Tables["DataTable1"].SetDataSource(dtnew);

                    // **Passaggio dei parametri al report da base dati**
                    report.SetParameterValue("Societa", dt.Rows[0]["Nome1"] != DBNull.Value ? dt.Rows[0]["Nome1"].ToString() : "");
                    report.SetParameterValue("Indirizzo", dt.Rows[0]["Indirizzo"] != DBNull.Value ? dt.Rows[0]["Indirizzo"].ToString() : "");
                    report.SetParameterValue("Localita", dt.Rows[0]["Localita"] != DBNull.Value ? dt.Rows[0]["Localita"].ToString() : "");

                    // **Passaggio parametri 'ord' e 'logo'**
                    report.SetParameterValue("Logo", logo);
                    // The image name here has no tipo part: anno-prog plus ".jpg", appended to
                    // ord.
                    string fileImmagine = anno + "-" + prog + ".jpg";
                    report.SetParameterValue("Logo2", ord + fileImmagine);
                    

                    crptw.ReportSource = null;
                    crptw.ReportSource = report;
                }
            }
            catch
            {
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
      


    }

    
}
