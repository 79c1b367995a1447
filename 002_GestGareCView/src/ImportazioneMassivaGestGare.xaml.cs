/*
 * Copies shooting competitions out of an Access file, read through the Jet OLE DB provider, into
 * the gestgaredb tables, which are written through MainWindow._controller. bImporta_Click picks
 * the programma rows that fall in the requested year range. For each one it writes Anno and Gara
 * into tAnno and tGara and calls importa, which reads its input back from those same text boxes.
 * importa inserts the competition header under a new gara number from CercaUltimaGara, then fills
 * the child tables in a fixed order, because later inserts look up ids and Sequenza values that
 * earlier ones wrote. Each child row links to its parent by reading the highest id in the parent
 * table right after the parent insert. When a competition is done, a row is added to the
 * importazione table, which the stato grid shows, and DoEvents lets the window repaint between
 * competitions.
 */
using GestGareC_Controller;
using MimeKit.Encodings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;



namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ImportazioneMassivaGestGare.xaml
    /// </summary>
    public partial class ImportazioneMassivaGestGare : Window
    {

        /// <summary>
        /// Set only through SetController. importa and the rest of the import go through the static
        /// MainWindow._controller instead, so a controller passed here does not change which
        /// database the import writes to.
        /// </summary>
        UserController _controller;

        /// <summary>
        /// Log of finished imports. It has one row per competition passed to importa and stays
        /// bound to the stato grid once bImporta_Click sets ItemsSource. Rows are never removed, so
        /// repeated clicks add to the same list.
        /// </summary>
        DataTable importazione = new DataTable();

        public ImportazioneMassivaGestGare()
        {
            InitializeComponent();

            // The four columns match the log row built at the end of importa. The two GG columns
            // hold the source year and race, and the two GG25 columns hold the year and the gara
            // number assigned in the target database.
            importazione.Columns.Add("Anno GG");
            importazione.Columns.Add("Gara GG");
            importazione.Columns.Add("Anno GG25");
            importazione.Columns.Add("Gara GG25");
        }

        /// <summary>
        /// Stores the controller in _controller. The import code itself does not read this field.
        /// </summary>
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Runs one non-query statement on the Access connection. It opens the connection first if
        /// it is closed and leaves it open afterwards. A failing statement throws an OleDbException
        /// back to the caller.
        /// </summary>
        private void esegui_insert_access(OleDbConnection cn, String sql)
        {
            OleDbCommand cmd = new OleDbCommand();
            if (cn.State == ConnectionState.Closed) cn.Open();
            cmd.Connection = cn;
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs an Access SELECT and returns its result as the single table "tabella" inside a new
        /// DataSet. Callers read Tables[0], which is that table, even when the query returns no
        /// rows.
        /// </summary>
        private DataSet _Select_Access(string sql, OleDbConnection cn)
        {
            DataSet ds = new DataSet();
            OleDbDataAdapter da = new OleDbDataAdapter();
            OleDbCommand cmd = new OleDbCommand();

            cmd.Connection = cn;

            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;

            da.SelectCommand = cmd;
            // DbDataAdapter.Fill opens a closed connection itself and closes it again when done,
            // so callers can pass a connection that has never been opened.
            da.Fill(ds, "tabella");
            return ds;
        }

        /// <summary>
        /// Imports one competition, identified only by the current contents of tAnno and tGara. The
        /// steps run in order: the programma header, then campi, categorie, qualifiche and giorni,
        /// then gruppi, sequenza campi, premi, seq impostata, iscrizioni, gruppi squadre, batterie
        /// and barrage batterie, criteri squadre, the classifiche speciali dialog, tracking, and
        /// finally the log row. Most insert failures are either ignored or shown in a MessageBox,
        /// and the import carries on. There is no transaction, so rows that were already written
        /// stay in place.
        /// </summary>
        private void importa()
        {
            bool risposta = true;

            // Anno is compared as a quoted text value in Access, while Gara is put into the SQL as
            // a bare number. This pattern repeats for every Access query in this method.
            string sql = "Select * from iscrizioni where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // A new OleDbConnection to the file named in pathGG is built for each competition. It
            // is shared by every Access read below.
            string path = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathGG.Text;
            OleDbConnection cn = new OleDbConnection(path);


            DataSet ds = new DataSet();
            OleDbDataAdapter da = new OleDbDataAdapter();
            

            // The column order of this select has to match the insert column list below. From the
            // third column on, values are copied by position, so adding, removing or reordering a
            // column on only one side would shift every later value into the wrong field.
            sql = "select Anno, Gara, GaraOK, Gara_Fitav, Denominazione1, Denominazione2, \r\n                    Specialita, Codice_Societa, Nome_Societa, Localita, Provincia, Regione, \r\n                    Data_Inizio, Data_Fine, Tipo_Competizione, Gara_Scorrere, Individuale,\r\n                    Squadre_Prefissate, Squadre_Non_Prefissate, Sorteggio, Reintegro, Premi_Netti,\r\n                    Maggioranza, Gara_Abbinata1, Gara_Abbinata2, Reiscrizione, Piattelli_Ind, Piattelli_Squ, \r\n                    N_Campi, Importo_Iscrizione,  Importo_Abbonamento, Importo_Cauzione, \r\n                    Importo_Rif_Reintegro, Importo_Rif_Reint_Abb, Importo_Reiscrizione, Importo_Servizio_Campo, \r\n                    Importo_Iscriz_Abb, Tipo_Consuntivazione, Numero_Zeri, Massimo_Class_Speciali, Serie_Clas, \r\n                    Isc_2Giorno, Gara_Maggioranza, FinaleCampIt, FlagZeriElica, ZeriElica, ElicaSingola, \r\n                    ElicaDoppietto, ElicaTripletto, Numero_Giurie, Fitasc, FitascPosiz, ClassInternaz, \r\n                    MolteSquadre, ClassUpDate, AcqBox_Aggiornamento, PiattelliSerie, StatinoFitasc, DistanziaEl, \r\n                    RegoleFinali, TriplettoPC, DoppiettoPC, MatPom, Giorni, NomiBattPC, TA2Colpi, Data_Ultimo_Agg, \r\n                    Ora_Ultimo_Agg, FUNuova, Indirizzo_EMail, Durata_Serie, IscIol, Versione, SudClaGru_Abilitato, \r\n                    SudClaGru_Serie, SudClaGru_A, SudClaGru_B, SudClaGru_Finale, PartGio, CampoAN, BibNumber, \r\n                    ClassificaPresunta, MixedTeam, MixedTeam_Iscr1, MixedTeam_Rei1, MixedTeam_Iscr2, MixedTeam_Rei2, \r\n                    Training, AnnoTraining, ShootingData, AltraSocieta, Cap, Logo, CodiceFiscale, CodiceEvento, \r\n                    OrariOnLine, FlagFineGara, PinFineGara, Coordinatore, FlagReiClass, Classificazione,  \r\n                    Annullata, nGruppoSorteggio, GaraSG from programma where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            ds = _Select_Access(sql, cn);

            // Only this source check stops the import. If the race has no programma row in Access,
            // nothing is written for it, and the log row is also skipped.
            if (ds.Tables[0].Rows.Count == 0)
            {
                MessageBox.Show("Programma gara inesistente");
                return;
            }

            // The returned string is used everywhere below as the gara number in the target
            // database. It can differ from tGara.Text, which is only used to filter the Access
            // queries.
            string gara = MainWindow._controller.CercaUltimaGara(
                          
                tAnno.Text
                
                
                );

            // Same column list as the Access select above, in the same order. Anno and Gara are
            // supplied separately, and the loop appends every remaining column value in turn.
            sql =
                @"Insert into gestgaredb.programma 
                    (Anno, Gara, GaraOK, Gara_Fitav, Denominazione1, Denominazione2, 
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
                    Annullata, nGruppoSorteggio, GaraSG) values (";
            // The target Anno is the text of tAnno put in unquoted, and Gara is the value from
            // CercaUltimaGara. This is why the copy loop below starts at index 2 and skips the
            // Access Anno and Gara columns.
            sql += tAnno.Text + " , " + gara + " , ";


            // recupero record riga da inserire
            DataRow rigaProgr = ds.Tables[0].Rows[0];

            string sq = "";
            // sq becomes "P" when either Squadre_Prefissate or Squadre_Non_Prefissate is "S" after
            // trimming, and "" otherwise. This decides whether the RILEVAZIONI O2W2 region runs
            // later on.
            sq = (ds.Tables[0].Rows[0]["Squadre_Prefissate"].ToString().Trim() == "S" || ds.Tables[0].Rows[0]["Squadre_Non_Prefissate"].ToString().Trim() == "S") ? "P" : "";

            // prendo ad una ad una le colonne ed il loro contenuto partendo da quella posta alla posizione "2"
            for (int i = 2; i < ds.Tables[0].Columns.Count; i++)
            {
                // Every value is followed by a comma, and the last comma is removed after the
                // loop. If the row had only Anno and Gara, the Substring would cut the space after
                // the gara value instead, because the loop would add nothing.
                DataColumn colonna = ds.Tables[0].Columns[i];
                object valoreCella = rigaProgr[i];

                // gestione valori null
                if (valoreCella == DBNull.Value)
                {
                    // DBNull becomes an SQL NULL no matter what type the column has, so the type
                    // checks below only ever see real values.
                    sql += "NULL,";
                    continue;
                }

                // scelgo come trattare il campo in base al suo tipo
                Type tipo = colonna.DataType;

                // Text is trimmed, and each single quote is escaped with a backslash, which is how
                // MySQL escapes quotes inside string literals. For example, O'Neil becomes
                // 'O\'Neil'.
                if (tipo == typeof(string))
                {
                    sql += "'" + valoreCella.ToString().Trim().Replace("'", "\\'") + "',";
                }
                else if (tipo == typeof(DateTime))
                {
                    // Only the date part is kept. Any time of day in an Access date column is
                    // dropped by the yyyy-MM-dd format.
                    DateTime data = Convert.ToDateTime(valoreCella);
                    sql += "'" + data.ToString("yyyy-MM-dd") + "',";
                }
                else if (tipo == typeof(bool))
                {
                    // Access yes/no values are written as 1 or 0.
                    sql += Convert.ToBoolean(valoreCella) ? "1," : "0,";
                }
                else if (tipo == typeof(int) || tipo == typeof(long) || tipo == typeof(short))
                {
                    sql += valoreCella.ToString() + ",";
                }
                else if (tipo == typeof(decimal) || tipo == typeof(double) || tipo == typeof(float))
                {
                    // ToString follows the current culture. Any decimal comma is turned into a
                    // dot, so 12,5 under an Italian culture becomes 12.5.
                    sql += valoreCella.ToString().Replace(",", ".") + ",";
                }
                else
                {
                    // Any other type is quoted and escaped like a string, using whatever ToString
                    // returns for it.
                    sql += "'" + valoreCella.ToString().Trim().Replace("'", "\\'") + "',";
                }

            }

            // Removes the trailing comma left by the last value before the list is closed.
            sql = sql.Substring(0, sql.Length - 1);
            sql += ")";
            // The insert result is not checked. If it fails, the id lookup below finds no row, and
            // the first access to dtProgr.Rows[0] throws.
            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

            //  recupero idProgramma
            sql = "select id from gestgaredb.programma where Anno = " + tAnno.Text + " and gara = " + gara;
            // dtProgr.Rows[0][0] is the new programma id. It is reused as idprogramma, IdGara or
            // idgara by nearly every insert that follows. The query assumes Anno and gara identify
            // a single programma row in the target database.
            DataTable dtProgr = MainWindow._controller.EseguiQuery(sql);

            // PROGRAMMA CAMPI 
            sql = "select * from programma where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // A second read of the same programma row, this time with every column. The fixed list
            // above does not include the repeated Campo, Categoria, Qualifica and N_Serie_ columns
            // read below.
            DataSet dsprogr = _Select_Access(sql, cn);

            // Campo1 to Campo16 are read one by one. Each value that is not the text "0" becomes a
            // programma_campi row of program id, slot number, value and NULL. Sequenza campi and
            // seq impostata later look up rows here by Campo, so this has to run before them.
            for (int kk = 1; kk <= 16; kk++)
            {
                // Only the exact text "0" is skipped. A null Campo turns into "" and still gets a
                // row with an empty value.
                if (dsprogr.Tables[0].Rows[0]["Campo" + kk.ToString().Trim()].ToString().Trim() != "0")
                {
                    sql = "insert into gestgaredb.programma_campi values (" + dtProgr.Rows[0][0].ToString().Trim()
                        + " , " + kk.ToString() + " , " + dsprogr.Tables[0].Rows[0]["Campo" + kk.ToString().Trim()].ToString().Trim() + ", NULL)";
                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }
            }

            // programma categorie
            for (int kk = 1; kk <= 10; kk++)
            {
                // Each non-empty Categoria1 to Categoria10 becomes one programma_categorie row,
                // with no slot number saved.
                if (dsprogr.Tables[0].Rows[0]["Categoria" + kk.ToString().Trim()].ToString().Trim() != "")
                {
                    sql = "insert into gestgaredb.programma_categorie values (" + dtProgr.Rows[0][0].ToString().Trim()
                        + " , '" + dsprogr.Tables[0].Rows[0]["Categoria" + kk.ToString().Trim()].ToString().Trim() + "')";
                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }
            }

            // programma qualifiche
            for (int kk = 1; kk <= 10; kk++)
            {
                // Each non-empty Qualifica1 to Qualifica10 becomes one programma_qualifiche row.
                // Criteri squadre later reads these rows back by idprogramma and takes the value
                // from their second column.
                if (dsprogr.Tables[0].Rows[0]["Qualifica" + kk.ToString().Trim()].ToString().Trim() != "")
                {
                    sql = "insert into gestgaredb.programma_qualifiche values (" + dtProgr.Rows[0][0].ToString().Trim()
                        + " , '" + dsprogr.Tables[0].Rows[0]["Qualifica" + kk.ToString().Trim()].ToString().Trim() + "')";
                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }
            }


            // programma giorni
            for (int kk = 1; kk <= 3; kk++)
            {

                // One programma_giorni row is written for each of the three days whose N_Serie_
                // value is not "0". The number of series is written quoted. Gruppi squadre later
                // reads these rows back ordered by Giorno.
                if (dsprogr.Tables[0].Rows[0]["N_Serie_" + kk.ToString().Trim()].ToString().Trim() != "0")
                {
                    sql = "insert into gestgaredb.programma_giorni values (" + dtProgr.Rows[0][0].ToString().Trim()
                            + " , " + kk.ToString().Trim() + ", '" + dsprogr.Tables[0].Rows[0]["N_Serie_" + kk.ToString().Trim()].ToString().Trim() + "', NULL, NULL)";
                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }

            }

            // gruppi
            sql = "select * from gruppiclassifiche where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Each Access gruppiclassifiche row becomes a gruppi row linked by program id, year
            // and gara. After that come its category/qualification pairs.
            DataSet ds4 = _Select_Access(sql, cn);
            for (int i = 0; i < ds4.Tables[0].Rows.Count; i++)
            {
                sql = "Insert into gestgaredb.gruppi (IdGara, Anno, Gara, Tipo, Gruppo, Descrizione, TipoFinale, Online) values (";
                sql = sql + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text + ", " + gara + " , ";
                // Gruppo and TipoFinale are copied as they are, Descrizione goes through the
                // controller's Safe, and Tipo and Online are fixed constants.
                sql = sql + "'C'," + ds4.Tables[0].Rows[i]["Gruppo"].ToString().Trim() + ", '" + MainWindow._controller.Safe(ds4.Tables[0].Rows[i]["Descrizione"].ToString().Trim()) + "',";
                sql = sql + "'" + ds4.Tables[0].Rows[i]["TipoFinale"].ToString().Trim() + "','S')";
                risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                // The group just inserted is found as the highest id in gruppi. The catqua rows
                // below attach to it, which only works if no other gruppi insert runs at the same
                // time.
                DataTable dt = MainWindow._controller.EseguiQuery("Select id from gestgaredb.gruppi order by id desc limit 0,1");

                for (int kk = 1; kk <= 50; kk++)
                {
                    // Cat k is paired with Qua k from the same slot. For example, Cat3 with Qua3
                    // gives one gruppi_catqua row, and an empty Cat skips that slot even when its
                    // Qua is set.
                    if (ds4.Tables[0].Rows[i]["Cat" + kk.ToString()].ToString().Trim() != "")
                    {
                        sql = "insert into gestgaredb.gruppi_catqua values (";
                        sql = sql + dt.Rows[0][0].ToString().Trim() + ", ";
                        sql = sql + "'" + ds4.Tables[0].Rows[i]["Cat" + kk.ToString()].ToString().Trim() + "',";
                        // A qualification value of SSS is saved as an empty string. Any other
                        // value is saved trimmed.
                        sql = sql + "'" + (ds4.Tables[0].Rows[i]["Qua" + kk.ToString()].ToString().Trim() == "SSS" ? "" : ds4.Tables[0].Rows[i]["Qua" + kk.ToString()].ToString().Trim()) + "')";
                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }
                    
                }
            

            }



            // Sequenza Campi
            sql = "Select * from SequenzaCampi where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Each SequenzaCampi row becomes a sequenzacampi header. A failed header insert is
            // reported with its SQL and skips that header's detail rows.
            DataSet SC = _Select_Access(sql, cn);
            int riga3 = 0;
            while (riga3 < SC.Tables[0].Rows.Count)
            {
                sql = "insert into gestgaredb.sequenzacampi (Anno, Gara, N_Serie, Giorno, MatPom, idGara) values (";
                sql = sql + tAnno.Text + ", " + gara + ", " + SC.Tables[0].Rows[riga3]["N_Serie"].ToString().Trim() + " , ";
                sql = sql + SC.Tables[0].Rows[riga3]["Giorno"].ToString().Trim() + " , ";
                // N_Serie and Giorno go into the SQL unquoted, so the Access values have to be
                // numeric text.
                sql = sql + "'" + MainWindow._controller.Safe(SC.Tables[0].Rows[riga3]["MatPom"].ToString().Trim()) + "' , ";
                sql = sql + dtProgr.Rows[0][0].ToString().Trim() + ")";
                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                if (!risposta)
                {
                    MessageBox.Show("Errore Sequenza Campi: " + sql);
                }
                else
                {
                    // prendo valore ultimo inserito
                    sql = "Select id from sequenzacampi order by ID desc limit 0,1";
                    // This lookup has no gestgaredb schema prefix, unlike the other id lookups, so
                    // it reads sequenzacampi from whatever database the controller's connection
                    // uses by default.
                    DataTable dtid = MainWindow._controller.EseguiQuery(sql);

                    int col = 1;
                    while (col <= 16)
                    {
                        // For each non-empty Campo1 to Campo16 of this row, the detail stores the
                        // column number and the Sequenza that programma_campi holds for that Campo
                        // value in this program. If no programma_campi row matches, the scalar
                        // subquery gives NULL.
                        if (SC.Tables[0].Rows[riga3]["Campo" + col.ToString().Trim()].ToString().Trim() != "")
                        {

                            sql = "insert into gestgaredb.sequenzacampi_dett values (";
                            sql = sql + dtid.Rows[0][0].ToString().Trim() + " , ";
                            sql = sql + col.ToString() + " , (select Sequenza from gestgaredb.programma_campi where idprogramma = "
                                + dtProgr.Rows[0][0].ToString().Trim() + " and Campo =  "
                                + SC.Tables[0].Rows[riga3]["Campo" + col.ToString().Trim()].ToString().Trim() + ") )";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                            if (!risposta)
                            {
                                MessageBox.Show("Errore Sequenza Campi Dettaglio: " + sql);
                            }

                        }
                        col++;
                    }


                }

                riga3++;
            }

            // Premi
            sql = "select * from premi  where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Each Access premi row becomes one premi row, plus its amount rows and its
            // category/qualification rows.
            DataSet ds1 = _Select_Access(sql, cn);
            int riga2 = 0;
            while (riga2 < ds1.Tables[0].Rows.Count)
            {

                // imponibile ends up as Importo_Lordo parsed as a decimal, as long as at least one
                // NPre1 to NPre16 parses as an integer. Otherwise it stays 0. n_premi adds up the
                // parsed counts, but that sum is not written anywhere.
                int n_premi = 0;
                Decimal imponibile = 0;
                for (int p = 1; p <= 16; p++)
                {
                    int n;
                    bool ok = Int32.TryParse(ds1.Tables[0].Rows[riga2]["NPre" + p.ToString()].ToString().Trim(), out n);
                    if (ok)
                    {
                        n_premi = n_premi + n;
                        Decimal impo;
                        ok = Decimal.TryParse(ds1.Tables[0].Rows[riga2]["Importo_Lordo"].ToString().Trim(), out impo);
                        if (ok) imponibile = impo;
                    }

                }

                // Importo_Lordo is written with InvariantCulture so the decimal separator is
                // always a dot, whatever the machine's culture. Numero_Premi is copied as it is,
                // not taken from the NPre sum.
                sql = @"insert into gestgaredb.premi 
                    (IdGara, Anno, Gara, Gruppo, Numero_Premi, Descrizione, Importo_Lordo, Ritenuta_Acconto, 
                    Reintegro, Ripartizione_Percentuale, ContaReiscritti, Consolazione, TipoFinale, ClaSpe, 
                    Tipo, Riservato, GruppoPremioRiservato, NumeroPremiRiservato, Importo_Lordo_Riservati, Giorno)
                    values (" + dtProgr.Rows[0][0].ToString().Trim() + ", " + tAnno.Text + ", " + gara + " , " + ds1.Tables[0].Rows[riga2]["Gruppo"].ToString().Trim() + @",
                    " + ds1.Tables[0].Rows[riga2]["Numero_Premi"].ToString().Trim() + @",  
                    '" + MainWindow._controller.Safe(ds1.Tables[0].Rows[riga2]["Descrizione"].ToString().Trim()) + "', " + imponibile.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", ";

                sql = sql + ds1.Tables[0].Rows[riga2]["Ritenuta_Acconto"].ToString().Trim() + ", " + ds1.Tables[0].Rows[riga2]["Reintegro"].ToString().Trim() + @",
                    'N','',0,'" + ds1.Tables[0].Rows[riga2]["TipoFinale"].ToString().Trim() + "', '" + ds1.Tables[0].Rows[riga2]["ClaSpe"].ToString().Trim() + @"',
                    'E','N',0,0,0,'T')";

                risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                // A premi row that fails to insert also skips its amounts and catqua rows, and the
                // loop moves on to the next Access row.
                if (!risposta) { riga2++; continue; }

                // prendo id inserito con premio
                sql = "Select id from gestgaredb.premi order by ID desc limit 0,1";
                // The new premio is found as the highest id in premi. The amounts and catqua rows
                // below depend on this being the row that was just inserted.
                DataTable dtid = MainWindow._controller.EseguiQuery(sql);


                // Each slot whose NPre parses as an integer becomes a premi_importi row with the
                // slot number, the NPre text and the ImpPre text. ImpPre is put in unquoted and
                // without any comma-to-dot change.
                for (int p = 1; p <= 16; p++)
                {

                    int n;
                    bool ok = Int32.TryParse(ds1.Tables[0].Rows[riga2]["NPre" + p.ToString()].ToString().Trim(), out n);
                    if (ok)
                    {
                        sql = "insert into gestgaredb.premi_importi values (" + dtid.Rows[0][0].ToString().Trim() + " , " + p.ToString() + ", "
                            + ds1.Tables[0].Rows[riga2]["NPre" + p.ToString()].ToString().Trim() + ", "
                            + ds1.Tables[0].Rows[riga2]["ImpPre" + p.ToString()].ToString().Trim() + ")";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }
                }

                // This is every pairing of each non-empty Cat with each non-empty Qua, not a
                // slot-by-slot pairing. For example, Cat1 and Cat2 set with Qua1 to Qua3 set gives
                // six premi_catqua rows, and a premio with no Qua set gets none.
                for (int jj = 1; jj <= 50; jj++)
                {
                    if (ds1.Tables[0].Rows[riga2]["Cat" + jj.ToString()].ToString().Trim() != "")
                    {
                        for (int tt = 1; tt <= 50; tt++)
                        {
                            if (ds1.Tables[0].Rows[riga2]["Qua" + tt.ToString()].ToString().Trim() != "")
                            {
                                sql = "insert into gestgaredb.premi_catqua values (" + dtid.Rows[0][0].ToString().Trim()
                                    + " , '" + ds1.Tables[0].Rows[riga2]["Cat" + jj.ToString()].ToString().Trim() + "', '"
                                    + (ds1.Tables[0].Rows[riga2]["Qua" + tt.ToString()].ToString().Trim() == "SSS" ? "" : ds1.Tables[0].Rows[riga2]["Qua" + tt.ToString()].ToString().Trim())
                                    + "')";

                                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                            }

                        }
                    }
                }

                riga2++;
            }

            // Seq Impostata
            sql = "Select * from SeqImpostata where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Seq1 to Seq40 of each SeqImpostata row are treated as up to five blocks of eight
            // columns. Each block becomes one SeqImpostata row with a sequence row for each
            // non-empty column in it.
            DataSet SI = _Select_Access(sql, cn);
            int riga4 = 0;
            while (riga4 < SI.Tables[0].Rows.Count)
            {

                int No = 0;
                // k takes the values 1, 9, 17, 25 and 33, so No counts how many block-opening
                // columns are non-empty. For example, Seq1 and Seq9 set gives No equal to 2.
                for (int k = 1; k < 40; k = k + 8)
                {
                    if (SI.Tables[0].Rows[riga4]["Seq" + k.ToString()].ToString().Trim() != "") No++;
                }

                // A row whose block-opening columns are all empty writes nothing.
                if (No == 0) { riga4++; continue; }
                // The blocks are taken in order from the first, No of them. If Seq1 is empty but
                // Seq9 is set, No is 1 and only the block Seq1 to Seq8 is read.
                int nu = 1;
                while (nu <= No)
                {
                    sql = "insert into gestgaredb.SeqImpostata (IdGara, Anno,Gara,SequenzaCampiClass,GruppiCampi) values (";
                    sql = sql + dtProgr.Rows[0][0].ToString().Trim() + ", " + tAnno.Text + ", " + gara + ",0, " + nu.ToString() + ") ";
                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    if (!risposta)
                    {
                        MessageBox.Show("Errore Sequenza Impostata: " + sql);
                    }

                    else
                    {
                        // prendo valore ultimo inserito
                        sql = "Select id from gestgaredb.SeqImpostata order by ID desc limit 0,1";
                        DataTable dtid = MainWindow._controller.EseguiQuery(sql);

                        int n_seq = 0;
                        // For block nu the columns run from Seq[1+(nu-1)*8] to Seq[nu*8]. For
                        // example, nu = 2 covers Seq9 to Seq16.
                        for (int k = 1 + (nu - 1) * 8; k < (1 + (nu - 1) * 8 + 8); k++)
                        {
                            if (SI.Tables[0].Rows[riga4]["Seq" + k.ToString()].ToString().Trim() != "")
                            {
                                n_seq++;
                                sql = "insert into gestgaredb.seqimpostata_sequenza values (";
                                sql = sql + dtid.Rows[0][0].ToString().Trim() + ", ";
                                // n_seq numbers only the non-empty columns of the block, starting
                                // at 1. The stored Sequenza is looked up in programma_campi by the
                                // Campo value from the Seq column.
                                sql = sql + nu.ToString() + ", " + n_seq.ToString() + " ,(select Sequenza from gestgaredb.programma_campi where idprogramma = "
                                + dtProgr.Rows[0][0].ToString().Trim() + " and Campo =  "
                                + SI.Tables[0].Rows[riga4]["Seq" + k.ToString()].ToString().Trim() + "));";
                                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                            }
                        }

                    }
                    nu++;
                }

                riga4++;
            }


            // iscrizioni
            sql = "Select * from iscrizioni where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Each Access registration becomes a gestgaredb.iscrizioni row linked to the new
            // program. Its special classifications and per-day team assignments follow. Batterie
            // later find these rows by progressivo and reiscrizione.
            DataSet ds3 = _Select_Access(sql, cn);
            int riga = 0;
            while (riga < ds3.Tables[0].Rows.Count)
            {
                string data = "";

                // Data_Nascita is taken as a date string in day/month/year order. The time after
                // the first space is dropped and the parts are rearranged into yyyy-MM-dd. A value
                // not in that form throws an IndexOutOfRangeException, which is not caught here
                // and ends the import.
                if (ds3.Tables[0].Rows[riga]["Data_Nascita"].ToString().Trim() != "")
                {
                    data = ds3.Tables[0].Rows[riga]["Data_Nascita"].ToString().Trim().Split(' ')[0];
                    data = data.Split('/')[2] + "-" + data.Split('/')[1] + "-" + data.Split('/')[0];
                }

                // Empty numeric fields become 0, amounts and Calibro get their decimal comma
                // changed to a dot, text fields escape single quotes with a backslash, Qualifica
                // SSS becomes empty, and an empty Data_Nascita becomes null. Progressivo and
                // Reiscrizione are copied as they are.
                sql = @"insert into gestgaredb.iscrizioni (idgara, anno, gara, Progressivo, Reiscrizione, Codice, Pettorale_Pre,Cognome_Nome,Tessera, Tipo_Tessera, Categoria, Qualifica, Importo_Iscrizione, Importo_Rif_Reintegro, Fucile, Cartucce, Calibro, Importo_Servizio_Campo, Squadra, Cat_Squadra, Data_Nascita) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text + ", " + gara + ", " + ds3.Tables[0].Rows[riga]["Progressivo"].ToString() + ", " + ds3.Tables[0].Rows[riga]["Reiscrizione"].ToString() + ", " + ((ds3.Tables[0].Rows[riga]["Codice"].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Codice"].ToString()) + ", " + ((ds3.Tables[0].Rows[riga]["Pettorale_Pre"].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Pettorale_Pre"].ToString()) + ", '" + ds3.Tables[0].Rows[riga]["Cognome_Nome"].ToString().Replace("'", "\\'") + "','" + ds3.Tables[0].Rows[riga]["Tessera"].ToString().Replace("'", "\\'") + "', '" + ds3.Tables[0].Rows[riga]["Tipo_Tessera"].ToString().Replace("'", "\\'") + "', '" + ds3.Tables[0].Rows[riga]["Categoria"].ToString().Replace("'", "\\'") + "', '" + (ds3.Tables[0].Rows[riga]["Qualifica"].ToString() == "SSS" ? "" : ds3.Tables[0].Rows[riga]["Qualifica"].ToString().Replace("'", "\\'")) + "', " + ((ds3.Tables[0].Rows[riga]["Importo_Iscrizione"].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Importo_Iscrizione"].ToString().Replace(",", ".")) + ", " + ((ds3.Tables[0].Rows[riga]["Importo_Rif_Reintegro"].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Importo_Rif_Reintegro"].ToString().Replace(",", ".")) + ", '" + ds3.Tables[0].Rows[riga]["Fucile"].ToString().Replace("'", "\\'") + "', '" + ds3.Tables[0].Rows[riga]["Cartucce"].ToString().Replace("'", "\\'") + "', " + ((ds3.Tables[0].Rows[riga]["Calibro"].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Calibro"].ToString().Replace(",", ".")) + ", " + ((ds3.Tables[0].Rows[riga]["Importo_Servizio_Campo"].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Importo_Servizio_Campo"].ToString().Replace(",", ".")) + ", '" + ds3.Tables[0].Rows[riga]["Squadra"].ToString().Replace("'", "\\'") + "', '" + ds3.Tables[0].Rows[riga]["Cat_Squadra"].ToString().Replace("'", "\\'") + "', " + ((ds3.Tables[0].Rows[riga]["Data_Nascita"].ToString().Trim() != "") ? "'" + data + "'" : "null") + ") ";

                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                // A failed registration is shown with its SQL and the loop skips to the next row,
                // so its special classifications and days are not written.
                if (!risposta) {   MessageBox.Show("ERRORE : " + sql); riga++; continue; }

                // The new registration is read back as the highest id. The first column of that
                // row is used as idIscrizioni for the child rows.
                sql = "select * from gestgaredb.iscrizioni order by id desc limit 0,1";
                DataTable iscr = MainWindow._controller.EseguiQuery(sql);
                if (iscr.Rows.Count == 0) { riga++; continue; }

                // prendo ad una ad una le classifiche speciali di squadra
                for (int i = 1; i < 10; i++)
                {
                    // Class_Spec1 to Class_Spec9 are checked, and each non-empty one adds an
                    // iscrizioni_classifichespeciali row. The check after the criteri step then
                    // decides from these rows whether to open AdeguaClassificheSpeciali.
                    if (ds3.Tables[0].Rows[riga]["Class_Spec" + i.ToString().Trim()].ToString().Trim() != "")
                    {
                        sql = "insert into gestgaredb.iscrizioni_classifichespeciali values (";
                        sql = sql + iscr.Rows[0][0].ToString().Trim() + ", '" + ds3.Tables[0].Rows[riga]["Class_Spec" + i.ToString().Trim()].ToString().Trim() + "')";
                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }

                }

                // prendo ad una ad una gli incarichi nei 3 giorni

                for (int i = 1; i <= 3; i++)
                {
                    // Days 1 to 3 get an iscrizioni_giorni row when N_Squadra is not the exact
                    // text "0". The Specifica is fixed, and empty N_Posizione or Pettorale values
                    // become 0.
                    if (ds3.Tables[0].Rows[riga]["N_Squadra" + i.ToString().Trim()].ToString() != "0")
                    {
                        sql = @"insert into gestgaredb.iscrizioni_giorni (idIscrizioni,Giorno,Specifica,N_Squadra,N_Posizione,Pettorale) values
                                    (" + iscr.Rows[0][0].ToString().Trim() + "," + i.ToString() + " , 'Q'," + ds3.Tables[0].Rows[riga]["N_Squadra" + i.ToString().Trim()].ToString() + " , "
                                + ((ds3.Tables[0].Rows[riga]["N_Posizione" + i.ToString().Trim()].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["N_Posizione" + i.ToString().Trim()].ToString()) + " , "
                                + ((ds3.Tables[0].Rows[riga]["Pettorale" + i.ToString().Trim()].ToString() == "") ? "0" : ds3.Tables[0].Rows[riga]["Pettorale" + i.ToString().Trim()].ToString()) + ")";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }
                }


                riga++;
            }

            // gruppi squadre 
            sql = "Select * from gruppisquadre where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Each gruppisquadre row is copied with its category/qualification pairs, six squadre
            // counts and one day row per programma_giorni entry.
            DataSet ds5 = _Select_Access(sql, cn);

            for (int i = 0; i < ds5.Tables[0].Rows.Count; i++)
            {
                // Gruppo, Squadra_Iniziale, Pettorale_Iniziale and Isc2Giorno go into the SQL
                // unquoted. Descrizione goes through Safe, and MatPom is quoted without any
                // escaping.
                sql = "insert into gestgaredb.gruppisquadre (idgara,anno,gara,gruppo, descrizione, squadra_iniziale, pettorale_iniziale, MatPom,Isc2Giorno) values (" + dtProgr.Rows[0][0].ToString().Trim() + ", " + tAnno.Text + ", " + gara + ",\r\n                     " + ds5.Tables[0].Rows[i]["Gruppo"].ToString().Trim() + ", '" + MainWindow._controller.Safe(ds5.Tables[0].Rows[i]["Descrizione"].ToString().Trim()) + "' , " + ds5.Tables[0].Rows[i]["Squadra_Iniziale"].ToString().Trim() + ", " + ds5.Tables[0].Rows[i]["Pettorale_Iniziale"].ToString().Trim() + ",'" + ds5.Tables[0].Rows[i]["MatPom"].ToString().Trim() + "'," + ds5.Tables[0].Rows[i]["Isc2Giorno"].ToString().Trim() + ")";
                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                // catqua
                DataTable prx = MainWindow._controller.EseguiQuery("select id from gestgaredb.gruppisquadre order by id desc limit 0,1");
                // prx holds the id of the group just inserted, read as the highest id in
                // gruppisquadre. Cat k pairs with Qua k as it does for gruppi.
                for (int k = 1; k <= 50; k++)
                {
                    if (ds5.Tables[0].Rows[i]["Cat" + k.ToString().Trim()].ToString().Trim() != "")
                    {
                        sql = "insert into gestgaredb.gruppisquadre_catqua values (" + prx.Rows[0][0].ToString().Trim() + " , '"
                            + ds5.Tables[0].Rows[i]["Cat" + k.ToString().Trim()].ToString().Trim() + "' , '"
                             + (ds5.Tables[0].Rows[i]["Qua" + k.ToString().Trim()].ToString().Trim() == "SSS" ? "" : ds5.Tables[0].Rows[i]["Qua" + k.ToString().Trim()].ToString().Trim())
                            + "')";
                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }

                }

                // numero squadre

                for (int gg = 1; gg <= 6; gg++)
                {
                    // Squadre_1 to Squadre_6 are always written, one gruppisquadre_dett row each,
                    // with no check for empty values.
                    sql = "insert into gestgaredb.gruppisquadre_dett values (" + prx.Rows[0][0].ToString().Trim() + " , " + gg.ToString().Trim() + ", "
                         + ds5.Tables[0].Rows[i]["Squadre_" + gg.ToString().Trim()].ToString().Trim() + ")";
                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }

                // contiuo gestgaredb.gruppisquadre_giorni
                string prxSQL = "select * from PROGRAMMA_GIORNI where IdProgramma=" + dtProgr.Rows[0][0].ToString().Trim() + " Order by Giorno";

                // This reads the programma_giorni rows written earlier from the target database,
                // not from Access. Each day with its Numero_Serie is then copied into
                // gruppisquadre_giorni for this group.
                DataTable prx1 = MainWindow._controller.EseguiQuery(prxSQL);
                if (prx1.Rows.Count > 0)
                {
                    for (int j = 0; j < prx1.Rows.Count; j++)
                    {
                        sql = "insert into gestgaredb.gruppisquadre_giorni values (" + prx.Rows[0][0].ToString().Trim() + ", " + prx1.Rows[j]["Giorno"].ToString().Trim() + ",  " + prx1.Rows[j]["Numero_Serie"].ToString().Trim() + ")";
                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }
                }

            }

            #region "BORRAGE O2W"

            // These are shared across the batterie loop and the barrage regions. Pettorale is not
            // reset per row, so its value carries from one battery position to the next.
            int Posizione = 0, Pettorale = 0, Squadra = 0, idiscrizione = 0;
            string ev = "";

            // Series T, U, A and B are left out here. A and B batteries are rebuilt below from the
            // barrage and americano result columns instead.
            sql = "Select * from batterie where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text +
                " AND Serie not in ('T', 'U', 'A', 'B')";

            DataSet dsb = new DataSet();
            OleDbDataAdapter dab = new OleDbDataAdapter();
            OleDbCommand cmdb = new OleDbCommand();

            cmdb.Connection = cn;

            cmdb.CommandType = CommandType.Text;
            cmdb.CommandText = sql;

            dab.SelectCommand = cmdb;
            dab.Fill(dsb, "tabella");


            // Lists the distinct non-null Campo values in ascending order. A battery's campo is
            // its 1-based position in this list. For example, Campo values 3, 5 and 8 map to 1, 2
            // and 3. Field<short?> requires the Access column to come back as Int16.
            List<short> distinctCampo = dsb.Tables[0].AsEnumerable().Select(x => x.Field<short?>("Campo"))
                            .Where(v => v.HasValue)
                            .Select(v => v.Value)
                            .Distinct().OrderBy(v => v).ToList();

            // ca, ww, d_f and n_f keep the highest Campo, the index of that Campo, the highest
            // Giorno and the highest Batteria seen so far. ab keeps the date of the last processed
            // row. The barrage regions below use all of them to place and number the extra
            // batteries.
            int ca = 0;
            int ww = 0, d_f = 0, n_f = 0;

            // Starts as the current time and is replaced by each processed battery's date, so
            // barrage batteries take the date of the last imported battery, or today if there were
            // none.
            DateTime ab = DateTime.Now;

            for (int i = 0; i < dsb.Tables[0].Rows.Count; i++)
            {
                // Any exception inside a row, such as a non-numeric Giorno or Campo or a bad date,
                // is shown with the last built SQL, and the loop moves on to the next battery.
                try
                {
                    // Reset for each row so that a Squadra which does not parse leaves 0, not the
                    // previous row's team.
                    Squadra = 0;


                    if (dsb.Tables[0].Rows[i]["Squadra"].ToString()=="7")
                    {
                        Console.WriteLine("Passo da qui");
                    }

                    // TROVO IL CAMPO FISICO ASSOCIATO
                    string cm = "";
                    // The last matching entry wins, but the values in distinctCampo are unique, so
                    // at most one entry matches.
                    for (int j = 0; j < distinctCampo.Count; j++)
                    {
                        if (distinctCampo[j].ToString() == dsb.Tables[0].Rows[i]["Campo"].ToString())
                        {
                            cm = (j + 1).ToString();
                        }
                    }

                    // d_f is updated before the cm check, so the running maxima also count rows
                    // that are later skipped.
                    if (Convert.ToInt32(dsb.Tables[0].Rows[i]["Giorno"].ToString()) > d_f)
                    {
                        d_f = Convert.ToInt32(dsb.Tables[0].Rows[i]["Giorno"].ToString());
                    }


                    // devo sapere quanti campi ci sono "visivi " nel giorno e per ogni Squadra dello stesso giorno 
                    // quante batterie ci sono


                    if (Convert.ToInt32(dsb.Tables[0].Rows[i]["Campo"].ToString()) > ca)
                    {
                        // ww follows the index of the largest Campo value seen so far, not the
                        // index of the current row.
                        ca = Convert.ToInt32(dsb.Tables[0].Rows[i]["Campo"].ToString());
                        // TROVO IL CAMPO FISICO ASSOCIATO
                        for (int j = 0; j < distinctCampo.Count; j++)
                        {
                            if (distinctCampo[j].ToString() == dsb.Tables[0].Rows[i]["Campo"].ToString())
                            {
                                ww = j + 1;
                            }
                        }
                    }
                    // n_f becomes the highest Batteria number imported. The barrage regions start
                    // numbering their batteries at n_f + 1.
                    if (Convert.ToInt32(dsb.Tables[0].Rows[i]["Batteria"].ToString()) > n_f)
                    {
                        n_f = Convert.ToInt32(dsb.Tables[0].Rows[i]["Batteria"].ToString());
                    }

                    // cm stays empty only when Campo is null, and that row has already thrown in
                    // the Convert.ToInt32 above, so this skip is a second guard.
                    if (cm == "") continue;

                    int.TryParse(dsb.Tables[0].Rows[i]["Squadra"].ToString(), out Squadra);

                    // The Access Data value is formatted to a string and parsed back with the
                    // current culture before it is written as yyyy-MM-dd.
                    DateTime d = Convert.ToDateTime(dsb.Tables[0].Rows[i]["Data"].ToString());

                    ab = d;

                    // campo gets the 1-based index cm and campofisico gets the raw Access Campo.
                    // Orario has its dots changed to colons, so 9.30 becomes 9:30. consuntivata
                    // follows the chConsuntivate checkbox.
                    sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + dsb.Tables[0].Rows[i]["Giorno"].ToString() + ", " + cm + ", " + dsb.Tables[0].Rows[i]["Batteria"].ToString() + ", " + dsb.Tables[0].Rows[i]["Squadra"].ToString() + ", '" + dsb.Tables[0].Rows[i]["Serie"].ToString() + "', '" + dsb.Tables[0].Rows[i]["Orario"].ToString().Replace(".", ":") + "', '" + d.ToString("yyyy-MM-dd") + "', 'M', 0, " + dsb.Tables[0].Rows[i]["Campo"].ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + ", '2'  ) ";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    // If the battery insert fails, the SQL is shown and the row's positions are
                    // skipped. Without this, positions would attach to whichever battery last had
                    // the highest id.
                    if (!risposta)
                    {
                        MessageBox.Show("ERRORE : " + sql);
                        continue;
                    }

                    // prendo id ultima inserita
                    DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                    // Progressivo1 to Progressivo6 are the six positions of the battery. A
                    // position whose progressivo does not parse or is 0 is left empty.
                    for (int j = 1; j <= 6; j++)
                    {
                        int.TryParse(dsb.Tables[0].Rows[i]["Progressivo" + j.ToString()].ToString(), out Posizione);

                        if (Posizione > 0)
                        {
                            // trovo id iscrizione e pettorale
                            sql = "select id from gestgaredb.iscrizioni where idgara=" + dtProgr.Rows[0][0].ToString().Trim()
                                    + " and progressivo="
                                + Posizione.ToString()
                                + " and reiscrizione='"
                                + dsb.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()
                                + "'";
                            // The shooter is matched to the registration imported above by program
                            // id, progressivo and reiscrizione. If there is no match, no position
                            // row is written.
                            DataTable dtIsc = MainWindow._controller.EseguiQuery(sql);

                            if(dtIsc.Rows.Count>0)
                            {
                                // When Squadra is above 0, the pettorale is derived from team and
                                // slot. For example, Squadra 3 at position 2 gives (3-1)*6+2 = 14.
                                // When Squadra is 0, the value from the previous position is kept.
                                idiscrizione = Convert.ToInt32(dtIsc.Rows[0][0]);
                                // trovo piattelli e zeri
                                if (Squadra > 0) Pettorale = (Squadra - 1) * 6 + j;

                                // Scores come from the Access risultati row of the same shooter.
                                // With no risultati row, the position is written with zero scores.
                                sql = "select * from risultati where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text + " and Progressivo = " + Posizione.ToString()
                                    + " and Reiscrizione = '" + dsb.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString() + "'";

                                DataSet dsb1 = new DataSet();
                                OleDbDataAdapter dab1 = new OleDbDataAdapter();
                                OleDbCommand cmdb1 = new OleDbCommand();

                                cmdb1.Connection = cn;

                                cmdb1.CommandType = CommandType.Text;
                                cmdb1.CommandText = sql;

                                dab1.SelectCommand = cmdb1;
                                dab1.Fill(dsb1, "tabella");

                                if (dsb1.Tables[0].Rows.Count > 0)
                                {
                                    // The column names are built from the Serie value. For Serie 3
                                    // they are Buoni3, Zeri3 and Serie3_1, which become buoni,
                                    // zeri and Piattelli1.
                                    if (dsb.Tables[0].Rows[i]["Serie"].ToString() != "A" && dsb.Tables[0].Rows[i]["Serie"].ToString().Trim() != "B")
                                    {
                                        string zrs = dsb1.Tables[0].Rows[0]["Zeri" + dsb.Tables[0].Rows[i]["Serie"].ToString()].ToString().Trim();
                                        // This continue moves to the next position in the same
                                        // battery. A shooter with empty Zeri for this series gets
                                        // no position row.
                                        if (zrs == "") continue;

                                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                                            + dtP.Rows[0][0].ToString().Trim() + " , " + j.ToString() + ", " + Posizione.ToString() + ", '" + dsb.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()
                                            + "', " + Pettorale.ToString() + ", "
                                            + dsb1.Tables[0].Rows[0]["Buoni" + dsb.Tables[0].Rows[i]["Serie"].ToString()].ToString().Trim()
                                            + "," + dsb1.Tables[0].Rows[0]["Zeri" + dsb.Tables[0].Rows[i]["Serie"].ToString()].ToString().Trim()
                                            + ", '" + dsb1.Tables[0].Rows[0]["Serie" + dsb.Tables[0].Rows[i]["Serie"].ToString() + "_1"].ToString().Trim() + "')";
                                    }
                                    else
                                    {
                                        // For series B, buoni comes from Americano1, and for
                                        // series A from Barrage. Both use zeri 0 and an empty
                                        // Piattelli1.
                                        if (dsb.Tables[0].Rows[i]["Serie"].ToString().Trim() == "B")
                                        {

                                            sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                                            + dtP.Rows[0][0].ToString().Trim() + " , " + j.ToString() + ", " + Posizione.ToString() + ", '" + dsb.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()
                                            + "', " + Pettorale.ToString() + ", "
                                            + dsb1.Tables[0].Rows[0]["Americano1"].ToString().Trim()
                                            + ",0, '')";
                                        }

                                        if (dsb.Tables[0].Rows[i]["Serie"].ToString().Trim() == "A")
                                        {

                                            sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                                            + dtP.Rows[0][0].ToString().Trim() + " , " + j.ToString() + ", " + Posizione.ToString() + ", '" + dsb.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()
                                            + "', " + Pettorale.ToString() + ", "
                                            + dsb1.Tables[0].Rows[0]["Barrage"].ToString().Trim()
                                            + ",0, '')";
                                        }

                                    }

                                    // A failed position insert is shown with its SQL and the loop
                                    // goes on to the next position.
                                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                                    if (!risposta)
                                    {
                                        MessageBox.Show("errore sql " + sql);
                                        continue;
                                    }
                                }
                                else
                                {
                                    // A registered shooter with no results still gets a position
                                    // with buoni and zeri set to 0.
                                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                                           + dtP.Rows[0][0].ToString().Trim() + " , " + j.ToString() + ", " + Posizione.ToString() + ", '" + dsb.Tables[0].Rows[i]["Reiscrizione" + j.ToString()].ToString()
                                           + "', " + Pettorale.ToString() + ", "
                                           + "0,0, '')";
                                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                                    if (!risposta)
                                    {
                                        MessageBox.Show("errore sql " + sql);
                                        continue;
                                    }
                                }
                            }
                        }

                    }


                }

                catch (Exception e)
                {
                    // Shows the exception message with the SQL last assigned, which may be the
                    // statement that failed or the one before it.
                    MessageBox.Show(e.Message + " " + sql);
                }
            }
            #endregion

            #region RISULTATI BARRAGE O2W E MINORENNI

            // Every result row of the race is loaded once and scanned by each of the barrage and
            // americano passes that follow.
            sql = "select* from risultati where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            DataSet dsb2 = _Select_Access(sql, cn);
            // Per-pass state. trovato says whether a battery is open, n_posizione is the slot in
            // it, squ is the team written on every generated battery (always 0), and new_b is the
            // open battery's id.
            bool trovato = false;
            int n_posizione = 0;
            int squ = 0;
            string new_b = "";

            for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
            {
                Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                // A shooter joins the pass when the column is anything other than the exact text
                // "0". An empty or null value also counts and is written as buoni.
                if (dsb2.Tables[0].Rows[i]["Barrage"].ToString().Trim() != "0")
                {
                    n_posizione += 1;

                    // Slots run from 1 to 6. The seventh shooter starts a new battery at slot 1.
                    // For example, eight shooters give one battery with slots 1 to 6 and a second
                    // with slots 1 and 2.
                    if (n_posizione > 6)
                    {
                        trovato = false;
                        n_posizione = 1;
                    }


                    // A new battery is inserted on the first qualifying shooter and again each
                    // time the six slots are full.
                    if (!trovato)
                    {
                        trovato = true;
                        // Generated batteries keep counting up from the highest imported Batteria
                        // across every pass, so their numbers never repeat within the race.
                        n_f += 1;

                        // The generated battery uses the last day, the index of the highest Campo,
                        // the date of the last imported battery, the current clock time and series
                        // A.
                        sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'A', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                        // prendo id ultima inserita
                        DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                        // The id of the battery just inserted is kept in new_b, and every
                        // following position in this pass uses it until the next battery opens.
                        new_b = dtP.Rows[0][0].ToString().Trim();
                    }

                    // The value stored as buoni is the shooter's Barrage result. Pettorale and
                    // zeri are 0.
                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                        + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                        + "', 0, "
                        + dsb2.Tables[0].Rows[i]["Barrage"].ToString().Trim()
                        + ",0, '')";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }
            }

            // Reset before each pass so that every result column starts its own battery sequence
            // at slot 1.
            trovato = false;
            n_posizione = 0;
            new_b = "";

            for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
            {
                Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                // Same grouping as the Barrage pass, using the Barrage2 column and series A.
                if (dsb2.Tables[0].Rows[i]["Barrage2"].ToString().Trim() != "0")
                {
                    n_posizione += 1;

                    if (n_posizione > 6)
                    {
                        trovato = false;
                        n_posizione = 1;
                    }


                    if (!trovato)
                    {
                        trovato = true;
                        n_f += 1;

                        sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'A', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                        // prendo id ultima inserita
                        DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                        new_b = dtP.Rows[0][0].ToString().Trim();
                    }

                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                        + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                        + "', 0, "
                        + dsb2.Tables[0].Rows[i]["Barrage2"].ToString().Trim()
                        + ",0, '')";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }

            }

            trovato = false;
            n_posizione = 0;
            new_b = "";

            for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
            {
                Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                // Same grouping, using the Barrage3 column and series A.
                if (dsb2.Tables[0].Rows[i]["Barrage3"].ToString().Trim() != "0")
                {
                    n_posizione += 1;

                    if (n_posizione > 6)
                    {
                        trovato = false;
                        n_posizione = 1;
                    }


                    if (!trovato)
                    {
                        trovato = true;
                        n_f += 1;

                        sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'A', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                        // prendo id ultima inserita
                        DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                        new_b = dtP.Rows[0][0].ToString().Trim();
                    }

                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                        + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                        + "', 0, "
                        + dsb2.Tables[0].Rows[i]["Barrage3"].ToString().Trim()
                        + ",0, '')";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }

            }


            trovato = false;
            n_posizione = 0;
            new_b = "";

            for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
            {
                Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                // The americano passes use the same six-per-battery grouping but write series B.
                if (dsb2.Tables[0].Rows[i]["Americano1"].ToString().Trim() != "0")
                {
                    n_posizione += 1;

                    if (n_posizione > 6)
                    {
                        trovato = false;
                        n_posizione = 1;
                    }


                    if (!trovato)
                    {
                        trovato = true;
                        n_f += 1;

                        // Series B marks the americano batteries. The pass is otherwise the same
                        // as the barrage passes.
                        sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'B', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                        // prendo id ultima inserita
                        DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                        new_b = dtP.Rows[0][0].ToString().Trim();
                    }

                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                        + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                        + "', 0, "
                        + dsb2.Tables[0].Rows[i]["Americano1"].ToString().Trim()
                        + ",0, '')";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }
            }


            trovato = false;
            n_posizione = 0;
            new_b = "";

            for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
            {
                Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                if (dsb2.Tables[0].Rows[i]["Americano2"].ToString().Trim() != "0")
                {
                    n_posizione += 1;

                    if (n_posizione > 6)
                    {
                        trovato = false;
                        n_posizione = 1;
                    }


                    if (!trovato)
                    {
                        trovato = true;
                        n_f += 1;

                        sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'B', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                        // prendo id ultima inserita
                        DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                        new_b = dtP.Rows[0][0].ToString().Trim();
                    }

                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                        + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                        + "', 0, "
                        + dsb2.Tables[0].Rows[i]["Americano2"].ToString().Trim()
                        + ",0, '')";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }

            }



            trovato = false;
            n_posizione = 0;
            new_b = "";

            for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
            {
                Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                if (dsb2.Tables[0].Rows[i]["Americano3"].ToString().Trim() != "0")
                {
                    n_posizione += 1;

                    if (n_posizione > 6)
                    {
                        trovato = false;
                        n_posizione = 1;
                    }


                    if (!trovato)
                    {
                        trovato = true;
                        n_f += 1;

                        sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                        + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'B', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                        // prendo id ultima inserita
                        DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                        new_b = dtP.Rows[0][0].ToString().Trim();
                    }

                    sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                        + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                        + "', 0, "
                        + dsb2.Tables[0].Rows[i]["Americano3"].ToString().Trim()
                        + ",0, '')";

                    risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                }

            }
            #endregion

            #region RILEVAZIONI O2W2

            // sq is only ever "P" or "", so this region runs only when the source programma has
            // Squadre_Prefissate or Squadre_Non_Prefissate set to "S". It repeats the six passes,
            // writing series SP for the barrage columns and SD for the americano columns.
            if (sq == "S" || sq == "P")
            {

                trovato = false;
                n_posizione = 0;
                new_b = "";

                // batterie 

                for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
                {
                    Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                    ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                    if (dsb2.Tables[0].Rows[i]["Barrage"].ToString().Trim() != "0")
                    {
                        n_posizione += 1;

                        if (n_posizione > 6)
                        {
                            trovato = false;
                            n_posizione = 1;
                        }


                        if (!trovato)
                        {
                            trovato = true;
                            n_f += 1;

                            // Series SP marks the team copies of the barrage batteries. n_f keeps
                            // counting on from the previous passes.
                            sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                            + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'SP', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                            if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                            // prendo id ultima inserita
                            DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                            new_b = dtP.Rows[0][0].ToString().Trim();
                        }
                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                            + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                            + "', 0, "
                            + dsb2.Tables[0].Rows[i]["Barrage"].ToString().Trim()
                            + ",0, '')";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                    }

                }

                trovato = false;
                n_posizione = 0;
                new_b = "";

                for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
                {
                    Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                    ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                    if (dsb2.Tables[0].Rows[i]["Barrage2"].ToString().Trim() != "0")
                    {
                        n_posizione += 1;

                        if (n_posizione > 6)
                        {
                            trovato = false;
                            n_posizione = 1;
                        }


                        if (!trovato)
                        {
                            trovato = true;
                            n_f += 1;

                            sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                            + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'SP', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                            if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                            // prendo id ultima inserita
                            DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                            new_b = dtP.Rows[0][0].ToString().Trim();
                        }

                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                            + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                            + "', 0, "
                            + dsb2.Tables[0].Rows[i]["Barrage2"].ToString().Trim()
                            + ",0, '')";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }

                }

                trovato = false;
                n_posizione = 0;
                new_b = "";

                for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
                {
                    Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                    ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                    if (dsb2.Tables[0].Rows[i]["Barrage3"].ToString().Trim() != "0")
                    {
                        n_posizione += 1;

                        if (n_posizione > 6)
                        {
                            trovato = false;
                            n_posizione = 1;
                        }


                        if (!trovato)
                        {
                            trovato = true;
                            n_f += 1;

                            sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                            + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'SP', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                            if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                            // prendo id ultima inserita
                            DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                            new_b = dtP.Rows[0][0].ToString().Trim();
                        }

                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                            + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                            + "', 0, "
                            + dsb2.Tables[0].Rows[i]["Barrage3"].ToString().Trim()
                            + ",0, '')";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }

                }


                trovato = false;
                n_posizione = 0;
                new_b = "";

                for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
                {
                    Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                    ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                    if (dsb2.Tables[0].Rows[i]["Americano1"].ToString().Trim() != "0")
                    {
                        n_posizione += 1;

                        if (n_posizione > 6)
                        {
                            trovato = false;
                            n_posizione = 1;
                        }


                        if (!trovato)
                        {
                            trovato = true;
                            n_f += 1;

                            // Series SD marks the team copies of the americano batteries.
                            sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                            + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'SD', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                            if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                            // prendo id ultima inserita
                            DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                            new_b = dtP.Rows[0][0].ToString().Trim();
                        }

                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                            + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                            + "', 0, "
                            + dsb2.Tables[0].Rows[i]["Americano1"].ToString().Trim()
                            + ",0, '')";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }
                }


                trovato = false;
                n_posizione = 0;
                new_b = "";

                for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
                {
                    Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                    ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                    if (dsb2.Tables[0].Rows[i]["Americano2"].ToString().Trim() != "0")
                    {
                        n_posizione += 1;

                        if (n_posizione > 6)
                        {
                            trovato = false;
                            n_posizione = 1;
                        }


                        if (!trovato)
                        {
                            trovato = true;
                            n_f += 1;

                            sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                            + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'SD', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                            if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                            // prendo id ultima inserita
                            DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                            new_b = dtP.Rows[0][0].ToString().Trim();
                        }

                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                            + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                            + "', 0, "
                            + dsb2.Tables[0].Rows[i]["Americano2"].ToString().Trim()
                            + ",0, '')";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }

                }

                trovato = false;
                n_posizione = 0;
                new_b = "";

                for (int i = 0; i < dsb2.Tables[0].Rows.Count; i++)
                {
                    Posizione = Convert.ToInt32(dsb2.Tables[0].Rows[i]["Progressivo"].ToString().Trim());
                    ev = dsb2.Tables[0].Rows[i]["Reiscrizione"].ToString().Trim();

                    if (dsb2.Tables[0].Rows[i]["Americano3"].ToString().Trim() != "0")
                    {
                        n_posizione += 1;

                        if (n_posizione > 6)
                        {
                            trovato = false;
                            n_posizione = 1;
                        }


                        if (!trovato)
                        {
                            trovato = true;
                            n_f += 1;

                            sql = "insert into gestgaredb.batterie (idgara, anno, gara, giorno, Campo, batteria, squadra, serie, orario, data, matpom, manuale, campofisico, consuntivata, flag_stato) values (" + dtProgr.Rows[0][0].ToString().Trim() + " , " + tAnno.Text
                            + ", " + gara + ", " + d_f.ToString() + ", " + ww.ToString() + ", " + n_f.ToString() + ", " + squ.ToString() + ", 'SD', '" + DateTime.Now.ToString("HH:mm") + "', '" + ab.ToString("yyyy-MM-dd") + "', 'M', 0, " + ca.ToString() + ", " + (chConsuntivate.IsChecked == true ? "1" : "0") + " , '2'  ) ";

                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                            if (!risposta) { MessageBox.Show("ERRORE : " + sql); continue; }

                            // prendo id ultima inserita
                            DataTable dtP = MainWindow._controller.EseguiQuery("select id from gestgaredb.batterie order by id desc limit 0,1;");

                            new_b = dtP.Rows[0][0].ToString().Trim();
                        }

                        sql = "insert into gestgaredb.batterie_posizione (idBatteria, posizione, progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1) values ("
                            + new_b + " , " + n_posizione.ToString() + ", " + Posizione.ToString() + ", '" + ev
                            + "', 0, "
                            + dsb2.Tables[0].Rows[i]["Americano3"].ToString().Trim()
                            + ",0, '')";

                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                    }

                }
            }
            #endregion

            // criteri speciali e de squadre
            sql = "Select * from CriteriSquadre where  Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text;
            // Each CriteriSquadre row becomes a criterisquadre row with a catqua header, five
            // group rules and their condition rows. All registrations of the race are then pointed
            // at it.
            DataSet ds2 = _Select_Access(sql, cn);

            for (int i = 0; i < ds2.Tables[0].Rows.Count; i++)
            {

                // Empty TotMinimoQua, N_Jolly and AccettaNumeroInferiore become 0. N_Jolly is the
                // only one of these written quoted.
                sql = "insert into gestgaredb.criterisquadre (Anno, Gara, N_Componenti, Flag_Inferiore, SoloCategorie, TotMinimoQua, N_Jolly, AccettaNumeroInferiore) values (";
                sql = sql + tAnno.Text + ", " + gara + " , ";
                sql = sql + ds2.Tables[0].Rows[i]["N_Componenti"].ToString().Trim() + " , " + ds2.Tables[0].Rows[i]["Flag_Inferiore"].ToString().Trim() + ", ";
                sql = sql + "'" + ds2.Tables[0].Rows[i]["SoloCategorie"].ToString().Trim() + "' , " + (ds2.Tables[0].Rows[i]["TotMinimoQua"].ToString().Trim() == "" ? "0" : ds2.Tables[0].Rows[i]["TotMinimoQua"].ToString().Trim()) + ", ";
                sql = sql + "'" + (ds2.Tables[0].Rows[i]["N_Jolly"].ToString().Trim() == "" ? "0" : ds2.Tables[0].Rows[i]["N_Jolly"].ToString().Trim()) + "' , " + (ds2.Tables[0].Rows[i]["AccettaNumeroInferiore"].ToString().Trim() == "" ? "0" : ds2.Tables[0].Rows[i]["AccettaNumeroInferiore"].ToString().Trim()) + ") ";

                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                if (!risposta) continue;

                // carico gruppi autocomposizione
                sql = "select * from gestgaredb.criterisquadre order by id desc limit 0, 1";

                // dtX.Rows[0][0] is the new criterio id, read as the highest id, and every row
                // below is keyed to it.
                DataTable dtX = MainWindow._controller.EseguiQuery(sql);

                // scrivo testata cat qua 
                sql = "insert into gestgaredb.criteri_catqua_testata values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, 0,6,'IMPORTATO DA GG')";
                // One testata row with fixed values is written per criterio.
                risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                // Rules 1 to 5 each get a criteri_catqua_gruppi row built from Minimo and Massimo,
                // written unquoted. Then Cat1_ and Cat2_ for that rule add condition rows.
                for (int nr = 1; nr <= 5; nr++)
                {

                    // When SoloCategorie is "N", each non-empty category also gets one extra row
                    // for every qualification in programma_qualifiche. Any other value writes only
                    // the category rows.
                    if (ds2.Tables[0].Rows[i]["SoloCategorie"].ToString() == "N")
                    {
                        // regole inquadramento
                        sql = "insert into gestgaredb.criteri_catqua_gruppi values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, " + nr.ToString() + " , ";
                        sql = sql + ds2.Tables[0].Rows[i]["Minimo" + nr.ToString().Trim()].ToString().Trim() + ", " + ds2.Tables[0].Rows[i]["Massimo" + nr.ToString().Trim()].ToString().Trim() + ")";
                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);


                        // prima condizione cat qua

                        if (ds2.Tables[0].Rows[i]["Cat1_" + nr.ToString().Trim()].ToString().Trim() != "")
                        {
                            sql = "insert into gestgaredb.criteri_catqua_righe values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, ";
                            sql = sql + "'" + ds2.Tables[0].Rows[i]["Cat1_" + nr.ToString().Trim()].ToString().Trim() + "', '', " + nr.ToString().Trim() + ")";
                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                        }

                        // seconda condizione Cat Qua

                        if (ds2.Tables[0].Rows[i]["Cat2_" + nr.ToString().Trim()].ToString().Trim() != "")
                        {
                            sql = "insert into gestgaredb.criteri_catqua_righe values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, ";
                            sql = sql + "'" + ds2.Tables[0].Rows[i]["Cat2_" + nr.ToString().Trim()].ToString().Trim() + "', '', " + nr.ToString().Trim() + ")";
                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                        }

                        // devo importare le qualifiche del programma
                        DataTable dt100 = MainWindow._controller.EseguiQuery("select * from gestgaredb.programma_qualifiche where idprogramma = " + dtProgr.Rows[0][0].ToString().Trim());


                        // Column 1 of programma_qualifiche is taken as the qualification value.
                        // For example, Cat1_2 set and three program qualifications give three
                        // extra rows for rule 2.
                        for (int p = 0; p < dt100.Rows.Count; p++)
                        {
                            if (ds2.Tables[0].Rows[i]["Cat1_" + nr.ToString().Trim()].ToString().Trim() != "")
                            {
                                sql = "insert into gestgaredb.criteri_catqua_righe values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, ";
                                sql = sql + "'" + ds2.Tables[0].Rows[i]["Cat1_" + nr.ToString().Trim()].ToString().Trim() + "', '" + dt100.Rows[p][1].ToString().Trim() + "', " + nr.ToString().Trim() + ")";
                                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                            }

                            if (ds2.Tables[0].Rows[i]["Cat2_" + nr.ToString().Trim()].ToString().Trim() != "")
                            {
                                sql = "insert into gestgaredb.criteri_catqua_righe values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, ";
                                sql = sql + "'" + ds2.Tables[0].Rows[i]["Cat2_" + nr.ToString().Trim()].ToString().Trim() + "', '" + dt100.Rows[p][1].ToString().Trim() + "', " + nr.ToString().Trim() + ")";
                                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                            }

                        }

                    }
                    else
                    { // devo importare le categorie del programma
                        // Category-only branch. It writes the same gruppi and Cat1_/Cat2_ rows but
                        // adds no qualification pairings.
                        sql = "insert into gestgaredb.criteri_catqua_gruppi values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, " + nr.ToString() + " , ";
                        sql = sql + ds2.Tables[0].Rows[i]["Minimo" + nr.ToString().Trim()].ToString().Trim() + ", " + ds2.Tables[0].Rows[i]["Massimo" + nr.ToString().Trim()].ToString().Trim() + ")";
                        risposta = MainWindow._controller.EseguiQueryGenerica(sql);

                        // prima condizione cat qua

                        if (ds2.Tables[0].Rows[i]["Cat1_" + nr.ToString().Trim()].ToString().Trim() != "")
                        {
                            sql = "insert into gestgaredb.criteri_catqua_righe values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, ";
                            sql = sql + "'" + ds2.Tables[0].Rows[i]["Cat1_" + nr.ToString().Trim()].ToString().Trim() + "', '', " + nr.ToString().Trim() + ")";
                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                        }

                        // seconda condizione Cat Qua

                        if (ds2.Tables[0].Rows[i]["Cat2_" + nr.ToString().Trim()].ToString().Trim() != "")
                        {
                            sql = "insert into gestgaredb.criteri_catqua_righe values (" + dtX.Rows[0][0].ToString().Trim() + " , 0, ";
                            sql = sql + "'" + ds2.Tables[0].Rows[i]["Cat2_" + nr.ToString().Trim()].ToString().Trim() + "', '', " + nr.ToString().Trim() + ")";
                            risposta = MainWindow._controller.EseguiQueryGenerica(sql);
                        }
                    }

                }

                // update iscrizioni
                sql = "update gestgaredb.iscrizioni set Criteri_Squadra = " + dtX.Rows[0][0].ToString().Trim() + " where idgara=" + dtProgr.Rows[0][0].ToString().Trim();
                // Every registration of the program gets this criterio. If Access has several
                // CriteriSquadre rows, the last one inserted is the one that remains.
                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
            }

            // controllo esistenza classifiche speciali 
            sql = @"SELECT Classifica_Speciale FROM gestgaredb.iscrizioni_classifichespeciali a, 
                    gestgaredb.iscrizioni b where a.idIscrizioni = b.id  
                    and Anno = " + tAnno.Text + " and Gara = " + gara + "\r\n                    group by a.Classifica_Speciale";



            // The query groups by classification, so one row comes back per distinct special
            // classification of the race's registrations.
            DataTable dt10 = MainWindow._controller.EseguiQuery(sql);
            if (dt10.Rows.Count > 0)
            {
                // Opens modally with the target year and gara, so the import stops until the
                // dialog is closed.
                AdeguaClassificheSpeciali adeg = new AdeguaClassificheSpeciali(tAnno.Text.Trim(), gara);
                adeg.ShowDialog();
            }


            // carico tracking
            sql = "Select * from tracking where Anno = '" + tAnno.Text + "' and Gara = " + tGara.Text + " ";
            // Tracking columns are copied by position. Columns 2 to 5 of the Access row become
            // Giorno, Composizione_Squadre, Sorteggio and Ordine_Tiro, all written unquoted.
            DataSet ds000 = _Select_Access(sql, cn);

            for (int i = 0; i < ds000.Tables[0].Rows.Count; i++)
            {
                sql = "insert into gestgaredb.tracking (Anno, Gara, Giorno, Composizione_Squadre, Sorteggio, Ordine_Tiro, idgara) values (";
                sql = sql + tAnno.Text + ", " + gara + " , ";
                sql = sql + ds000.Tables[0].Rows[i][2].ToString().Trim() + " , ";
                sql = sql + ds000.Tables[0].Rows[i][3].ToString().Trim() + " , ";
                sql = sql + ds000.Tables[0].Rows[i][4].ToString().Trim() + " , ";
                sql = sql + ds000.Tables[0].Rows[i][5].ToString().Trim() + ", " + dtProgr.Rows[0][0].ToString().Trim() + ")";

                risposta = MainWindow._controller.EseguiQueryGenerica(sql);
            }


            // Schermo log
            DataRow dr = importazione.NewRow();
            // Log row. The source year and race come from the text boxes, the target year is the
            // same as the source year, and the target race is the new gara number.
            dr[0] = tAnno.Text;
            dr[1] = tGara.Text;
            dr[2] = dr[0];
            dr[3] = gara;
            importazione.Rows.Add(dr);
            // Lets the grid show the new row before the next competition starts, since the whole
            // import runs on the UI thread.
            DoEvents();

        }

        /// <summary>
        /// Imports every programma row in the optional Data_Inizio year range, in Anno and Gara
        /// order, one importa call per row, and reports once at the end.
        /// </summary>
        private void bImporta_Click(object sender, RoutedEventArgs e)
        {
            string filtro = "";


            if (tDaAnno.Text != "")
            {
                // A non-numeric year makes Convert.ToInt32 throw before any query runs.
                filtro = " where YEAR(Data_Inizio) >= " + Convert.ToInt32(tDaAnno.Text) + " ";
            }

            if (tAAnno.Text != "")
            {
                // When both boxes are filled, the filter becomes where YEAR(Data_Inizio) >= first
                // and YEAR(Data_Inizio) <= second. With only the second box filled, it starts with
                // where. With neither, every programma row is imported.
                filtro = filtro + (filtro == "" ? " where " : " and ") + " YEAR(Data_Inizio) <= " + Convert.ToInt32(tAAnno.Text) + " ";
            }


            string sql = "select * from programma " + filtro + "  order by Anno, Gara";

            string path = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathGG.Text;
            OleDbConnection cn = new OleDbConnection(path);


            DataSet ds = new DataSet();
            OleDbDataAdapter da = new OleDbDataAdapter();

            // Binds the log grid before importing so that rows appear as each competition
            // finishes.
            stato.ItemsSource = importazione.DefaultView;

            ds = _Select_Access(sql, cn);

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // importa takes no parameters and reads the year and race from these text boxes,
                // so they have to be set before each call. The last competition's values stay in
                // them afterwards.
                tAnno.Text = ds.Tables[0].Rows[i]["Anno"].ToString().Trim();
                tGara.Text = ds.Tables[0].Rows[i]["Gara"].ToString().Trim();

                importa();
            }

            // This message appears even if some inserts failed, since importa only reports errors
            // one at a time.
            MessageBox.Show("Elaborazione Terminata");
        }

        /// <summary>
        /// Processes pending dispatcher work on the current thread, such as rendering and input,
        /// and then returns. The UI can refresh inside a long synchronous loop.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The callback is queued at Background priority, so it runs only after the
            // higher-priority work already waiting. Setting Continue to false then ends the nested
            // frame.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f)
            {
                ((DispatcherFrame)f).Continue = false;

                return null;
            }
    ), frame);
            // PushFrame runs a nested message loop that returns once the callback has ended the
            // frame.
            Dispatcher.PushFrame(frame);
        }
    }
}
