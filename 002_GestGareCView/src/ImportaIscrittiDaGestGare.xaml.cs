/*
 * Copies one race, with its entrants and results, from a GestGare Access file into the gestgaredb
 * database, under the current year and a new race number. When the window loads, it reads the year
 * and race from the Access `programma` table into two text boxes and then runs `importa`.
 * `importa` reads each Access table with `_Select_Access`, builds INSERT text through `TestoSql`
 * and `NumeroSql`, and sends it through `MainWindow._controller`. Each child row needs the id of a
 * parent row written just before, so the steps must run in their written order. The Italian
 * culture set on load governs how dates and decimals are parsed and printed throughout.
 */
using GestGareC_Controller;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GestGareC_View;
using System.Data;
using System.Net.Mail;
using System.Data.OleDb;
using System.Globalization;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ImportaIscrittiDaGestGare.xaml
    /// </summary>
    public partial class ImportaIscrittiDaGestGare : Window
    {
        private UserController _controller;

        /// <summary>
        /// Builds the window from its XAML; all of the import work starts from `Window_Loaded`.
        /// </summary>
        public ImportaIscrittiDaGestGare()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void esegui_insert_access(OleDbConnection cn, string sql)
        {
            OleDbCommand olecomm = new OleDbCommand();

            if (cn.State == ConnectionState.Closed) cn.Open();

            olecomm.Connection = cn;
            olecomm.CommandType = System.Data.CommandType.Text;
            olecomm.CommandText = sql;

            olecomm.ExecuteNonQuery();

        }

        /// <summary>
        /// Runs a SELECT against the Access file and returns a DataSet whose single table, named
        /// "tabella", callers read as `Tables[0]`.
        /// </summary>
        private DataSet _Select_Access(String sql, OleDbConnection cn)
        {
            DataSet ds = new DataSet();

            OleDbDataAdapter odda = new OleDbDataAdapter();

            OleDbCommand olecomm = new OleDbCommand();

            olecomm.Connection = cn;
            olecomm.CommandType = CommandType.Text;
            olecomm.CommandText = sql;

            odda.SelectCommand = olecomm;

            // `Fill` opens a closed connection and closes it again afterwards, so callers can pass
            // the connection in its closed state.
            odda.Fill(ds, "tabella");

            return ds;
        }

        /// <summary>
        /// Makes text fit inside a single-quoted SQL literal: each backslash is doubled first, then
        /// each quote gets a backslash. For example, `D'Amico` becomes `D\'Amico`. Doing the quotes
        /// first would double the backslashes they had just received.
        /// </summary>
        private static string TestoSql(string valore)
        {
            return valore.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Turns a field value into SQL text. Blank or whitespace gives NULL. A number in invariant
        /// format, or `true`/`false`, is passed through unquoted. Anything else becomes a quoted
        /// literal.
        /// </summary>
        private static string NumeroSql(string valore)
        {
            decimal numero;
            bool flag;
            if (string.IsNullOrWhiteSpace(valore))
                return "NULL";
            // The invariant culture accepts only a dot as the decimal point. So "12.5" passes
            // through as 12.5, while "12,5" fails to parse and comes out as '12,5'. Callers that
            // read Italian-formatted amounts therefore replace commas with dots first.
            if (decimal.TryParse(valore, NumberStyles.Float, CultureInfo.InvariantCulture, out numero)
                || bool.TryParse(valore, out flag))
                return valore;
            // Values that are neither numbers nor booleans, such as "M" or a time, are escaped and
            // quoted.
            return "'" + TestoSql(valore) + "'";
        }

        private void bImporta_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the window opens. It sets the culture, localises the labels, reads the race
        /// key from the Access file and starts the import at once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Italian formatting matters later: `Convert.ToDateTime` parses the source dates as
            // dd/MM/yyyy, and decimals print with a comma that `importa` then turns into a dot.
            CultureInfo newCult = new CultureInfo("it");

            Thread.CurrentThread.CurrentUICulture = newCult;
            Thread.CurrentThread.CurrentCulture = newCult;

            // The day/month/year order is what the birth-date conversion in `importa` relies on
            // when it splits on '/'.
            newCult.DateTimeFormat.ShortDatePattern = @"dd/MM/yyyy";

            // Label and button texts come from the localised resource strings.
            lAnno.Content = GestGareC_View.Resources.Resource.Anno;
            lGara.Content = GestGareC_View.Resources.Resource.Gara;
            bImporta.Content = GestGareC_View.Resources.Resource.Importa;
            chConsuntivate.Content = GestGareC_View.Resources.Resource.Imposta_come_consuntivate_le_batterie;

            // Any exception thrown here or inside `importa` ends up in the catch below. The
            // exceptions caught per battery in `importa` are the one case that does not.
            try
            {
                // The Access file path is taken from the `pathGG` text box as it stands when the
                // window loads.
                string stringaconn = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.pathGG.Text;

                OleDbConnection cnn = new OleDbConnection(stringaconn);

                DataSet ds = new DataSet();
                OleDbDataAdapter odaIstituti = new OleDbDataAdapter();

                // Only the first row of `programma` is used; it gives the source year and race
                // number.
                string sql = "select Anno, Gara from programma";

                ds = this._Select_Access(sql, cnn);
                // An empty `programma` table stops the import with a message.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    MessageBox.Show("Programma gara inesistente");
                    return;
                }
                else
                {
                    // The source key is stored in `tAnno` and `tGara`, which every source query in
                    // `importa` reads. `importa` must therefore run after these two lines.
                    this.tAnno.Text = ds.Tables[0].Rows[0][0].ToString().Trim();
                    this.tGara.Text = ds.Tables[0].Rows[0][1].ToString().Trim();

                    this.importa();

                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        /// <summary>
        /// Does the full copy. It writes the race header, then its fields, categories,
        /// qualifications and days, then classification groups, the field sequence, entrants, team
        /// groups, batteries with positions and scores, team criteria, special classifications and
        /// tracking. Each child insert is keyed by the new race id, or by the newest id of its
        /// parent table.
        /// </summary>
        private void importa()
        {
            // `ricito` keeps the result of the latest controller call. Only some steps check it.
            bool ricito = true;
            string sqlins = @"Select * from iscrizioni where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;

            // Every source read below reuses this connection, and `Fill` opens and closes it each
            // time.
            string stringaconn = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.pathGG.Text;

            OleDbConnection cnn = new OleDbConnection(stringaconn);

            DataSet ds = new DataSet();
            OleDbDataAdapter odaIstituti = new OleDbDataAdapter();

            // The column order of this SELECT must match the INSERT column list below. The copy
            // loop pairs them by position, starting from the third column.
            sqlins = @"select Anno, Gara, GaraOK, Gara_Fitav, Denominazione1, Denominazione2, 
                    Specialita, Codice_Societa, Nome_Societa, Localita, Provincia, Regione, 
                    Data_Inizio, Data_Fine, Tipo_Competizione, Gara_Scorrere, Individuale,
                    Squadre_Prefissate, Squadre_Non_Prefissate, Sorteggio, Reintegro, Premi_Netti,
                    Maggioranza, Gara_Abbinata1, Gara_Abbinata2, Reiscrizione, Piattelli_Ind, Piattelli_Squ, 
                    N_Campi, Importo_Iscrizione,  Importo_Abbonamento, Importo_Cauzione, 
                    Importo_Rif_Reintegro, Importo_Rif_Reint_Abb, Importo_Reiscrizione, Importo_Servizio_Campo, 
                    Importo_Iscriz_Abb, Tipo_Consuntivazione, Numero_Zeri, Massimo_Class_Speciali, Serie_Clas, 
                    Isc_2Giorno, Gara_Maggioranza, FinaleCampIt, FlagZeriElica, ZeriElica, ElicaSingola, 
                    ElicaDoppietto, ElicaTripletto, Numero_Giurie, Fitasc, FitascPosiz, ClassInternaz, 
                    MolteSquadre, ClassUpDate, AcqBox_Aggiornamento, PiattelliSerie, StatinoFitasc, DistanziaEl, 
                    RegoleFinali, TriplettoPC, DoppiettoPC, MatPom, Giorni, NomiBattPC, TA2Colpi, Data_Ultimo_Agg, 
                    Ora_Ultimo_Agg, FUNuova, Indirizzo_EMail, Durata_Serie, IscIol, Versione, SudClaGru_Abilitato, 
                    SudClaGru_Serie, SudClaGru_A, SudClaGru_B, SudClaGru_Finale, PartGio, CampoAN, BibNumber, 
                    ClassificaPresunta, MixedTeam, MixedTeam_Iscr1, MixedTeam_Rei1, MixedTeam_Iscr2, MixedTeam_Rei2, 
                    Training, AnnoTraining, ShootingData, AltraSocieta, Cap, Logo, CodiceFiscale, CodiceEvento, 
                    OrariOnLine, FlagFineGara, PinFineGara, Coordinatore, FlagReiClass, Classificazione,  
                    Annullata, nGruppoSorteggio, GaraSG from programma where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;

            ds = this._Select_Access(sqlins, cnn);
            // A missing header for the source year and race stops the import before anything is
            // written.
            if (ds.Tables[0].Rows.Count == 0)
            {
                MessageBox.Show("Programma gara inesistente");
                return;
            }

            /* INSERIMENTO PROGRAMMA */

            // ANNO E GARA SUCCESSIVA
            string sql = MainWindow._controller.CercaUltimaGara(DateTime.Now.ToString("yyyy"));

             
            // `sql` holds the race number returned by `CercaUltimaGara` for the current year. It
            // is written verbatim as the Gara value of the new race, and of every child table that
            // stores Gara.
            sqlins = "Insert into gestgaredb.programma" + Environment.NewLine +
                    " (Anno, Gara, GaraOK, Gara_Fitav, Denominazione1, Denominazione2, " + Environment.NewLine +
                    "Specialita, Codice_Societa, Nome_Societa, Localita, Provincia, Regione, " + Environment.NewLine +
                    "Data_Inizio, Data_Fine, Tipo_Competizione, Gara_Scorrere, Individuale," + Environment.NewLine +
                    "Squadre_Prefissate, Squadre_Non_Prefissate, Sorteggio, Reintegro, Premi_Netti," + Environment.NewLine +
                    "Maggioranza, Gara_Abbinata1, Gara_Abbinata2, Reiscrizione, Piattelli_Ind, Piattelli_Squ, " + Environment.NewLine +
                    "N_Campi, Importo_Iscrizione,  Importo_Abbonamento, Importo_Cauzione, " + Environment.NewLine +
                    "Importo_Rif_Reintegro, Importo_Rif_Reint_Abb, Importo_Reiscrizione, Importo_Servizio_Campo, " + Environment.NewLine +
                    "Importo_Iscriz_Abb, Tipo_Consuntivazione, Numero_Zeri, Massimo_Class_Speciali, Serie_Clas, " + Environment.NewLine +
                    "Isc_2Giorno, Gara_Maggioranza, FinaleCampIt, FlagZeriElica, ZeriElica, ElicaSingola, " + Environment.NewLine +
                    "ElicaDoppietto, ElicaTripletto, Numero_Giurie, Fitasc, FitascPosiz, ClassInternaz, " + Environment.NewLine +
                    "MolteSquadre, ClassUpDate, AcqBox_Aggiornamento, PiattelliSerie, StatinoFitasc, DistanziaEl, " + Environment.NewLine +
                    "RegoleFinali, TriplettoPC, DoppiettoPC, MatPom, Giorni, NomiBattPC, TA2Colpi, Data_Ultimo_Agg, " + Environment.NewLine +
                    "Ora_Ultimo_Agg, FUNuova, Indirizzo_EMail, Durata_Serie, IscIol, Versione, SudClaGru_Abilitato, " + Environment.NewLine +
                    "SudClaGru_Serie, SudClaGru_A, SudClaGru_B, SudClaGru_Finale, PartGio, CampoAN, BibNumber, " + Environment.NewLine +
                    "ClassificaPresunta, MixedTeam, MixedTeam_Iscr1, MixedTeam_Rei1, MixedTeam_Iscr2, MixedTeam_Rei2, " + Environment.NewLine +
                    "Training, AnnoTraining, ShootingData, AltraSocieta, Cap, Logo, CodiceFiscale, CodiceEvento, " + Environment.NewLine +
                    "OrariOnLine, FlagFineGara, PinFineGara, Coordinatore, FlagReiClass, Classificazione," + Environment.NewLine +
                    "Annullata, nGruppoSorteggio, GaraSG) values (";

            // The source Anno and Gara are replaced by the current year and `sql`, which is why
            // the copy loop below starts at column 2.
            sqlins = sqlins + DateTime.Now.ToString("yyyy") + @" , " + sql + @" , ";

            // Each remaining column is turned into a SQL literal according to its .NET type, with
            // DBNull becoming NULL. Each value is followed by a comma.
            System.Data.DataRow rcampo = ds.Tables[0].Rows[0];
            for (int i = 2; i < ds.Tables[0].Columns.Count; i++)
            {
                DataColumn dc = ds.Tables[0].Columns[i];

                var valore = rcampo[i];

                // A null value is written as NULL whatever the column type, so the type checks
                // below never see DBNull.
                if (valore == DBNull.Value)
                {
                    sqlins += "NULL,";
                    continue;
                }

                Type tip = dc.DataType;

                if (tip == typeof(System.String))
                {
                    sqlins += "'" + TestoSql(valore.ToString().Trim()) + "',";
                }
                else if (tip == typeof(DateTime))
                {
                    // Dates go out as yyyy-MM-dd, with the time part dropped.
                    var dt = Convert.ToDateTime(valore);
                    sqlins += "'" + dt.ToString("yyyy-MM-dd") + "',";
                }
                else if (tip == typeof(bool))
                {
                    // Access booleans become 1 or 0.
                    sqlins += (Convert.ToBoolean(valore) ? "1" : "0") + ",";
                }
                else if (tip == typeof(System.Int32)
                      || tip == typeof(System.Int64)
                      || tip == typeof(System.Int16))
                {
                    sqlins += valore.ToString() + ",";
                }
                else if (tip == typeof(System.Decimal)
                      || tip == typeof(System.Double)
                      || tip == typeof(System.Single))
                {
                    // Under the Italian culture a decimal such as 12.5 prints as "12,5". The comma
                    // is replaced so the value stays one SQL number: 12.5.
                    sqlins += valore.ToString().Replace(",", ".") + ",";
                }
                else
                {
                    // Any other type, such as a byte array, is written as its escaped string form.
                    sqlins += "'" + TestoSql(valore.ToString().Trim()) + "',";
                }
            }


            // Removes the trailing comma left by the last column before the list is closed.
            sqlins = sqlins.Substring(0, sqlins.Length - 1);

            sqlins = sqlins + ")";

            ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

            // IDGara inserita

            sqlins = "select id from gestgaredb.programma where Anno = " + DateTime.Now.ToString("yyyy") + " and gara = " + sql + @"";

            // Reads the id of the header just inserted, looked up by current year and `sql`.
            // `dtId.Rows[0][0]` is the parent key for every child insert below. If no row comes
            // back, the first use throws and the error reaches the message box in `Window_Loaded`.
            var dtId = MainWindow._controller.EseguiQuery(sqlins);


            // Reads the header again with all columns, to get the numbered Campo, Categoria,
            // Qualifica and N_Serie_ fields that the explicit SELECT left out.
            sqlins = "select * from programma where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;
            ds = this._Select_Access(sqlins, cnn);

            // CAMPI
            for (int i = 1; i <= 16; i++)
            {
                // Fields 1 to 16 whose value is "0" are skipped. A null prints as "", which is not
                // "0", so it is still inserted, with NumeroSql writing NULL.
                if (ds.Tables[0].Rows[0]["Campo" + i.ToString().Trim()].ToString().Trim() != "0")
                {
                    sqlins = "insert into gestgaredb.programma_campi values (" + dtId.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , " + NumeroSql(ds.Tables[0].Rows[0]["Campo" + i.ToString().Trim()].ToString().Trim()) + ", NULL)";
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                }
            }

            // CATEGORIE
            for (int i = 1; i <= 10; i++)
            {
                // Up to ten categories are copied, and blank ones are skipped.
                if (ds.Tables[0].Rows[0]["Categoria" + i.ToString().Trim()].ToString().Trim() != "")
                {
                    sqlins = "insert into gestgaredb.programma_categorie values (" + dtId.Rows[0][0].ToString().Trim() + " , '" + TestoSql(ds.Tables[0].Rows[0]["Categoria" + i.ToString().Trim()].ToString().Trim()) + "')";
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                }
            }

            // QUALIFICHE
            for (int i = 1; i <= 10; i++)
            {
                // Up to ten qualifications are copied the same way. The team-criteria step later
                // reads them back from `programma_qualifiche`.
                if (ds.Tables[0].Rows[0]["Qualifica" + i.ToString().Trim()].ToString().Trim() != "")
                {
                    sqlins = "insert into gestgaredb.programma_qualifiche values (" + dtId.Rows[0][0].ToString().Trim() + " , '" + TestoSql(ds.Tables[0].Rows[0]["Qualifica" + i.ToString().Trim()].ToString().Trim()) + "')";
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                }
            }

            // GIORNI (programma_giorni)
            for (int i = 1; i <= 3; i++)
            {
                // Days 1 to 3 with a non-zero series count become rows of `programma_giorni`. The
                // team-group step later reads these rows back.
                if (ds.Tables[0].Rows[0]["N_Serie_" + i.ToString().Trim()].ToString().Trim() != "0")
                {
                    sqlins = "insert into gestgaredb.programma_giorni values (" + dtId.Rows[0][0].ToString().Trim() + " , " + i.ToString().Trim() + ", '" + TestoSql(ds.Tables[0].Rows[0]["N_Serie_" + i.ToString().Trim()].ToString().Trim()) + "', NULL, NULL)";
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                }
            }



            /* Gruppi classifiche */
            sqlins = @"select * from gruppiclassifiche where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;
            // Each source classification group becomes a `gruppi` row of type 'C' with Online set
            // to 'S', followed by its category/qualification pairs.
            DataSet dsgruclass = this._Select_Access(sqlins, cnn);

            for (int i = 0; i < dsgruclass.Tables[0].Rows.Count; i++)
            {
                sqlins = @"Insert into gestgaredb.gruppi (IdGara, Anno, Gara, Tipo, Gruppo, Descrizione, TipoFinale, Online) values (";
                sqlins = sqlins + dtId.Rows[0][0].ToString().Trim() + @" , " + DateTime.Now.ToString("yyyy") + @", " + sql + @" , ";
                sqlins = sqlins + "'C'," + NumeroSql(dsgruclass.Tables[0].Rows[i]["Gruppo"].ToString().Trim()) + ", '" + TestoSql(dsgruclass.Tables[0].Rows[i]["Descrizione"].ToString().Trim()) + @"',";
                sqlins = sqlins + "'" + TestoSql(dsgruclass.Tables[0].Rows[i]["TipoFinale"].ToString().Trim()) + @"','S')";

                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                // The group id is taken as the highest id in `gruppi`. This holds only if the row
                // just inserted is the newest one.
                var ult = ("Select id from gestgaredb.gruppi order by id desc limit 0,1");
                var dtUlt = MainWindow._controller.EseguiQuery(ult);

                // Slots Cat1..Cat50 are scanned, and a blank category skips its slot.
                for (int j = 1; j <= 50; j++)
                {
                    if (dsgruclass.Tables[0].Rows[i]["Cat" + j.ToString()].ToString().Trim() != "")
                    {
                        sqlins = "insert into gestgaredb.gruppi_catqua values (";
                        sqlins = sqlins + dtUlt.Rows[0][0].ToString().Trim() + ", ";
                        sqlins = sqlins + "'" + TestoSql(dsgruclass.Tables[0].Rows[i]["Cat" + j.ToString()].ToString().Trim()) + "',";
                        // A qualification of "SSS" is stored as an empty string; entrants and team
                        // groups do the same.
                        sqlins = sqlins + "'" + (dsgruclass.Tables[0].Rows[i]["Qua" + j.ToString()].ToString().Trim() == "SSS" ? "" : TestoSql(dsgruclass.Tables[0].Rows[i]["Qua" + j.ToString()].ToString().Trim())) + "')";
                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                    }
                }
            }
            /* END Gruppi classifiche */

            /* INSERIMENTO SEQUENZA CAMPI */
            sqlins = @"Select * from SequenzaCampi where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;
            // Each field-sequence row is inserted, and its per-field details are inserted only
            // when that insert succeeded.
            DataSet dssq = this._Select_Access(sqlins, cnn);

            for (int i = 0; i < dssq.Tables[0].Rows.Count; i++)
            {
                sqlins = "insert into gestgaredb.sequenzacampi (Anno, Gara, N_Serie, Giorno, MatPom, idGara) values (";
                sqlins = sqlins + DateTime.Now.ToString("yyyy") + ", " + sql + ", " + NumeroSql(dssq.Tables[0].Rows[i]["N_Serie"].ToString().Trim()) + @" , ";
                sqlins = sqlins + NumeroSql(dssq.Tables[0].Rows[i]["Giorno"].ToString().Trim()) + @" , ";
                sqlins = sqlins + "'" + MainWindow._controller.Safe(dssq.Tables[0].Rows[i]["MatPom"].ToString().Trim()) + "' , ";
                sqlins = sqlins + dtId.Rows[0][0].ToString().Trim() + ")";

                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                // A failed insert shows the SQL text and skips the details of this row.
                if (!ricito) System.Windows.MessageBox.Show("Errore Sequenza Campi: " + sqlins);
                else
                {
                    // The newest `sequenzacampi` id is used as the parent of the detail rows.
                    sqlins = "Select id from sequenzacampi order by ID desc limit 0,1";

                    DataTable dtId2 = MainWindow._controller.EseguiQuery(sqlins);

                    for (int j = 1; j <= 16; j++)
                    {
                        // Blank field slots 1 to 16 write no detail row.
                        if (dssq.Tables[0].Rows[i]["Campo" + j.ToString().Trim()].ToString().Trim() == "") continue;

                        sqlins = @"insert into gestgaredb.sequenzacampi_dett values (";
                        sqlins = sqlins + dtId2.Rows[0][0].ToString().Trim() + " , ";
                        sqlins = sqlins + j.ToString() + @" , " + NumeroSql(dssq.Tables[0].Rows[i]["Campo" + j.ToString().Trim()].ToString().Trim()) + " )";

                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                        if (!ricito) System.Windows.MessageBox.Show("Errore Sequenza Campi Dettaglio: " + sqlins);
                    }

                }


            }
            /* FINE INSERIMENTO SEQUENZA CAMPI */

            /* INIZIO ISCRITTI */
            sqlins = @"Select * from iscrizioni where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;
            // Each source entrant becomes an `iscrizioni` row under the new race, followed by its
            // special classifications and per-day team placements.
            DataSet dsIscrizioni = this._Select_Access(sqlins, cnn);

            for (int i = 0; i < dsIscrizioni.Tables[0].Rows.Count; i++)
            {
                // DATA NASCITA ADEGUATA
                var dataNascitaIscritto = "";
                // Under the Italian culture, a birth date prints as e.g. "07/03/1980 00:00:00".
                // The time part is dropped and the day/month/year parts are reordered, giving
                // "1980-03-07".
                if (dsIscrizioni.Tables[0].Rows[i]["Data_Nascita"].ToString().Trim() != "")
                {
                    dataNascitaIscritto = dsIscrizioni.Tables[0].Rows[i]["Data_Nascita"].ToString().Trim().Split(' ')[0];
                    dataNascitaIscritto = dataNascitaIscritto.Split('/')[2] + "-" + dataNascitaIscritto.Split('/')[1] + "-" + dataNascitaIscritto.Split('/')[0];
                }


                // The column list here sets the order of the values appended below, so both must
                // change together.
                sqlins = "insert into gestgaredb.iscrizioni (idgara, anno, gara, Progressivo, Reiscrizione, Codice, Pettorale_Pre,Cognome_Nome,Tessera, Tipo_Tessera, Categoria, Qualifica, Importo_Iscrizione, Importo_Rif_Reintegro, Fucile, Cartucce, Calibro, Importo_Servizio_Campo, Squadra, Cat_Squadra, Data_Nascita) values (" + dtId.Rows[0][0].ToString().Trim() + " , " + DateTime.Now.ToString("yyyy") + @", " + sql + @", ";
                sqlins = sqlins + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Progressivo"].ToString()) + @", ";
                // Blank Codice, Pettorale_Pre, Calibro and Importo_Servizio_Campo become 0, blank
                // Reiscrizione becomes NULL, and comma decimals in amounts become dots before
                // NumeroSql.
                sqlins = sqlins + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Reiscrizione"].ToString()) + @", "
                    + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Codice"].ToString() == "" ? "0" : dsIscrizioni.Tables[0].Rows[i]["Codice"].ToString()) + @", "
                    + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Pettorale_Pre"].ToString() == "" ? "0" : dsIscrizioni.Tables[0].Rows[i]["Pettorale_Pre"].ToString()) + @", '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Cognome_Nome"].ToString()) + "','" + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Tessera"].ToString()) + @"', '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Tipo_Tessera"].ToString()) + @"', '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Categoria"].ToString()) + @"', '"
                    + (dsIscrizioni.Tables[0].Rows[i]["Qualifica"].ToString() == "SSS" ? "" : TestoSql(dsIscrizioni.Tables[0].Rows[i]["Qualifica"].ToString())) + @"', "
                    + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Importo_Iscrizione"].ToString().Replace(",", ".")) + @", "
                    + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Importo_Rif_Reintegro"].ToString().Replace(",", ".")) + @", '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Fucile"].ToString()) + @"', '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Cartucce"].ToString()) + @"', "
                    + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Calibro"].ToString() == "" ? "0" : dsIscrizioni.Tables[0].Rows[i]["Calibro"].ToString().Replace(",", ".")) + @", "
                    + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Importo_Servizio_Campo"].ToString() == "" ? "0" : dsIscrizioni.Tables[0].Rows[i]["Importo_Servizio_Campo"].ToString().Replace(",", ".")) + @", '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Squadra"].ToString()) + @"', '"
                    + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Cat_Squadra"].ToString()) + @"', "
                    + (dsIscrizioni.Tables[0].Rows[i]["Data_Nascita"].ToString().Trim() != "" ? "'" + TestoSql(dataNascitaIscritto) + "'" : "null") + ") ";




                // A failed entrant insert shows the SQL and skips its special classifications and
                // days, so no child rows point at a missing entrant.
                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                if (!ricito)
                {
                    System.Windows.MessageBox.Show("ERRORE : " + sqlins);
                    continue;
                }

                // The newest `iscrizioni` row is taken as the entrant just written; its first
                // column is the parent id of the rows below.
                sqlins = "select * from gestgaredb.iscrizioni order by id desc limit 0,1";
                var dtLastIscrizioni = MainWindow._controller.EseguiQuery(sqlins);
                if (dtLastIscrizioni.Rows.Count == 0) continue;

                // Only Class_Spec1 to Class_Spec9 are read, because the loop stops before 10.
                for (int j = 1; j < 10; j++)
                {
                    if (dsIscrizioni.Tables[0].Rows[i]["Class_Spec" + j.ToString().Trim()].ToString().Trim() != "")
                    {
                        sqlins = "insert into gestgaredb.iscrizioni_classifichespeciali values (" + dtLastIscrizioni.Rows[0][0].ToString().Trim() + ", '" + TestoSql(dsIscrizioni.Tables[0].Rows[i]["Class_Spec" + j.ToString().Trim()].ToString().Trim()) + "')";
                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                    }
                }

                for (int j = 1; j <= 3; j++)
                {
                    // A day is written when its team number is not "0". A null team prints as "",
                    // so it is written too, with NULL values.
                    if (dsIscrizioni.Tables[0].Rows[i]["N_Squadra" + j.ToString().Trim()].ToString() != "0")
                    {

                        // Each day row is marked 'Q' and carries the team, position and bib number
                        // of that day.
                        sqlins = @"insert into gestgaredb.iscrizioni_giorni (idIscrizioni,Giorno,Specifica,N_Squadra,N_Posizione,Pettorale) values
                                    (" + dtLastIscrizioni.Rows[0][0].ToString().Trim() + "," + j.ToString() + @" , 'Q'," + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["N_Squadra" + j.ToString().Trim()].ToString())
                                    + @" , " + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["N_Posizione" + j.ToString().Trim()].ToString())
                                    + @" , " + NumeroSql(dsIscrizioni.Tables[0].Rows[i]["Pettorale" + j.ToString().Trim()].ToString())
                                    + ")";
                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                    }
                }
            }
            /* FINE ISCRITTI DETTAGLIO*/

            /* INIZIO GRUPPI SQUADRE E DETTAGLI */
            sqlins = @"Select * from gruppisquadre where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;
            // Each team group is copied with its category/qualification pairs, six team counts and
            // one row per race day.
            DataSet dsgs = this._Select_Access(sqlins, cnn);

            for (int i = 0; i < dsgs.Tables[0].Rows.Count; i++)
            {
                // The MatPom and Isc2Giorno values come from the source row; Descrizione goes
                // through the controller's `Safe`.
                sqlins = "insert into gestgaredb.gruppisquadre (idgara,anno,gara,gruppo, descrizione, squadra_iniziale, pettorale_iniziale, MatPom,Isc2Giorno) values (" + dtId.Rows[0][0].ToString().Trim() + ", " + DateTime.Now.ToString("yyyy") + @", " + sql + @",
                     " + NumeroSql(dsgs.Tables[0].Rows[i]["Gruppo"].ToString().Trim()) + @", '" + MainWindow._controller.Safe(dsgs.Tables[0].Rows[i]["Descrizione"].ToString().Trim()) + "' , " + NumeroSql(dsgs.Tables[0].Rows[i]["Squadra_Iniziale"].ToString().Trim()) + @", " + NumeroSql(dsgs.Tables[0].Rows[i]["Pettorale_Iniziale"].ToString().Trim()) + @",'" + TestoSql(dsgs.Tables[0].Rows[i]["MatPom"].ToString().Trim()) + @"'," + NumeroSql(dsgs.Tables[0].Rows[i]["Isc2Giorno"].ToString().Trim()) + ")";
                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                // The newest `gruppisquadre` id is taken as the parent of this group's detail
                // rows.
                var dt = MainWindow._controller.EseguiQuery("select id from gestgaredb.gruppisquadre order by id desc limit 0,1");

                // scorro tutti i campi
                for (int j = 1; j <= 50; j++)
                {
                    if (dsgs.Tables[0].Rows[i]["Cat" + j.ToString().Trim()].ToString().Trim() == "") continue;

                    sqlins = "insert into gestgaredb.gruppisquadre_catqua values (" + dt.Rows[0][0].ToString().Trim() + " , '" + TestoSql(dsgs.Tables[0].Rows[i]["Cat" + j.ToString().Trim()].ToString().Trim()) + "' , '" + (dsgs.Tables[0].Rows[i]["Qua" + j.ToString().Trim()].ToString().Trim() == "SSS" ? "" : TestoSql(dsgs.Tables[0].Rows[i]["Qua" + j.ToString().Trim()].ToString().Trim())) + @"')";
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                }

                // All six Squadre_ slots are written, including blank ones, which become NULL.
                for (int j = 1; j <= 6; j++)
                {
                    sqlins = "insert into gestgaredb.gruppisquadre_dett values (" + dt.Rows[0][0].ToString().Trim() + " , " + j.ToString().Trim() + ", " + NumeroSql(dsgs.Tables[0].Rows[i]["Squadre_" + j.ToString().Trim()].ToString().Trim()) + ")";
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                }

                // The days written to `programma_giorni` earlier are read back, ordered by day.
                // Each day's number of series is copied to this group.
                var sqlNumMinSer = "select * from PROGRAMMA_GIORNI where IdProgramma=" + dtId.Rows[0][0].ToString().Trim() + " Order by Giorno";

                var dtNumMin = MainWindow._controller.EseguiQuery(sqlNumMinSer);
                if (dtNumMin.Rows.Count > 0)
                {
                    for (int j = 0; j < dtNumMin.Rows.Count; j++)
                    {
                        sqlins = "insert into gestgaredb.gruppisquadre_giorni values (" + dt.Rows[0][0].ToString().Trim() + ", " + NumeroSql(dtNumMin.Rows[j]["Giorno"].ToString().Trim()) + ",  " + NumeroSql(dtNumMin.Rows[j]["Numero_Serie"].ToString().Trim()) + ")";
                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                    }
                }
            }
            /* FINE GRUPPI SQUADRE E DETTAGLI */

            /* batterie */
            int chkiscr = 0;
            // `reiscr` holds the bib number written to each battery position. It keeps its last
            // value between positions and batteries.
            int iscritto = 0;
            int reiscr = 0;
            // `squadra` is the team number of the current battery, parsed from the source and set
            // to 0 when it does not parse.
            int squadra = 1;

            // Batteries whose Serie is 'T' or 'U' are left out of the copy.
            sqlins = @"Select * from batterie where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text + @" AND Serie not in ('T', 'U')";
            DataSet dsBatterie = new DataSet();
            OleDbDataAdapter odaBatterie = new OleDbDataAdapter();

            OleDbCommand olecommBatterie = new OleDbCommand();

            olecommBatterie.Connection = cnn;
            olecommBatterie.CommandType = CommandType.Text;
            olecommBatterie.CommandText = sqlins;

            odaBatterie.SelectCommand = olecommBatterie;

            odaBatterie.Fill(dsBatterie, "tabella");

            // INZIO INSERIMENTO BATTERIE
            for (int i = 0; i < dsBatterie.Tables[0].Rows.Count; i++)
            {
                // Each battery runs in its own try, so an exception is shown together with the
                // last SQL text and the next battery still runs.
                try
                {
                    squadra = 0;
                    if (dsBatterie.Tables[0].Rows[i]["Squadra"].ToString() == "7")
                    {
                        Console.WriteLine("Passo da qui");
                    }
                    ricito = int.TryParse(dsBatterie.Tables[0].Rows[i]["Squadra"].ToString(), out squadra);
                    // The battery date is parsed with the Italian culture set on load, then
                    // written as yyyy-MM-dd.
                    var datarif = Convert.ToDateTime(dsBatterie.Tables[0].Rows[i]["Data"].ToString());

                    // The Orario value has its dots turned into colons (e.g. "9.30" becomes
                    // "9:30"). Matpom is fixed to 'M', manuale to 0, flag_stato to '2', and
                    // campofisico repeats Campo. Consuntivata follows the checkbox.
                    sqlins = @"insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values ("
                            + dtId.Rows[0][0].ToString().Trim() + " , " + DateTime.Now.ToString("yyyy") + ", " + sql + @", "
                            + NumeroSql(dsBatterie.Tables[0].Rows[i]["Giorno"].ToString()) + ", "
                            + NumeroSql(dsBatterie.Tables[0].Rows[i]["Campo"].ToString()) + ", "
                            + NumeroSql(dsBatterie.Tables[0].Rows[i]["Batteria"].ToString()) + ", "
                            + NumeroSql(dsBatterie.Tables[0].Rows[i]["Squadra"].ToString()) + @", '"
                            + TestoSql(dsBatterie.Tables[0].Rows[i]["Serie"].ToString()) + "', '" + TestoSql(dsBatterie.Tables[0].Rows[i]["Orario"].ToString().Replace(".", ":")) + "', '" + datarif.ToString("yyyy-MM-dd") + @"', 'M', 0, "
                            + NumeroSql(dsBatterie.Tables[0].Rows[i]["Campo"].ToString()) + @", "
                            + (this.chConsuntivate.IsChecked == true ? "1" : "0") + @", '2'  ) ";

                    // A failed battery insert is reported, and the loop carries on with its
                    // positions.
                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                    if (!ricito)
                    {
                        System.Windows.MessageBox.Show("ERRORE : " + sqlins);
                    }

                    // The newest `batterie` id is the parent for the six positions below.
                    var dtIdBat = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                    for (int j = 1; j <= 6; j++)
                    {
                        chkiscr = 0;
                        // Progressivo1..6 give the entrant in each slot; a blank or non-numeric
                        // value gives 0, and the slot is skipped.
                        ricito = int.TryParse(dsBatterie.Tables[0].Rows[i]["Progressivo" + j.ToString()].ToString(), out chkiscr);

                        if (chkiscr > 0)
                        {
                            // The entrant is found by the new race id, progressivo and
                            // reiscrizione. This needs the entrants step to have run before.
                            sqlins = "select id from gestgaredb.iscrizioni where idgara=" + dtId.Rows[0][0].ToString().Trim() + " and progressivo=" + chkiscr.ToString() + " and reiscrizione='" + TestoSql(dsBatterie.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()) + "'";

                            var dtGetId = MainWindow._controller.EseguiQuery(sqlins);

                            if (dtGetId.Rows.Count > 0)
                            {
                                iscritto = Convert.ToInt32(dtGetId.Rows[0][0]);

                                // The bib number is (team − 1) × 6 + slot. For example, team 3,
                                // slot 2 gives 14. With team 0 the previous value is reused.
                                if (squadra > 0) reiscr = (squadra - 1) * 6 + j;

                                // punteggi
                                sqlins = "select * from risultati where Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text + " and Progressivo = " + chkiscr.ToString() + " and Reiscrizione = '" + dsBatterie.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString() + "'";
                                DataSet dsPunteggi = new DataSet();
                                OleDbDataAdapter odaPunteggi = new OleDbDataAdapter();

                                OleDbCommand olecommPunteggi = new OleDbCommand();

                                olecommPunteggi.Connection = cnn;
                                olecommPunteggi.CommandType = CommandType.Text;
                                olecommPunteggi.CommandText = sqlins;

                                odaPunteggi.SelectCommand = olecommPunteggi;

                                // Scores are looked up in the source `risultati` table by
                                // progressivo and reiscrizione.
                                odaPunteggi.Fill(dsPunteggi, "tabella");
                                if (dsPunteggi.Tables[0].Rows.Count > 0)
                                {
                                    // The score columns are named after the battery's Serie. For
                                    // Serie "1" they are Buoni1, Zeri1 and Serie1_1.
                                    sqlins = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values (" + dtIdBat.Rows[0][0].ToString().Trim() + " , " + j.ToString() + ", " + chkiscr.ToString() + ", '" + TestoSql(dsBatterie.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()) + "', " + reiscr.ToString() + ", " + NumeroSql(dsPunteggi.Tables[0].Rows[0]["Buoni" + dsBatterie.Tables[0].Rows[i]["Serie"].ToString()].ToString().Trim()) + "," + NumeroSql(dsPunteggi.Tables[0].Rows[0]["Zeri" + dsBatterie.Tables[0].Rows[i]["Serie"].ToString()].ToString().Trim()) + ", '" + TestoSql(dsPunteggi.Tables[0].Rows[0]["Serie" + dsBatterie.Tables[0].Rows[i]["Serie"].ToString() + "_1"].ToString().Trim()) + "')";

                                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                                    if (!ricito)
                                    {
                                        System.Windows.MessageBox.Show("errore sql " + sqlins);
                                    }
                                }
                                else
                                {
                                    // When there is no score row, the position is still written,
                                    // with 0 hits, 0 misses and an empty series string.
                                    sqlins = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values (" + dtIdBat.Rows[0][0].ToString().Trim() + " , " + j.ToString() + ", " + chkiscr.ToString() + ", '" + TestoSql(dsBatterie.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()) + "', " + reiscr.ToString() + ", 0,0, '')";
                                    ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                                    if (!ricito)
                                    {
                                        System.Windows.MessageBox.Show("errore sql " + sqlins);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                { System.Windows.MessageBox.Show(err.Message + " " + sqlins); }

            }
            /* FINE BATTERIE */
            /* CRITERI SQUADRE */
            sqlins = @"Select * from CriteriSquadre where  Anno = '" + this.tAnno.Text + "' and Gara = " + this.tGara.Text;
            DataSet dsCriteri = new DataSet();
            OleDbDataAdapter odaCriteri = new OleDbDataAdapter();

            OleDbCommand olecommCriteri = new OleDbCommand();

            olecommCriteri.Connection = cnn;
            olecommCriteri.CommandType = CommandType.Text;
            olecommCriteri.CommandText = sqlins;

            odaCriteri.SelectCommand = olecommCriteri;

            // Each team-criteria row becomes a `criterisquadre` row with a header, five groups of
            // minimum/maximum and their category rows.
            odaCriteri.Fill(dsCriteri, "tabella");

            for (int i = 0; i < dsCriteri.Tables[0].Rows.Count; i++)
            {
                sqlins = @"insert into gestgaredb.criterisquadre (Anno, Gara, N_Componenti, Flag_Inferiore, SoloCategorie, TotMinimoQua, N_Jolly, AccettaNumeroInferiore) values (";
                sqlins = sqlins + DateTime.Now.ToString("yyyy") + ", " + sql + @" , ";
                sqlins = sqlins + NumeroSql(dsCriteri.Tables[0].Rows[i]["N_Componenti"].ToString().Trim()) + @" , " + NumeroSql(dsCriteri.Tables[0].Rows[i]["Flag_Inferiore"].ToString().Trim()) + @", ";
                sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["SoloCategorie"].ToString().Trim()) + @"' , " + NumeroSql(dsCriteri.Tables[0].Rows[i]["TotMinimoQua"].ToString().Trim()) + @", ";
                // A blank AccettaNumeroInferiore becomes 0, while a blank N_Jolly is stored as an
                // empty string.
                sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["N_Jolly"].ToString().Trim()) + @"' , " + NumeroSql(dsCriteri.Tables[0].Rows[i]["AccettaNumeroInferiore"].ToString().Trim() == "" ? @"0" : dsCriteri.Tables[0].Rows[i]["AccettaNumeroInferiore"].ToString().Trim()) + ") ";

                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                // The newest `criterisquadre` row is taken as the criteria just written; its first
                // column keys the rows below.
                sqlins = "select * from gestgaredb.criterisquadre order by id desc limit 0, 1";

                var dt = MainWindow._controller.EseguiQuery(sqlins);

                // Each criteria set gets one header row with fixed values, labelled 'IMPORTATO DA
                // GG'.
                sqlins = "insert into gestgaredb.criteri_catqua_testata values (" + dt.Rows[0][0].ToString().Trim() + " , 0, 0,6,'IMPORTATO DA GG')";
                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                for (int j = 1; j <= 5; j++)
                {
                    // With SoloCategorie "N", each category is written once with an empty
                    // qualification. It is then paired with every qualification of the new race.
                    // In the else branch only the bare categories are written.
                    if (dsCriteri.Tables[0].Rows[i]["SoloCategorie"].ToString() == "N")
                    {

                        sqlins = "insert into gestgaredb.criteri_catqua_gruppi values (" + dt.Rows[0][0].ToString().Trim() + " , 0, " + j.ToString() + " , ";
                        sqlins = sqlins + NumeroSql(dsCriteri.Tables[0].Rows[i]["Minimo" + j.ToString().Trim()].ToString().Trim()) + ", " + NumeroSql(dsCriteri.Tables[0].Rows[i]["Massimo" + j.ToString().Trim()].ToString().Trim()) + ")";

                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                        if (dsCriteri.Tables[0].Rows[i]["Cat1_" + j.ToString().Trim()].ToString().Trim() != "")
                        {
                            sqlins = "insert into gestgaredb.criteri_catqua_righe values (" + dt.Rows[0][0].ToString().Trim() + " , 0, ";
                            sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["Cat1_" + j.ToString().Trim()].ToString().Trim()) + "', '', " + j.ToString().Trim() + ")";
                            ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                        }
                        if (dsCriteri.Tables[0].Rows[i]["Cat2_" + j.ToString().Trim()].ToString().Trim() != "")
                        {
                            sqlins = "insert into gestgaredb.criteri_catqua_righe values (" + dt.Rows[0][0].ToString().Trim() + " , 0, ";
                            sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["Cat2_" + j.ToString().Trim()].ToString().Trim()) + "', '', " + j.ToString().Trim() + ")";
                            ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                        }
                        // The qualification name is read from the second column of each
                        // `programma_qualifiche` row written earlier for this race.
                        var dtQua = MainWindow._controller.EseguiQuery("select * from gestgaredb.programma_qualifiche where idprogramma = " + dtId.Rows[0][0].ToString().Trim());
                        for (int k = 0; k < dtQua.Rows.Count; k++)
                        {
                            if (dsCriteri.Tables[0].Rows[i]["Cat1_" + j.ToString().Trim()].ToString().Trim() != "")
                            {
                                sqlins = "insert into gestgaredb.criteri_catqua_righe values (" + dt.Rows[0][0].ToString().Trim() + " , 0, ";
                                sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["Cat1_" + j.ToString().Trim()].ToString().Trim()) + "', '" + TestoSql(dtQua.Rows[k][1].ToString().Trim()) + "', " + j.ToString().Trim() + ")";
                                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                            }
                            if (dsCriteri.Tables[0].Rows[i]["Cat2_" + j.ToString().Trim()].ToString().Trim() != "")
                            {
                                sqlins = "insert into gestgaredb.criteri_catqua_righe values (" + dt.Rows[0][0].ToString().Trim() + " , 0, ";
                                sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["Cat2_" + j.ToString().Trim()].ToString().Trim()) + "', '" + TestoSql(dtQua.Rows[k][1].ToString().Trim()) + "', " + j.ToString().Trim() + ")";
                                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                            }
                        }
                    }
                    else
                    {
                        sqlins = "insert into gestgaredb.criteri_catqua_gruppi values (" + dt.Rows[0][0].ToString().Trim() + " , 0, " + j.ToString() + " , ";
                        sqlins = sqlins + NumeroSql(dsCriteri.Tables[0].Rows[i]["Minimo" + j.ToString().Trim()].ToString().Trim()) + ", " + NumeroSql(dsCriteri.Tables[0].Rows[i]["Massimo" + j.ToString().Trim()].ToString().Trim()) + ")";

                        ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

                        if (dsCriteri.Tables[0].Rows[i]["Cat1_" + j.ToString().Trim()].ToString().Trim() != "")
                        {
                            sqlins = "insert into gestgaredb.criteri_catqua_righe values (" + dt.Rows[0][0].ToString().Trim() + " , 0, ";
                            sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["Cat1_" + j.ToString().Trim()].ToString().Trim()) + "', '', " + j.ToString().Trim() + ")";
                            ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                        }
                        if (dsCriteri.Tables[0].Rows[i]["Cat2_" + j.ToString().Trim()].ToString().Trim() != "")
                        {
                            sqlins = "insert into gestgaredb.criteri_catqua_righe values (" + dt.Rows[0][0].ToString().Trim() + " , 0, ";
                            sqlins = sqlins + "'" + TestoSql(dsCriteri.Tables[0].Rows[i]["Cat2_" + j.ToString().Trim()].ToString().Trim()) + "', '', " + j.ToString().Trim() + ")";
                            ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
                        }


                    }
                }

                // Every entrant of the new race is pointed at this criteria set, so with several
                // source rows the last one processed wins.
                sqlins = "update gestgaredb.iscrizioni set Criteri_Squadra = " + dt.Rows[0][0].ToString().Trim() + " where idgara=" + dtId.Rows[0][0].ToString().Trim();
                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);

            }

            /* CLASSIFICHE SPECIALI */
            sqlins = "SELECT Classifica_Speciale FROM gestgaredb.iscrizioni_classifichespeciali a, " + Environment.NewLine +
                "gestgaredb.iscrizioni b where a.idIscrizioni = b.id  " + Environment.NewLine +
                "and Anno = " + DateTime.Now.Year.ToString() + " and Gara = " + sql + Environment.NewLine +
                "group by a.Classifica_Speciale";

            // Lists the distinct special classifications used by entrants of the new race.
            var dtClassSpeciali = MainWindow._controller.EseguiQuery(sqlins);

            if (dtClassSpeciali.Rows.Count > 0)
            {
                // When any exist, a modal dialog opens for the new year and race. The import waits
                // until the dialog is closed.
                var ade = new AdeguaClassificheSpeciali(DateTime.Now.Year.ToString().Trim(), sql);
                ade.ShowDialog();
            }

            /* INIZIO TRACKING */
            sqlins = @"Select * from tracking";
            // Every row of the source `tracking` table is copied, with no filter on Anno or Gara.
            DataSet dsTracking = this._Select_Access(sqlins, cnn);

            for (int i = 0; i < dsTracking.Tables[0].Rows.Count; i++)
            {
                sqlins = @"insert into gestgaredb.tracking (Anno, Gara, Giorno, Composizione_Squadre, Sorteggio, Ordine_Tiro, idgara) values (";
                sqlins = sqlins + DateTime.Now.ToString("yyyy") + ", " + sql + @" , ";
                // Columns 2 to 5 are read by position and fill Giorno, Composizione_Squadre,
                // Sorteggio and Ordine_Tiro in that order.
                sqlins = sqlins + NumeroSql(dsTracking.Tables[0].Rows[i][2].ToString().Trim()) + @" , ";
                sqlins = sqlins + NumeroSql(dsTracking.Tables[0].Rows[i][3].ToString().Trim()) + @" , ";
                sqlins = sqlins + NumeroSql(dsTracking.Tables[0].Rows[i][4].ToString().Trim()) + @" , ";
                sqlins = sqlins + NumeroSql(dsTracking.Tables[0].Rows[i][5].ToString().Trim()) + ", " + dtId.Rows[0][0].ToString().Trim() + ")";

                ricito = MainWindow._controller.EseguiQueryGenerica(sqlins);
            }
            /* FINE TRACKING */

            MessageBox.Show("Finito. " + DateTime.Now.Year.ToString() + "  " + sql);


        }
    }
}
