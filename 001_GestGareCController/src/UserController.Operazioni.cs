/*
 * Writes a competition's program, registrations, registration receipts and squad placements for
 * 'scorrere' competitions, and derives battery and squad-group status. Most public methods take
 * their input from the first row of a DataTable whose column names act as keys, read through the
 * _opV, _opS and _opI helpers, which turn missing or null values into defaults. Every statement
 * goes through _opQ or _opX, which open a fresh connection per call and bind positional @p0, @p1
 * parameters. Child tables are rewritten by deleting the old rows and inserting new ones, with
 * detail rows removed before their master rows. Exceptions are logged with _99_ScriviErrore and
 * turned into false or an early return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MySql.Data.MySqlClient;

namespace GestGareC_Controller
{
    /// <summary>
    /// Gestione gara: programma, iscrizioni, gruppi squadre e impegni.
    /// I parametri arrivano come tabella di una riga con i nomi di colonna come chiavi.
    /// </summary>
    public partial class UserController
    {
        // ---------------------------------------------------------------- accesso dati con parametri
        private static DataTable _opQ(string sql, params object[] valori)
        {
            // Each call opens its own connection and disposes of it on return. The adapter's Fill
            // opens and closes the connection itself, so no explicit Open is needed here.
            using (MySqlConnection connessione = new MySqlConnection(glo.connectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, connessione))
            {
                // Values bind positionally: the i-th argument becomes @pi, so SQL text must number
                // its placeholders from @p0 in argument order. A null argument becomes SQL NULL.
                for (int i = 0; i < valori.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                // A timeout of 0 lets the command run with no time limit.
                cmd.CommandTimeout = 0;
                DataTable dt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        private static int _opX(string sql, params object[] valori)
        {
            using (MySqlConnection connessione = new MySqlConnection(glo.connectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, connessione))
            {
                for (int i = 0; i < valori.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                cmd.CommandTimeout = 0;
                connessione.Open();
                int righe = cmd.ExecuteNonQuery();
                // For a statement starting with insert, including insert ... select, a positive
                // auto-increment id is returned instead of the row count; this is how callers
                // receive new ids. An insert into a table without auto-increment falls back to the
                // row count, typically 1.
                if (sql.TrimStart().StartsWith("insert", StringComparison.OrdinalIgnoreCase) && cmd.LastInsertedId > 0) return (int)cmd.LastInsertedId;
                return righe;
            }
        }

        private static object _opV(DataTable tabella, string colonna, int riga = 0)
        {
            // A null table, a row index past the end, an unknown column and a DBNull cell all read
            // as null, so callers can treat absent and empty input alike.
            if (tabella == null || riga >= tabella.Rows.Count || !tabella.Columns.Contains(colonna)) return null;
            object valore = tabella.Rows[riga][colonna];
            return valore == DBNull.Value ? null : valore;
        }

        private static string _opS(DataTable tabella, string colonna, string predefinito = "", int riga = 0)
        {
            object valore = _opV(tabella, colonna, riga);
            // Invariant culture keeps decimals with a dot, so 12.5 becomes "12.5"; surrounding
            // spaces are trimmed.
            return valore == null ? predefinito : Convert.ToString(valore, CultureInfo.InvariantCulture).Trim();
        }

        private static int _opI(DataTable tabella, string colonna, int predefinito = 0, int riga = 0)
        {
            int numero;
            // Parses the trimmed text, so " 7 " gives 7, while "12.5", "" or a missing column give
            // predefinito.
            return int.TryParse(_opS(tabella, colonna, "", riga), out numero) ? numero : predefinito;
        }

        private static int _opI(object valore)
        {
            int numero;
            // Variant for database cells: null, DBNull (converted to "") and non-integer values
            // all give 0.
            return valore != null && int.TryParse(Convert.ToString(valore, CultureInfo.InvariantCulture), out numero) ? numero : 0;
        }

        /// <summary>Inserisce o aggiorna la riga di tabella con le colonne di dati che la tabella possiede.</summary>
        private static int _opUpsert(string tabella, DataTable dati, int riga, string chiave, object valoreChiave)
        {
            // Reading zero rows still fills the column schema, which decides which input columns
            // the table can accept.
            DataTable colonne = _opQ("select * from " + tabella + " limit 0");
            List<string> nomi = new List<string>();
            List<object> valori = new List<object>();
            foreach (DataColumn colonna in dati.Columns)
            {
                // Input columns unknown to the table are skipped, and an id column is never
                // written, so the key is left to the where clause or to auto-increment. Column
                // lookups ignore case, which is why two input columns differing only in case map
                // to one table column.
                if (!colonne.Columns.Contains(colonna.ColumnName) || string.Equals(colonna.ColumnName, "id", StringComparison.OrdinalIgnoreCase)) continue;
                // il nome come lo scrive la tabella; una colonna ripetuta (maiuscole diverse) tiene l'ultimo valore
                string nome = colonne.Columns[colonna.ColumnName].ColumnName;
                // DBNull is kept as null, which _opX binds back as SQL NULL.
                object valore = dati.Rows[riga][colonna] == DBNull.Value ? null : dati.Rows[riga][colonna];
                int indice = nomi.IndexOf(nome);
                if (indice >= 0) valori[indice] = valore;
                else
                {
                    nomi.Add(nome);
                    valori.Add(valore);
                }
            }
            string elencoColonne = "";
            string elencoValori = "";
            string assegnazioni = "";
            // Builds the column, placeholder and assignment lists in one pass. For Anno and Gara
            // they are `Anno`,`Gara`, then @p0,@p1, then `Anno`=@p0, `Gara`=@p1.
            for (int i = 0; i < nomi.Count; i++)
            {
                string separatore = i == 0 ? "" : ",";
                elencoColonne += separatore + "`" + nomi[i] + "`";
                elencoValori += separatore + "@p" + i;
                assegnazioni += (i == 0 ? "" : ", ") + "`" + nomi[i] + "`=@p" + i;
            }
            // With a key value, the key is appended last, so it binds to @pN where N is the column
            // count (@p2 in the example above). The key itself is returned, not the affected row
            // count.
            if (valoreChiave != null)
            {
                valori.Add(valoreChiave);
                _opX("update " + tabella + " set " + assegnazioni + " where " + chiave + "=@p" + nomi.Count, valori.ToArray());
                return Convert.ToInt32(valoreChiave);
            }
            // Without a key the row is inserted, and _opX returns the new auto-increment id.
            return _opX("insert into " + tabella + " (" + elencoColonne + ") values (" + elencoValori + ")", valori.ToArray());
        }

        private static int _opMaxComp()
        {
            // A global value of zero or less falls back to 6 components per battery.
            return glo.massimoCompBatteria > 0 ? glo.massimoCompBatteria : 6;
        }

        /// <summary>Mette il valore nella colonna della prima riga, aggiungendo la colonna se manca.</summary>
        private static void _opMetti(DataTable tabella, string colonna, object valore)
        {
            // A column added here has type string, so a number such as MixedTeam's 1 is held as
            // the text "1" until it is bound. The table must already have a first row.
            if (!tabella.Columns.Contains(colonna)) tabella.Columns.Add(colonna);
            tabella.Rows[0][colonna] = valore;
        }

        // ---------------------------------------------------------------- programma

        /// <summary>
        /// Scrive il programma della gara (programma, giorni, categorie, qualifiche, classifiche
        /// speciali, gruppi di classifica, campi e rotazione) dalla riga costruita dalla pagina Programma.
        /// </summary>
        public bool _01C_ScriviGara(DataTable dg)
        {
            try
            {
                // Anno and Gara identify the program; they are also copied below as ordinary
                // columns.
                int anno = _opI(dg, "Anno");
                int gara = _opI(dg, "Gara");
                // A separate one-row table holds only the columns meant for programma, so other
                // page columns in dg never reach _opUpsert.
                DataTable programma = new DataTable();
                programma.Rows.Add();
                string[] dirette = { "Anno", "Gara", "Specialita", "Denominazione1", "Denominazione2", "Codice_Societa", "Nome_Societa", "CAP", "Localita",
                    "Provincia", "CodiceFiscale", "Logo", "CodiceEvento", "Data_Inizio", "Data_Fine", "Reiscrizione", "Piattelli_Ind", "Piattelli_Squ",
                    "PiattelliSerie", "ElicaSingola", "ElicaDoppietto", "ElicaTripletto", "FlagZeriElica", "ZeriElica", "RegoleFinali", "GaraSG", "BibNumber",
                    "Importo_Iscrizione", "Importo_Abbonamento", "Importo_Cauzione", "Importo_Rif_Reintegro", "Importo_Servizio_Campo", "Importo_Reiscrizione",
                    "QuotaPremio", "Sconto_Soci", "FitascPosiz", "Numero_Zeri", "Massimo_Class_Speciali", "NGruppoSorteggio", "N_Campi" };
                foreach (string colonna in dirette)
                {
                    // Each column keeps dg's type when dg has that column, and is a string
                    // otherwise; a missing or null input writes NULL.
                    programma.Columns.Add(colonna, dg.Columns.Contains(colonna) ? dg.Columns[colonna].DataType : typeof(string));
                    programma.Rows[0][colonna] = _opV(dg, colonna) ?? DBNull.Value;
                }
                _opMetti(programma, "Classificazione", _opS(dg, "ClassificazioneGara"));
                _opMetti(programma, "Tipo_Competizione", _opS(dg, "TipoGara"));
                // Modalita "1" marks a 'scorrere' competition and "2" a drawn one; any other value
                // sets both flags to N.
                _opMetti(programma, "Gara_Scorrere", _opS(dg, "Modalita") == "1" ? "S" : "N");
                _opMetti(programma, "Sorteggio", _opS(dg, "Modalita") == "2" ? "S" : "N");
                string modo = _opS(dg, "ModoGara");
                // One of the four mode flags is set for I, S, P or X, and none for any other
                // ModoGara. MixedTeam is stored as 1/0, while the others use S/N.
                _opMetti(programma, "Individuale", modo == "I" ? "S" : "N");
                _opMetti(programma, "Squadre_Non_Prefissate", modo == "S" ? "S" : "N");
                _opMetti(programma, "Squadre_Prefissate", modo == "P" ? "S" : "N");
                _opMetti(programma, "MixedTeam", modo == "X" ? 1 : 0);
                // Opzioni: stesso ordine di arrayOpzioni della pagina
                string[] opzioni = { "Isc_2Giorno", "PartGio", "Reintegro", "Premi_Netti", "FlagReiClass", "MatPom", "ShootingData", "MakeaBreak" };
                for (int i = 0; i < opzioni.Length; i++)
                {
                    string scelta = _opS(dg, "Opzioni" + i, "N");
                    // Opzioni0 to Opzioni5 are stored as their S/N text (N when missing), while
                    // Opzioni6 and Opzioni7 (ShootingData and MakeaBreak) become 1 or 0. For
                    // example, Opzioni6 = "S" stores ShootingData = 1.
                    _opMetti(programma, opzioni[i], i >= 6 ? (object)(scelta == "S" ? 1 : 0) : scelta);
                }
                string[] fitasc = { "Fitasc", "StatinoFitasc", "NomiBattPC", "TriplettoPC", "DoppiettoPC" };
                // Fitasc0 to Fitasc4 map in order onto the five columns as integers, 0 when
                // missing or not numeric.
                for (int i = 0; i < fitasc.Length; i++) _opMetti(programma, fitasc[i], _opI(dg, "Fitasc" + i));
                // Only the exact text "True" sets S; "true" or "1" give N.
                _opMetti(programma, "ClassificaPresunta", _opS(dg, "OpzTipoGara1") == "True" ? "S" : "N");
                _opMetti(programma, "FUNuova", _opS(dg, "OpzTipoGara2") == "True" ? "S" : "N");

                // The program is matched by Anno and Gara. An existing row is updated under its
                // id; otherwise a new row is inserted and its id is returned. Every child table
                // below is keyed by this id.
                DataTable esiste = _opQ("select id from programma where Anno=@p0 and Gara=@p1", anno, gara);
                int id = _opUpsert("programma", programma, 0, "id", esiste.Rows.Count > 0 ? esiste.Rows[0]["id"] : null);

                // giorni con le serie
                _opX("delete from programma_giorni where IdProgramma=@p0", id);
                // NGiorni is read again on each pass, and day g gets Serie{g} series. For example,
                // NGiorni 2, Serie1 4 and Serie2 3 insert (id,1,4) and (id,2,3). The insert has no
                // column list, so it depends on the table's column order.
                for (int giorno = 1; giorno <= _opI(dg, "NGiorni"); giorno++)
                    _opX("insert into programma_giorni values (@p0,@p1,@p2,NULL,NULL)", id, giorno, _opI(dg, "Serie" + giorno));

                // categorie, qualifiche, classifiche speciali
                string[,] liste = { { "programma_categorie", "Categorie" }, { "programma_qualifiche", "Qualifiche" } };
                // Categories and qualifications arrive as |-separated lists. Entries are trimmed
                // and empty ones skipped, so "A| B||" inserts A and B.
                for (int l = 0; l < 2; l++)
                {
                    _opX("delete from " + liste[l, 0] + " where idProgramma=@p0", id);
                    foreach (string voce in _opS(dg, liste[l, 1]).Split('|'))
                        if (voce.Trim() != "") _opX("insert into " + liste[l, 0] + " values (@p0,@p1)", id, voce.Trim());
                }
                // Special rankings follow the same |-list rule.
                _opX("delete from programma_claspeciali where idprogramma=@p0", id);
                foreach (string voce in _opS(dg, "ClaSpe").Split('|'))
                    if (voce.Trim() != "") _opX("insert into programma_claspeciali (idprogramma, claspeciale) values (@p0,@p1)", id, voce.Trim());

                // gruppi di classifica con le scelte categoria;qualifica
                _opX("delete from gruppi_catqua where idgruppi in (select id from gruppi where IdGara=@p0)", id);
                // gruppi_catqua was cleared first because its subquery finds the rows through
                // gruppi; deleting gruppi first would leave those choices behind.
                _opX("delete from gruppi where IdGara=@p0", id);
                // Groups are numbered from 0 in the page columns (Gruppo0, DesGruppo0, ...). Tipo
                // is always 'C', and Pubblica defaults to S.
                for (int i = 0; i < _opI(dg, "NumeroClassifiche"); i++)
                {
                    int idGruppo = _opX("insert into gruppi (IdGara, Anno, Gara, Tipo, Gruppo, Descrizione, TipoFinale, Online, GruppoPriorita) values (@p0,@p1,@p2,'C',@p3,@p4,@p5,@p6,@p7)",
                        id, anno, gara, _opI(dg, "Gruppo" + i), _opS(dg, "DesGruppo" + i), _opS(dg, "TipoFinale" + i), _opS(dg, "Pubblica" + i, "S"), _opI(dg, "GruppiPriorita" + i));
                    foreach (string scelta in _opS(dg, "Scelte" + i).Split('|'))
                    {
                        if (scelta.Trim() == "") continue;
                        string[] catQua = scelta.Split(';');
                        // Each choice is "categoria;qualifica", the format LeggiGara rebuilds in
                        // its Scelte column. A choice without ';' stores an empty qualification,
                        // so "A;X|B|" inserts (A,X) and (B,'').
                        _opX("insert into gruppi_catqua values (@p0,@p1,@p2)", idGruppo, catQua[0].Trim(), catQua.Length > 1 ? catQua[1].Trim() : "");
                    }
                }

                // campi ("Campi n" = campo assegnato alla sequenza n) e rotazione ("campo-v-serie")
                _opX("delete from programma_campi where idprogramma=@p0", id);
                // Rotation details are deleted before their sequenzacampi headers, and group
                // sequences before their seqimpostata header, for the same subquery reason as the
                // groups above.
                _opX("delete from sequenzacampi_dett where id_sequenzacampi in (select id from sequenzacampi where idGara=@p0)", id);
                _opX("delete from sequenzacampi where idGara=@p0", id);
                // gruppi di campi ("Gruppo n" e "Gruppo n-v" = sequenze "a|b|")
                _opX("delete from seqimpostata_sequenza where Id_SeqImpostata in (select id from seqimpostata where IdGara=@p0)", id);
                _opX("delete from seqimpostata where IdGara=@p0", id);
                // A field-group header is written only when N_GruppiCampi is positive. Otherwise
                // idSequenza stays 0, and the "-v" columns below are ignored.
                int idSequenza = _opI(dg, "N_GruppiCampi") > 0 ? _opX("insert into seqimpostata (IdGara, Anno, Gara, SequenzaCampiClass, GruppiCampi) values (@p0,@p1,@p2,0,@p3)",
                    id, anno, gara, _opI(dg, "N_GruppiCampi")) : 0;
                // Maps a series number to the sequenzacampi id created for it, so each series gets
                // one header however many columns mention it.
                Dictionary<int, int> serieRotazione = new Dictionary<int, int>();
                // Field assignments are carried in column names, so every dg column is checked
                // against the three naming forms.
                foreach (DataColumn colonna in dg.Columns)
                {
                    string nome = colonna.ColumnName;
                    // A name ending in "-v" without "-v-" is a group's sequence list, and the
                    // group number is the value of the same name without "-v". Example: "Gruppo 2"
                    // = 4 and "Gruppo 2-v" = "3|5|" store group 4 with sequences 3 and 5 at
                    // Progressivo 1 and 2.
                    if (idSequenza > 0 && nome.EndsWith("-v") && !nome.Contains("-v-"))
                    {
                        int progressivo = 0;
                        foreach (string campo in _opS(dg, nome).Split('|'))
                        {
                            if (campo.Trim() == "") continue;
                            progressivo++;
                            _opX("insert into seqimpostata_sequenza (Id_SeqImpostata, Grupposequenza, Progressivo, sequenza) values (@p0,@p1,@p2,@p3)",
                                idSequenza, _opI(dg, nome.Substring(0, nome.Length - 2)), progressivo, _opI(campo));
                        }
                    }
                    // A column "Campi 3" holding 7 assigns field 7 to sequence 3.
                    if (nome.StartsWith("Campi "))
                        _opX("insert into programma_campi (idprogramma, Sequenza, Campo) values (@p0,@p1,@p2)", id, _opI(nome.Substring(6)), _opI(dg, nome));
                    string[] campoSerie = nome.Split(new[] { "-v-" }, StringSplitOptions.None);
                    // A name that splits on "-v-" into two parts with a positive series number is
                    // a rotation cell. For example, "2-v-5" holding 9 puts field 9 into series 5.
                    if (campoSerie.Length == 2 && _opI(campoSerie[1]) > 0)
                    {
                        int serie = _opI(campoSerie[1]);
                        // The series header is created the first time the series appears, with
                        // Giorno 0 and an empty MatPom.
                        if (!serieRotazione.ContainsKey(serie))
                            serieRotazione[serie] = _opX("insert into sequenzacampi (Anno, Gara, N_Serie, Giorno, MatPom, idGara) values (@p0,@p1,@p2,0,'',@p3)", anno, gara, serie, id);
                        // Progressivo = posizione della colonna nella riga della serie (le colonne di dg seguono l'ordine della griglia)
                        _opX("insert into sequenzacampi_dett select @p0, count(*) + 1, @p1 from sequenzacampi_dett where id_sequenzacampi=@p0", serieRotazione[serie], _opI(dg, nome));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_01C_ScriviGara", ex.Message);
                return false;
            }
        }

        // ---------------------------------------------------------------- iscrizioni

        /// <summary>Inserisce o aggiorna l'iscrizione (Anno, Gara, Progressivo, Reiscrizione); una nuova iscrizione riceve una riga per ogni giorno di gara.</summary>
        public bool _02C_ScriviIscrizioni(DataTable iscrizione)
        {
            try
            {
                // The program can be found by IdGara or by Anno and Gara. Ordering by id=@p0 desc
                // puts an exact id match first, so IdGara wins when the two point to different
                // programs.
                int idgara = _opI(iscrizione, "IdGara");
                DataTable programma = _opQ("select id, Anno, Gara, Data_Inizio, Data_Fine from programma where id=@p0 or (Anno=@p1 and Gara=@p2) order by id=@p0 desc", idgara, _opI(iscrizione, "Anno"), _opI(iscrizione, "Gara"));
                if (programma.Rows.Count == 0) return false;
                // From here on the resolved id replaces whatever IdGara the caller sent.
                idgara = Convert.ToInt32(programma.Rows[0]["id"]);
                // A registration is identified by the program's Anno and Gara plus Progressivo and
                // Reiscrizione; Reiscrizione defaults to "0".
                DataTable esistente = _opQ("select id from iscrizioni where Anno=@p0 and Gara=@p1 and Progressivo=@p2 and Reiscrizione=@p3",
                    programma.Rows[0]["Anno"], programma.Rows[0]["Gara"], _opI(iscrizione, "Progressivo"), _opS(iscrizione, "Reiscrizione", "0"));
                // Works on a copy so that the caller's table gains no IdGara column or changed
                // value.
                DataTable dati = iscrizione.Copy();
                _opMetti(dati, "IdGara", idgara);
                // Updates the existing row or inserts a new one; id is either the existing key or
                // the new auto-increment id.
                int id = _opUpsert("iscrizioni", dati, 0, "id", esistente.Rows.Count > 0 ? esistente.Rows[0]["id"] : null);
                // Only a new registration gets day rows; an update leaves the existing
                // iscrizioni_giorni rows untouched.
                if (esistente.Rows.Count == 0)
                {
                    int giorni = 1;
                    if (programma.Rows[0]["Data_Inizio"] != DBNull.Value && programma.Rows[0]["Data_Fine"] != DBNull.Value)
                        giorni = Math.Max(1, (Convert.ToDateTime(programma.Rows[0]["Data_Fine"]) - Convert.ToDateTime(programma.Rows[0]["Data_Inizio"])).Days + 1);
                    for (int giorno = 1; giorno <= giorni; giorno++)
                        _opX("insert into iscrizioni_giorni (idIscrizioni, Giorno, N_Squadra, N_Posizione, Pettorale, Specifica) values (@p0,@p1,0,0,0,'Q')", id, giorno);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C_ScriviIscrizioni", ex.Message);
                return false;
            }
        }

        /// <summary>Valore della colonna nella riga delle impostazioni; "" se la riga o la colonna manca.</summary>
        private static object _opImpostazione(DataTable impostazioni, string colonna)
        {
            // An empty string, not NULL, is returned when a setting is absent, so the receipt
            // still gets blank company fields.
            return impostazioni.Rows.Count > 0 && impostazioni.Columns.Contains(colonna) ? impostazioni.Rows[0][colonna] : "";
        }

        /// <summary>
        /// Scrive la ricevuta d'iscrizione in ricevuteiscrizioni con il numero successivo dell'anno
        /// (progressivi.ricevuteIscrizioni). elaborate riceve il numero della ricevuta scritta
        /// (0 se nulla è scritto) e daElaborare l'anno: la stampa la rilegge con Progressivo e Anno.
        /// </summary>
        public void _02C1_ScriviRicevutaIscrizioni(int idgara, int progr, string reiscr, ref int daElaborare, ref int elaborate)
        {
            // Reset first so that any early return or exception reports 0; daElaborare is written
            // only on success.
            elaborate = 0;
            try
            {
                // The program's year and service fee are aliased so they do not clash with the
                // registration's own columns from i.*. Reiscrizione defaults to "0".
                DataTable iscrizioni = _opQ("select i.*, p.Anno pAnno, p.Data_Inizio, p.Importo_Servizio_Campo pServizio from iscrizioni i, programma p " +
                    "where p.id=@p0 and i.Anno=p.Anno and i.Gara=p.Gara and i.Progressivo=@p1 and i.Reiscrizione=@p2", idgara, progr, reiscr ?? "0");
                if (iscrizioni.Rows.Count == 0) return;
                DataRow iscritto = iscrizioni.Rows[0];
                int anno = Convert.ToInt32(iscritto["pAnno"]);
                DataTable impostazioni = _opQ("select * from impostazioni limit 1");
                // The tax code comes from the registry only for a non-empty Tessera; otherwise the
                // receipt gets an empty CF.
                DataTable anagrafica = _opQ("select codicefiscale from anagrafica where Tessera=@p0 and Tessera<>''", iscritto["Tessera"]);
                DataTable progressivi = _opQ("select ricevuteIscrizioni from progressivi where Anno=@p0", anno);
                // Receipts are numbered per year: a stored 41 yields 42, which is written back. A
                // year with no counter row starts at 1 and gets a new row.
                int numero = (progressivi.Rows.Count > 0 ? _opI(progressivi.Rows[0]["ricevuteIscrizioni"]) : 0) + 1;
                if (progressivi.Rows.Count > 0) _opX("update progressivi set ricevuteIscrizioni=@p0 where Anno=@p1", numero, anno);
                else _opX("insert into progressivi (Anno, ricevuteIscrizioni) values (@p0,@p1)", anno, numero);
                // Null amounts count as 0. Totale is the registration fee plus the field service,
                // e.g. 30 + 5 = 35.
                decimal iscrizione = iscritto["Importo_Iscrizione"] == DBNull.Value ? 0 : Convert.ToDecimal(iscritto["Importo_Iscrizione"]);
                decimal servizio = iscritto["Importo_Servizio_Campo"] == DBNull.Value ? 0 : Convert.ToDecimal(iscritto["Importo_Servizio_Campo"]);
                // Issuer fields come from the first settings row; Data is today and DataGara is
                // the program's start date.
                _opX("insert into ricevuteiscrizioni (Anno, Progressivo, Societa, Indirizzo, CAP, Localita, Provincia, CFSocieta, Data, Cognome_Nome, Tessera, CF, Iscrizione, DataGara, Totale, ServizioCampo) " +
                    "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15)",
                    anno, numero, _opImpostazione(impostazioni, "Nome1"), _opImpostazione(impostazioni, "Indirizzo"), _opImpostazione(impostazioni, "CAP"),
                    _opImpostazione(impostazioni, "Localita"), _opImpostazione(impostazioni, "Provincia"), _opImpostazione(impostazioni, "CodiceFiscale"), DateTime.Today,
                    iscritto["Cognome_Nome"], iscritto["Tessera"], anagrafica.Rows.Count > 0 ? anagrafica.Rows[0]["codicefiscale"] : "", iscrizione, iscritto["Data_Inizio"], iscrizione + servizio, servizio);
                daElaborare = anno;
                elaborate = numero;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C1_ScriviRicevutaIscrizioni", ex.Message);
            }
        }

        /// <summary>Prima squadra aperta con una posizione libera nella serie 1 del giorno 1 (gare a scorrere); altrimenti una squadra nuova.</summary>
        public bool _02C_TrovaPosizioneLibera(DataTable dati, ref int squadra, ref int posizione)
        {
            try
            {
                int idgara = _opI(dati, "IdGara");
                int massimo = _opMaxComp();
                // Only day 1, series 1 batteries are considered, ordered by squad and position.
                // The left join keeps an empty battery as one row with null position data.
                DataTable posti = _opQ("select b.Squadra, b.Stato, bp.Posizione, bp.Progressivo from batterie b left join batterie_posizione bp on bp.idBatteria=b.ID " +
                    "where b.idgara=@p0 and b.giorno=1 and b.Serie='1' order by b.Squadra, bp.Posizione", idgara);
                // Collects the distinct squad numbers in query order and the highest squad, which
                // is needed when a new squad must be opened.
                List<int> squadre = new List<int>();
                int ultimaSquadra = int.MinValue;
                for (int i = 0; i < posti.Rows.Count; i++)
                {
                    int squadraPosto = _opI(posti.Rows[i]["Squadra"]);
                    if (!squadre.Contains(squadraPosto)) squadre.Add(squadraPosto);
                    if (squadraPosto > ultimaSquadra) ultimaSquadra = squadraPosto;
                }
                foreach (int squadraAperta in squadre)
                {
                    DataRow primaRiga = null;
                    List<int> occupate = new List<int>();
                    // Positions with a positive Progressivo are taken; the squad's Stato is read
                    // from its first row.
                    for (int i = 0; i < posti.Rows.Count; i++)
                    {
                        if (_opI(posti.Rows[i]["Squadra"]) != squadraAperta) continue;
                        if (primaRiga == null) primaRiga = posti.Rows[i];
                        if (_opI(posti.Rows[i]["Progressivo"]) > 0) occupate.Add(_opI(posti.Rows[i]["Posizione"]));
                    }
                    // A closed squad (Stato 1) is skipped even when it has free places.
                    if (_opI(primaRiga["Stato"]) == 1) continue;
                    // The lowest free position up to the per-battery maximum is returned. For
                    // example, with a maximum of 6 and positions 1, 2 and 4 taken, the result is
                    // position 3.
                    for (int libera = 1; libera <= massimo; libera++)
                        if (!occupate.Contains(libera)) { squadra = squadraAperta; posizione = libera; return true; }
                }
                // With no batteries at all the squad is 1; otherwise it is the squad after the
                // highest one. Either way the position is 1.
                squadra = posti.Rows.Count == 0 ? 1 : ultimaSquadra + 1;
                posizione = 1;
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C_TrovaPosizioneLibera", ex.Message);
                return false;
            }
        }

        /// <summary>Mette il tiratore nella squadra/posizione indicate per tutte le serie della gara a scorrere; false e messaggio se il posto non è valido.</summary>
        public bool _02C01_AggiornaBatteriaScorrere(DataTable dati, ref string messaggio)
        {
            // A null time and day 0 mean each battery takes its program day and no booked time is
            // set.
            return _opBatteriaScorrere(dati, ref messaggio, null, 0);
        }

        /// <summary>Come _02C01_AggiornaBatteriaScorrere per le iscrizioni on line: la squadra tira nel giorno e all'orario prenotati.</summary>
        public bool _02C01_AggiornaBatteriaScorrereIOL(DataTable dati, ref string messaggio, string orario, string giorno)
        {
            int giornoTiro;
            // A day that is not an integer falls back to 0, which means the program days are used.
            return _opBatteriaScorrere(dati, ref messaggio, orario, int.TryParse(giorno, out giornoTiro) ? giornoTiro : 0);
        }

        private bool _opBatteriaScorrere(DataTable dati, ref string messaggio, string orario, int giornoTiro)
        {
            messaggio = "";
            try
            {
                int idgara = _opI(dati, "IdGara");
                int squadra = _opI(dati, "Squadra");
                int posizione = _opI(dati, "Posizione");
                int progressivo = _opI(dati, "Progressivo");
                string reiscrizione = _opS(dati, "Reiscrizione", "0");
                // A massimoCompBatteria column in the input overrides the global maximum.
                int massimo = _opI(dati, "massimoCompBatteria", _opMaxComp());
                DataTable programma = _opQ("select * from programma where id=@p0", idgara);
                if (programma.Rows.Count == 0) { messaggio = "La gara non esiste"; return false; }
                // Squads start at 1, and positions must lie between 1 and the maximum.
                if (squadra < 1 || posizione < 1 || posizione > massimo) { messaggio = "Squadra o posizione non valida"; return false; }
                // Looks at the squad's day 1, series 1 battery. The left join keeps its Stato even
                // when that position row does not exist.
                DataTable occupato = _opQ("select bp.Progressivo, bp.reiscrizione, b.Stato from batterie b left join batterie_posizione bp on bp.idBatteria=b.ID and bp.Posizione=@p2 " +
                    "where b.idgara=@p0 and b.Squadra=@p1 and b.Serie='1' and b.giorno=1", idgara, squadra, posizione);
                if (occupato.Rows.Count > 0 && _opI(occupato.Rows[0]["Stato"]) == 1) { messaggio = "La squadra " + squadra + " è chiusa"; return false; }
                // A position held by another shooter is refused. A position already held by the
                // same Progressivo and Reiscrizione passes, so saving the same place again
                // succeeds.
                if (occupato.Rows.Count > 0 && _opI(occupato.Rows[0]["Progressivo"]) > 0 &&
                    !(_opI(occupato.Rows[0]["Progressivo"]) == progressivo && Convert.ToString(occupato.Rows[0]["reiscrizione"]) == reiscrizione))
                { messaggio = "La posizione " + posizione + " della squadra " + squadra + " è già occupata"; return false; }

                // Bibs number places across squads: squad 3, position 2 with a maximum of 6 gives
                // (3-1)*6+2 = 14.
                int pettorale = (squadra - 1) * massimo + posizione;
                // libera il posto precedente del tiratore
                _opX("update batterie_posizione bp join batterie b on b.ID=bp.idBatteria set bp.Progressivo=0, bp.reiscrizione=0, bp.pettorale=0 " +
                    "where b.idgara=@p0 and bp.Progressivo=@p1 and bp.reiscrizione=@p2", idgara, progressivo, reiscrizione);
                // Series numbers run on across days in day order. With 4 series on day 1 and 3 on
                // day 2, the series are 1 to 7, and the shooter is placed in every one.
                DataTable giorni = _opQ("select Giorno, Numero_Serie from programma_giorni where IdProgramma=@p0 order by Giorno", idgara);
                // Without a start date, today is used as day 1 for battery dates.
                DateTime inizio = programma.Rows[0]["Data_Inizio"] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(programma.Rows[0]["Data_Inizio"]);
                int serie = 0;
                foreach (DataRow giorno in giorni.Rows)
                    for (int s = 0; s < _opI(giorno["Numero_Serie"]); s++)
                    {
                        serie++;
                        // For online bookings every series goes on the booked day; otherwise each
                        // series takes its program day.
                        int giornoBatteria = giornoTiro > 0 ? giornoTiro : _opI(giorno["Giorno"]);
                        DataTable batteria = _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadra, serie.ToString());
                        // A missing battery is created with Batteria and Squadra both set to the
                        // squad number and the date start + day - 1. It also gets the program's
                        // clays per series, state 0, and the given time or an empty one.
                        int idBatteria = batteria.Rows.Count > 0 ? Convert.ToInt32(batteria.Rows[0]["ID"]) :
                            _opX("insert into batterie (idgara, Anno, Gara, giorno, Campo, Batteria, Squadra, Serie, data, MaxComponenti, npiattelli, orario, Stato, flag_stato) " +
                                 "values (@p0,@p1,@p2,@p3,0,@p4,@p4,@p5,@p6,@p7,@p8,@p9,0,0)", idgara, programma.Rows[0]["Anno"], programma.Rows[0]["Gara"], giornoBatteria, squadra, serie.ToString(),
                                 inizio.AddDays(giornoBatteria - 1), massimo, programma.Rows[0]["PiattelliSerie"], orario ?? "");
                        // An existing battery also takes the booked time when one is given.
                        if (orario != null) _opX("update batterie set orario=@p0 where ID=@p1", orario, idBatteria);
                        // The place is updated in the battery; when no row is affected, it is
                        // inserted with zero scores and empty clay strings.
                        if (_opX("update batterie_posizione set Progressivo=@p0, reiscrizione=@p1, pettorale=@p2 where idBatteria=@p3 and Posizione=@p4", progressivo, reiscrizione, pettorale, idBatteria, posizione) == 0)
                            _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) values (@p0,@p1,@p2,@p3,@p4,0,0,'','')",
                                idBatteria, posizione, progressivo, reiscrizione, pettorale);
                    }
                // The day assignment uses the input's Giorno (default 1) with Specifica 'Q', not
                // the day of each series.
                _opImpegna(idgara, progressivo, reiscrizione, _opI(dati, "Giorno", 1), squadra, posizione, pettorale, "Q");
                return true;
            }
            catch (Exception ex)
            {
                // The exception text is handed back so the caller can show it.
                messaggio = ex.Message;
                _99_ScriviErrore(glo.idgara, "UserController", "_02C01_AggiornaBatteriaScorrere", ex.Message);
                return false;
            }
        }

        /// <summary>Scrive squadra, posizione e pettorale del tiratore per il giorno (iscrizioni_giorni).</summary>
        private static void _opImpegna(int idgara, int progressivo, string reiscrizione, int giorno, int squadra, int posizione, int pettorale, string specifica)
        {
            // Without a matching registration nothing is written.
            DataTable iscrizione = _opQ("select id from iscrizioni where IdGara=@p0 and Progressivo=@p1 and Reiscrizione=@p2", idgara, progressivo, reiscrizione);
            if (iscrizione.Rows.Count == 0) return;
            // Updates the single day row, and inserts it when no row was affected.
            if (_opX("update iscrizioni_giorni set N_Squadra=@p0, N_Posizione=@p1, Pettorale=@p2, Specifica=@p3 where idIscrizioni=@p4 and Giorno=@p5",
                    squadra, posizione, pettorale, specifica, iscrizione.Rows[0]["id"], giorno) == 0)
                _opX("insert into iscrizioni_giorni (idIscrizioni, Giorno, N_Squadra, N_Posizione, Pettorale, Specifica) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                    iscrizione.Rows[0]["id"], giorno, squadra, posizione, pettorale, specifica);
        }

        /// <summary>Chiude la squadra (batterie.Stato=1): le iscrizioni successive cercano posto nelle squadre seguenti.</summary>
        public bool _02C02_ChiudiSquadra(DataTable dati)
        {
            try
            {
                // Closes every series of the squad and returns false when no battery row is
                // affected. _02C_TrovaPosizioneLibera reads the state from day 1, series 1.
                return _opX("update batterie set Stato=1 where idgara=@p0 and Squadra=@p1", _opI(dati, "IdGara"), _opI(dati, "Squadra")) > 0;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C02_ChiudiSquadra", ex.Message);
                return false;
            }
        }

        /// <summary>Toglie gli impegni inseriti a mano (iscrizioni.ImpegnoManuale=1); liberate = righe liberate.</summary>
        public bool _02C_EliminaImpegni(DataTable dati, ref int liberate)
        {
            try
            {
                int idgara = _opI(dati, "IdGara");
                // Clears squad, position and bib on every day row of manually placed
                // registrations; liberate receives the affected row count.
                liberate = _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                    "where i.IdGara=@p0 and i.ImpegnoManuale=1", idgara);
                // The manual flag is then cleared for all registrations of the competition.
                _opX("update iscrizioni set ImpegnoManuale=0 where IdGara=@p0", idgara);
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C_EliminaImpegni", ex.Message);
                return false;
            }
        }

        /// <summary>Ricalcola batterie.flag_stato del giorno: 0 senza risultati, 1 in corso, 2 completa.</summary>
        public void _02_AggiornaStatoBatterieGlobale(int idgara, int giorno)
        {
            try
            {
                // For each battery of the day, only occupied positions (Progressivo > 0) count. A
                // position has results when buoni+zeri > 0 or Piattelli1 is non-empty, and each
                // true test adds 1 to the sum. For example, 6 occupied positions with 3 shot give
                // 1; no occupied positions give 0.
                _opX("update batterie b set b.flag_stato = (select case when count(*)=0 or sum(bp.buoni+bp.zeri>0 or ifnull(bp.Piattelli1,'')<>'')=0 then 0 " +
                    "when sum(bp.buoni+bp.zeri>0 or ifnull(bp.Piattelli1,'')<>'')=count(*) then 2 else 1 end " +
                    "from batterie_posizione bp where bp.idBatteria=b.ID and bp.Progressivo>0) where b.idgara=@p0 and b.giorno=@p1", idgara, giorno);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02_AggiornaStatoBatterieGlobale", ex.Message);
            }
        }

        /// <summary>Gruppo squadre a cui appartiene il tiratore (per categoria/qualifica, giorno d'iscrizione e mattina/pomeriggio); ret=1 se nessuno.</summary>
        public void _92_CalcolaGruppoTiratore(int idgara, int progr, string reiscr, int giorno, ref int gruppo, string giornoIsc, string matPom, ref int ret)
        {
            // The defaults mean no group, and they stay in place on no match or on error.
            gruppo = 0;
            ret = 1;
            try
            {
                // The iscrizioni table only filters to the competition. The rows are all the group
                // choices of that competition ordered by Gruppo, so the lowest matching group
                // wins.
                DataTable gruppi = _opQ("select g.Gruppo, g.Isc2Giorno, g.MatPom, c.* from iscrizioni i, gruppisquadre g, gruppisquadre_catqua c " +
                    "where i.IdGara=@p0 and i.Progressivo=@p1 and i.Reiscrizione=@p2 and g.idgara=i.IdGara and c.idgruppisquadre=g.id order by g.Gruppo", idgara, progr, reiscr ?? "0");
                DataTable iscrizione = _opQ("select Categoria, Qualifica from iscrizioni where IdGara=@p0 and Progressivo=@p1 and Reiscrizione=@p2", idgara, progr, reiscr ?? "0");
                if (iscrizione.Rows.Count == 0) return;
                foreach (DataRow gruppoSquadre in gruppi.Rows)
                {
                    // Category and qualification must match exactly as strings.
                    if (Convert.ToString(gruppoSquadre["Categoria"]) != Convert.ToString(iscrizione.Rows[0]["Categoria"]) ||
                        Convert.ToString(gruppoSquadre["Qualifica"]) != Convert.ToString(iscrizione.Rows[0]["Qualifica"])) continue;
                    // The registration-day filter applies only when giornoIsc is "0" or "1"; any
                    // other value ignores Isc2Giorno.
                    if ((giornoIsc == "0" || giornoIsc == "1") && Convert.ToString(gruppoSquadre["Isc2Giorno"]) != giornoIsc) continue;
                    // Likewise, MatPom is compared only for M or P.
                    if ((matPom == "M" || matPom == "P") && Convert.ToString(gruppoSquadre["MatPom"]) != matPom) continue;
                    gruppo = _opI(gruppoSquadre["Gruppo"]);
                    ret = 0;
                    return;
                }
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_92_CalcolaGruppoTiratore", ex.Message);
            }
        }
    }
}
