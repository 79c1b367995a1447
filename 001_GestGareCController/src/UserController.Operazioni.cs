using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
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
        private static DataTable _opQ(string sql, params object[] v)
        {
            using (MySqlConnection cn = new MySqlConnection(glo.connectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, cn))
            {
                for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i] ?? DBNull.Value);
                cmd.CommandTimeout = 0;
                DataTable dt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        private static int _opX(string sql, params object[] v)
        {
            using (MySqlConnection cn = new MySqlConnection(glo.connectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, cn))
            {
                for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i] ?? DBNull.Value);
                cmd.CommandTimeout = 0;
                cn.Open();
                int n = cmd.ExecuteNonQuery();
                if (sql.TrimStart().StartsWith("insert", StringComparison.OrdinalIgnoreCase) && cmd.LastInsertedId > 0) return (int)cmd.LastInsertedId;
                return n;
            }
        }

        private static object _opV(DataTable p, string col, int riga = 0)
        {
            if (p == null || riga >= p.Rows.Count || !p.Columns.Contains(col)) return null;
            object o = p.Rows[riga][col];
            return o == DBNull.Value ? null : o;
        }

        private static string _opS(DataTable p, string col, string def = "", int riga = 0)
        {
            object o = _opV(p, col, riga);
            return o == null ? def : Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
        }

        private static int _opI(DataTable p, string col, int def = 0, int riga = 0)
        {
            int n;
            return int.TryParse(_opS(p, col, "", riga), out n) ? n : def;
        }

        private static int _opI(object o)
        {
            int n;
            return o != null && int.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out n) ? n : 0;
        }

        /// <summary>Inserisce o aggiorna la riga di tabella con le colonne di p che la tabella possiede.</summary>
        private static int _opUpsert(string tabella, DataTable p, int riga, string chiave, object valoreChiave)
        {
            DataTable cols = _opQ("select * from " + tabella + " limit 0");
            var valori = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn c in p.Columns)
            {
                if (!cols.Columns.Contains(c.ColumnName) || string.Equals(c.ColumnName, "id", StringComparison.OrdinalIgnoreCase)) continue;
                valori[cols.Columns[c.ColumnName].ColumnName] = p.Rows[riga][c] == DBNull.Value ? null : p.Rows[riga][c];
            }
            var nomi = valori.Keys.ToList();
            object[] par = nomi.Select(n => valori[n]).ToArray();
            if (valoreChiave != null)
            {
                string set = string.Join(", ", nomi.Select((n, i) => "`" + n + "`=@p" + i));
                _opX("update " + tabella + " set " + set + " where " + chiave + "=@p" + nomi.Count, par.Concat(new[] { valoreChiave }).ToArray());
                return Convert.ToInt32(valoreChiave);
            }
            return _opX("insert into " + tabella + " (" + string.Join(",", nomi.Select(n => "`" + n + "`")) + ") values (" +
                string.Join(",", nomi.Select((n, i) => "@p" + i)) + ")", par);
        }

        private static int _opMaxComp()
        {
            return glo.massimoCompBatteria > 0 ? glo.massimoCompBatteria : 6;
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
                int anno = _opI(dg, "Anno"), gara = _opI(dg, "Gara");
                DataTable dp = new DataTable();
                dp.Rows.Add();
                string[] dirette = { "Anno", "Gara", "Specialita", "Denominazione1", "Denominazione2", "Codice_Societa", "Nome_Societa", "CAP", "Localita",
                    "Provincia", "CodiceFiscale", "Logo", "CodiceEvento", "Data_Inizio", "Data_Fine", "Reiscrizione", "Piattelli_Ind", "Piattelli_Squ",
                    "PiattelliSerie", "ElicaSingola", "ElicaDoppietto", "ElicaTripletto", "FlagZeriElica", "ZeriElica", "RegoleFinali", "GaraSG", "BibNumber",
                    "Importo_Iscrizione", "Importo_Abbonamento", "Importo_Cauzione", "Importo_Rif_Reintegro", "Importo_Servizio_Campo", "Importo_Reiscrizione",
                    "QuotaPremio", "Sconto_Soci", "FitascPosiz", "Numero_Zeri", "Massimo_Class_Speciali", "NGruppoSorteggio", "N_Campi" };
                foreach (string c in dirette)
                {
                    dp.Columns.Add(c, dg.Columns.Contains(c) ? dg.Columns[c].DataType : typeof(string));
                    dp.Rows[0][c] = _opV(dg, c) ?? DBNull.Value;
                }
                Action<string, object> metti = (c, v) => { if (!dp.Columns.Contains(c)) dp.Columns.Add(c); dp.Rows[0][c] = v; };
                metti("Classificazione", _opS(dg, "ClassificazioneGara"));
                metti("Tipo_Competizione", _opS(dg, "TipoGara"));
                metti("Gara_Scorrere", _opS(dg, "Modalita") == "1" ? "S" : "N");
                metti("Sorteggio", _opS(dg, "Modalita") == "2" ? "S" : "N");
                string modo = _opS(dg, "ModoGara");
                metti("Individuale", modo == "I" ? "S" : "N");
                metti("Squadre_Non_Prefissate", modo == "S" ? "S" : "N");
                metti("Squadre_Prefissate", modo == "P" ? "S" : "N");
                metti("MixedTeam", modo == "X" ? 1 : 0);
                // Opzioni: stesso ordine di arrayOpzioni della pagina
                string[] opz = { "Isc_2Giorno", "PartGio", "Reintegro", "Premi_Netti", "FlagReiClass", "MatPom", "ShootingData", "MakeaBreak" };
                for (int i = 0; i < opz.Length; i++)
                {
                    string s = _opS(dg, "Opzioni" + i, "N");
                    metti(opz[i], i >= 6 ? (object)(s == "S" ? 1 : 0) : s);
                }
                string[] fit = { "Fitasc", "StatinoFitasc", "NomiBattPC", "TriplettoPC", "DoppiettoPC" };
                for (int i = 0; i < fit.Length; i++) metti(fit[i], _opI(dg, "Fitasc" + i));
                metti("ClassificaPresunta", _opS(dg, "OpzTipoGara1") == "True" ? "S" : "N");
                metti("FUNuova", _opS(dg, "OpzTipoGara2") == "True" ? "S" : "N");

                DataTable esiste = _opQ("select id from programma where Anno=@p0 and Gara=@p1", anno, gara);
                int id = _opUpsert("programma", dp, 0, "id", esiste.Rows.Count > 0 ? esiste.Rows[0][0] : null);

                // giorni con le serie
                _opX("delete from programma_giorni where IdProgramma=@p0", id);
                for (int g = 1; g <= _opI(dg, "NGiorni"); g++)
                    _opX("insert into programma_giorni values (@p0,@p1,@p2,NULL,NULL)", id, g, _opI(dg, "Serie" + g));

                // categorie, qualifiche, classifiche speciali
                string[,] liste = { { "programma_categorie", "Categorie" }, { "programma_qualifiche", "Qualifiche" } };
                for (int l = 0; l < 2; l++)
                {
                    _opX("delete from " + liste[l, 0] + " where idProgramma=@p0", id);
                    foreach (string v in _opS(dg, liste[l, 1]).Split('|').Where(x => x.Trim() != ""))
                        _opX("insert into " + liste[l, 0] + " values (@p0,@p1)", id, v.Trim());
                }
                _opX("delete from programma_claspeciali where idprogramma=@p0", id);
                foreach (string v in _opS(dg, "ClaSpe").Split('|').Where(x => x.Trim() != ""))
                    _opX("insert into programma_claspeciali (idprogramma, claspeciale) values (@p0,@p1)", id, v.Trim());

                // gruppi di classifica con le scelte categoria;qualifica
                _opX("delete from gruppi_catqua where idgruppi in (select id from gruppi where IdGara=@p0)", id);
                _opX("delete from gruppi where IdGara=@p0", id);
                for (int i = 0; i < _opI(dg, "NumeroClassifiche"); i++)
                {
                    int idg = _opX("insert into gruppi (IdGara, Anno, Gara, Tipo, Gruppo, Descrizione, TipoFinale, Online, GruppoPriorita) values (@p0,@p1,@p2,'C',@p3,@p4,@p5,@p6,@p7)",
                        id, anno, gara, _opI(dg, "Gruppo" + i), _opS(dg, "DesGruppo" + i), _opS(dg, "TipoFinale" + i), _opS(dg, "Pubblica" + i, "S"), _opI(dg, "GruppiPriorita" + i));
                    foreach (string cq in _opS(dg, "Scelte" + i).Split('|').Where(x => x.Trim() != ""))
                    {
                        string[] c = cq.Split(';');
                        _opX("insert into gruppi_catqua values (@p0,@p1,@p2)", idg, c[0].Trim(), c.Length > 1 ? c[1].Trim() : "");
                    }
                }

                // campi ("Campi n" = campo assegnato alla sequenza n) e rotazione ("campo-v-serie")
                _opX("delete from programma_campi where idprogramma=@p0", id);
                _opX("delete from sequenzacampi_dett where id_sequenzacampi in (select id from sequenzacampi where idGara=@p0)", id);
                _opX("delete from sequenzacampi where idGara=@p0", id);
                // gruppi di campi ("Gruppo n" e "Gruppo n-v" = sequenze "a|b|")
                _opX("delete from seqimpostata_sequenza where Id_SeqImpostata in (select id from seqimpostata where IdGara=@p0)", id);
                _opX("delete from seqimpostata where IdGara=@p0", id);
                int idSeq = _opI(dg, "N_GruppiCampi") > 0 ? _opX("insert into seqimpostata (IdGara, Anno, Gara, SequenzaCampiClass, GruppiCampi) values (@p0,@p1,@p2,0,@p3)",
                    id, anno, gara, _opI(dg, "N_GruppiCampi")) : 0;
                var serieRot = new Dictionary<int, int>();
                foreach (DataColumn c in dg.Columns)
                {
                    string n = c.ColumnName;
                    if (idSeq > 0 && n.EndsWith("-v") && !n.Contains("-v-"))
                    {
                        string[] v = _opS(dg, n).Split('|').Where(x => x.Trim() != "").ToArray();
                        for (int k = 0; k < v.Length; k++)
                            _opX("insert into seqimpostata_sequenza (Id_SeqImpostata, Grupposequenza, Progressivo, sequenza) values (@p0,@p1,@p2,@p3)",
                                idSeq, _opI(dg, n.Substring(0, n.Length - 2)), k + 1, _opI(v[k]));
                    }
                    if (n.StartsWith("Campi "))
                        _opX("insert into programma_campi (idprogramma, Sequenza, Campo) values (@p0,@p1,@p2)", id, _opI(n.Substring(6)), _opI(dg, n));
                    string[] r = n.Split(new[] { "-v-" }, StringSplitOptions.None);
                    if (r.Length == 2 && _opI(r[1]) > 0)
                    {
                        int s = _opI(r[1]);
                        if (!serieRot.ContainsKey(s))
                            serieRot[s] = _opX("insert into sequenzacampi (Anno, Gara, N_Serie, Giorno, MatPom, idGara) values (@p0,@p1,@p2,0,'',@p3)", anno, gara, s, id);
                        // Progressivo = posizione della colonna nella riga della serie (le colonne di dg seguono l'ordine della griglia)
                        _opX("insert into sequenzacampi_dett select @p0, count(*) + 1, @p1 from sequenzacampi_dett where id_sequenzacampi=@p0", serieRot[s], _opI(dg, n));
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
        public bool _02C_ScriviIscrizioni(DataTable r)
        {
            try
            {
                int idgara = _opI(r, "IdGara");
                DataTable pr = _opQ("select id, Anno, Gara, Data_Inizio, Data_Fine from programma where id=@p0 or (Anno=@p1 and Gara=@p2) order by id=@p0 desc", idgara, _opI(r, "Anno"), _opI(r, "Gara"));
                if (pr.Rows.Count == 0) return false;
                idgara = Convert.ToInt32(pr.Rows[0]["id"]);
                DataTable e = _opQ("select id from iscrizioni where Anno=@p0 and Gara=@p1 and Progressivo=@p2 and Reiscrizione=@p3",
                    pr.Rows[0]["Anno"], pr.Rows[0]["Gara"], _opI(r, "Progressivo"), _opS(r, "Reiscrizione", "0"));
                DataTable d = r.Copy();
                if (!d.Columns.Contains("IdGara")) d.Columns.Add("IdGara");
                d.Rows[0]["IdGara"] = idgara;
                int id = _opUpsert("iscrizioni", d, 0, "id", e.Rows.Count > 0 ? e.Rows[0][0] : null);
                if (e.Rows.Count == 0)
                {
                    int giorni = 1;
                    if (pr.Rows[0]["Data_Inizio"] != DBNull.Value && pr.Rows[0]["Data_Fine"] != DBNull.Value)
                        giorni = Math.Max(1, (Convert.ToDateTime(pr.Rows[0]["Data_Fine"]) - Convert.ToDateTime(pr.Rows[0]["Data_Inizio"])).Days + 1);
                    for (int g = 1; g <= giorni; g++)
                        _opX("insert into iscrizioni_giorni (idIscrizioni, Giorno, N_Squadra, N_Posizione, Pettorale, Specifica) values (@p0,@p1,0,0,0,'Q')", id, g);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C_ScriviIscrizioni", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scrive la ricevuta d'iscrizione in ricevuteiscrizioni con il numero successivo dell'anno
        /// (progressivi.ricevuteIscrizioni). elaborate riceve il numero della ricevuta scritta
        /// (0 se nulla è scritto) e daElaborare l'anno: la stampa la rilegge con Progressivo e Anno.
        /// </summary>
        public void _02C1_ScriviRicevutaIscrizioni(int idgara, int progr, string reiscr, ref int daElaborare, ref int elaborate)
        {
            elaborate = 0;
            try
            {
                DataTable t = _opQ("select i.*, p.Anno pAnno, p.Data_Inizio, p.Importo_Servizio_Campo pServizio from iscrizioni i, programma p " +
                    "where p.id=@p0 and i.Anno=p.Anno and i.Gara=p.Gara and i.Progressivo=@p1 and i.Reiscrizione=@p2", idgara, progr, reiscr ?? "0");
                if (t.Rows.Count == 0) return;
                DataRow i = t.Rows[0];
                int anno = Convert.ToInt32(i["pAnno"]);
                DataTable imp = _opQ("select * from impostazioni limit 1");
                DataTable cf = _opQ("select codicefiscale from anagrafica where Tessera=@p0 and Tessera<>''", i["Tessera"]);
                DataTable pg = _opQ("select ricevuteIscrizioni from progressivi where Anno=@p0", anno);
                int numero = (pg.Rows.Count > 0 ? _opI(pg.Rows[0][0]) : 0) + 1;
                if (pg.Rows.Count > 0) _opX("update progressivi set ricevuteIscrizioni=@p0 where Anno=@p1", numero, anno);
                else _opX("insert into progressivi (Anno, ricevuteIscrizioni) values (@p0,@p1)", anno, numero);
                Func<string, object> s = c => imp.Rows.Count > 0 && imp.Columns.Contains(c) ? imp.Rows[0][c] : "";
                decimal iscr = i["Importo_Iscrizione"] == DBNull.Value ? 0 : Convert.ToDecimal(i["Importo_Iscrizione"]);
                decimal serv = i["Importo_Servizio_Campo"] == DBNull.Value ? 0 : Convert.ToDecimal(i["Importo_Servizio_Campo"]);
                _opX("insert into ricevuteiscrizioni (Anno, Progressivo, Societa, Indirizzo, CAP, Localita, Provincia, CFSocieta, Data, Cognome_Nome, Tessera, CF, Iscrizione, DataGara, Totale, ServizioCampo) " +
                    "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15)",
                    anno, numero, s("Nome1"), s("Indirizzo"), s("CAP"), s("Localita"), s("Provincia"), s("CodiceFiscale"), DateTime.Today,
                    i["Cognome_Nome"], i["Tessera"], cf.Rows.Count > 0 ? cf.Rows[0][0] : "", iscr, i["Data_Inizio"], iscr + serv, serv);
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
                int idgara = _opI(dati, "IdGara"), max = _opMaxComp();
                DataTable b = _opQ("select b.Squadra, b.Stato, bp.Posizione, bp.Progressivo from batterie b left join batterie_posizione bp on bp.idBatteria=b.ID " +
                    "where b.idgara=@p0 and b.giorno=1 and b.Serie='1' order by b.Squadra, bp.Posizione", idgara);
                foreach (int sq in b.Rows.Cast<DataRow>().Select(x => _opI(x["Squadra"])).Distinct())
                {
                    var righe = b.Rows.Cast<DataRow>().Where(x => _opI(x["Squadra"]) == sq).ToList();
                    if (_opI(righe[0]["Stato"]) == 1) continue;
                    var occupate = righe.Where(x => _opI(x["Progressivo"]) > 0).Select(x => _opI(x["Posizione"])).ToList();
                    for (int p = 1; p <= max; p++)
                        if (!occupate.Contains(p)) { squadra = sq; posizione = p; return true; }
                }
                squadra = b.Rows.Count == 0 ? 1 : b.Rows.Cast<DataRow>().Max(x => _opI(x["Squadra"])) + 1;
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
            return _opBatteriaScorrere(dati, ref messaggio, null, 0);
        }

        /// <summary>Come _02C01_AggiornaBatteriaScorrere per le iscrizioni on line: la squadra tira nel giorno e all'orario prenotati.</summary>
        public bool _02C01_AggiornaBatteriaScorrereIOL(DataTable dati, ref string messaggio, string orario, string giorno)
        {
            int gg;
            return _opBatteriaScorrere(dati, ref messaggio, orario, int.TryParse(giorno, out gg) ? gg : 0);
        }

        private bool _opBatteriaScorrere(DataTable dati, ref string messaggio, string orario, int giornoTiro)
        {
            messaggio = "";
            try
            {
                int idgara = _opI(dati, "IdGara"), sq = _opI(dati, "Squadra"), pos = _opI(dati, "Posizione"), progr = _opI(dati, "Progressivo");
                string rei = _opS(dati, "Reiscrizione", "0");
                int max = _opI(dati, "massimoCompBatteria", _opMaxComp());
                DataTable pr = _opQ("select * from programma where id=@p0", idgara);
                if (pr.Rows.Count == 0) { messaggio = "La gara non esiste"; return false; }
                if (sq < 1 || pos < 1 || pos > max) { messaggio = "Squadra o posizione non valida"; return false; }
                DataTable occ = _opQ("select bp.Progressivo, bp.reiscrizione, b.Stato from batterie b left join batterie_posizione bp on bp.idBatteria=b.ID and bp.Posizione=@p2 " +
                    "where b.idgara=@p0 and b.Squadra=@p1 and b.Serie='1' and b.giorno=1", idgara, sq, pos);
                if (occ.Rows.Count > 0 && _opI(occ.Rows[0]["Stato"]) == 1) { messaggio = "La squadra " + sq + " è chiusa"; return false; }
                if (occ.Rows.Count > 0 && _opI(occ.Rows[0]["Progressivo"]) > 0 &&
                    !(_opI(occ.Rows[0]["Progressivo"]) == progr && Convert.ToString(occ.Rows[0]["reiscrizione"]) == rei))
                { messaggio = "La posizione " + pos + " della squadra " + sq + " è già occupata"; return false; }

                int pettorale = (sq - 1) * max + pos;
                // libera il posto precedente del tiratore
                _opX("update batterie_posizione bp join batterie b on b.ID=bp.idBatteria set bp.Progressivo=0, bp.reiscrizione=0, bp.pettorale=0 " +
                    "where b.idgara=@p0 and bp.Progressivo=@p1 and bp.reiscrizione=@p2", idgara, progr, rei);
                DataTable giorni = _opQ("select Giorno, Numero_Serie from programma_giorni where IdProgramma=@p0 order by Giorno", idgara);
                DateTime inizio = pr.Rows[0]["Data_Inizio"] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(pr.Rows[0]["Data_Inizio"]);
                int serie = 0;
                foreach (DataRow g in giorni.Rows)
                    for (int s = 0; s < _opI(g["Numero_Serie"]); s++)
                    {
                        serie++;
                        int gg = giornoTiro > 0 ? giornoTiro : _opI(g["Giorno"]);
                        DataTable b = _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, sq, serie.ToString());
                        int idb = b.Rows.Count > 0 ? Convert.ToInt32(b.Rows[0][0]) :
                            _opX("insert into batterie (idgara, Anno, Gara, giorno, Campo, Batteria, Squadra, Serie, data, MaxComponenti, npiattelli, orario, Stato, flag_stato) " +
                                 "values (@p0,@p1,@p2,@p3,0,@p4,@p4,@p5,@p6,@p7,@p8,@p9,0,0)", idgara, pr.Rows[0]["Anno"], pr.Rows[0]["Gara"], gg, sq, serie.ToString(),
                                 inizio.AddDays(gg - 1), max, pr.Rows[0]["PiattelliSerie"], orario ?? "");
                        if (orario != null) _opX("update batterie set orario=@p0 where ID=@p1", orario, idb);
                        if (_opX("update batterie_posizione set Progressivo=@p0, reiscrizione=@p1, pettorale=@p2 where idBatteria=@p3 and Posizione=@p4", progr, rei, pettorale, idb, pos) == 0)
                            _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) values (@p0,@p1,@p2,@p3,@p4,0,0,'','')",
                                idb, pos, progr, rei, pettorale);
                    }
                _opImpegna(idgara, progr, rei, _opI(dati, "Giorno", 1), sq, pos, pettorale, "Q");
                return true;
            }
            catch (Exception ex)
            {
                messaggio = ex.Message;
                _99_ScriviErrore(glo.idgara, "UserController", "_02C01_AggiornaBatteriaScorrere", ex.Message);
                return false;
            }
        }

        /// <summary>Scrive squadra, posizione e pettorale del tiratore per il giorno (iscrizioni_giorni).</summary>
        private static void _opImpegna(int idgara, int progr, string rei, int giorno, int sq, int pos, int pettorale, string specifica)
        {
            DataTable i = _opQ("select id from iscrizioni where IdGara=@p0 and Progressivo=@p1 and Reiscrizione=@p2", idgara, progr, rei);
            if (i.Rows.Count == 0) return;
            if (_opX("update iscrizioni_giorni set N_Squadra=@p0, N_Posizione=@p1, Pettorale=@p2, Specifica=@p3 where idIscrizioni=@p4 and Giorno=@p5",
                    sq, pos, pettorale, specifica, i.Rows[0][0], giorno) == 0)
                _opX("insert into iscrizioni_giorni (idIscrizioni, Giorno, N_Squadra, N_Posizione, Pettorale, Specifica) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                    i.Rows[0][0], giorno, sq, pos, pettorale, specifica);
        }

        /// <summary>Chiude la squadra (batterie.Stato=1): le iscrizioni successive cercano posto nelle squadre seguenti.</summary>
        public bool _02C02_ChiudiSquadra(DataTable dati)
        {
            try
            {
                return _opX("update batterie set Stato=1 where idgara=@p0 and Squadra=@p1", _opI(dati, "IdGara"), _opI(dati, "Squadra")) > 0;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_02C02_ChiudiSquadra", ex.Message);
                return false;
            }
        }

        /// <summary>Toglie gli impegni inseriti a mano (iscrizioni.ImpegnoManuale=1); n = righe liberate.</summary>
        public bool _02C_EliminaImpegni(DataTable dati, ref int n)
        {
            try
            {
                int idgara = _opI(dati, "IdGara");
                n = _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                    "where i.IdGara=@p0 and i.ImpegnoManuale=1", idgara);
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
            gruppo = 0;
            ret = 1;
            try
            {
                DataTable t = _opQ("select g.Gruppo, g.Isc2Giorno, g.MatPom, c.* from iscrizioni i, gruppisquadre g, gruppisquadre_catqua c " +
                    "where i.IdGara=@p0 and i.Progressivo=@p1 and i.Reiscrizione=@p2 and g.idgara=i.IdGara and c.idgruppisquadre=g.id order by g.Gruppo", idgara, progr, reiscr ?? "0");
                DataTable i = _opQ("select Categoria, Qualifica from iscrizioni where IdGara=@p0 and Progressivo=@p1 and Reiscrizione=@p2", idgara, progr, reiscr ?? "0");
                if (i.Rows.Count == 0) return;
                foreach (DataRow r in t.Rows)
                {
                    int k = t.Columns.IndexOf("idgruppisquadre");
                    if (Convert.ToString(r[k + 1]) != Convert.ToString(i.Rows[0][0]) || Convert.ToString(r[k + 2]) != Convert.ToString(i.Rows[0][1])) continue;
                    if ((giornoIsc == "0" || giornoIsc == "1") && Convert.ToString(r["Isc2Giorno"]) != giornoIsc) continue;
                    if ((matPom == "M" || matPom == "P") && Convert.ToString(r["MatPom"]) != matPom) continue;
                    gruppo = _opI(r["Gruppo"]);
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
