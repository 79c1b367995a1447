using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace GestGareC_Controller
{
    /// <summary>Composizione squadre: gruppi, impegni manuali, sorteggio e ordine di tiro.</summary>
    public partial class UserController
    {
        private static readonly Random _opCaso = new Random();

        // ---------------------------------------------------------------- gruppi squadre

        /// <summary>
        /// Modo 1: in dtScopo (terza tabella) le categoria/qualifica di tutti i gruppi con il loro Gruppo.
        /// Modo 0: il gruppo indicato: testata, squadre per numero di componenti (Comp, Numero),
        /// categorie/qualifiche, serie per giorno (N_Serie); n = tiratori già impegnati nelle squadre.
        /// </summary>
        public bool _03C01_LeggiGruppoSquadre(DataTable p, ref DataTable testata, ref DataTable squadre, ref DataTable dtScopo, ref DataTable serie, ref int n)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), gruppo = _opI(p, "Gruppo");
                bool tutti = _opI(p, "Modo") == 1;
                DataTable cq = _opQ("select g.Gruppo, c.* from gruppisquadre g, gruppisquadre_catqua c where c.idgruppisquadre=g.id and g.idgara=@p0" +
                    (tutti ? "" : " and g.gruppo=@p1") + " order by g.Gruppo", idgara, gruppo);
                dtScopo = new DataTable();
                dtScopo.Columns.Add("Categoria"); dtScopo.Columns.Add("Qualifica"); dtScopo.Columns.Add("Gruppo", typeof(int));
                foreach (DataRow r in cq.Rows) dtScopo.Rows.Add(r[2], r[3], r[0]);
                if (tutti) { n = dtScopo.Rows.Count; return true; }

                testata = _opQ("select Descrizione, Squadra_Iniziale, Pettorale_Iniziale, MatPom, Isc2Giorno, id from gruppisquadre where idgara=@p0 and gruppo=@p1", idgara, gruppo);
                int idgs = testata.Rows.Count > 0 ? Convert.ToInt32(testata.Rows[0]["id"]) : 0;
                DataTable dett = _opQ("select N_Componenti, N_SQUADRE from gruppisquadre_dett where IDGRUPPISQUADRE=@p0", idgs);
                squadre = new DataTable();
                squadre.Columns.Add("Comp", typeof(int)); squadre.Columns.Add("Numero", typeof(int));
                n = 0;
                for (int c = _opMaxComp(); c >= 1; c--)
                {
                    int num = dett.Rows.Cast<DataRow>().Where(r => _opI(r[0]) == c).Sum(r => _opI(r[1]));
                    squadre.Rows.Add(c, num);
                    n += c * num;
                }
                DataTable gg = _opQ("select * from gruppisquadre_giorni where idgruppisquadre=@p0", idgs);
                serie = new DataTable();
                serie.Columns.Add("Giorno", typeof(int)); serie.Columns.Add("N_Serie", typeof(int));
                foreach (DataRow r in gg.Rows.Cast<DataRow>().OrderBy(r => _opI(r[1]))) serie.Rows.Add(_opI(r[1]), _opI(r[2]));
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C01_LeggiGruppoSquadre", ex.Message);
                return false;
            }
        }

        /// <summary>Squadra e pettorale da cui parte il gruppo: dopo le squadre dei gruppi precedenti (999 = dopo tutti).</summary>
        public bool _03C11_CalcolaInizioGruppo(int idProgramma, int gruppo, ref int squadra, ref int pettorale)
        {
            try
            {
                DataTable t = _opQ("select max(g.squadra_iniziale + (select ifnull(sum(d.N_SQUADRE),0) from gruppisquadre_dett d where d.IDGRUPPISQUADRE=g.id)) " +
                    "from gruppisquadre g where g.idgara=@p0 and g.gruppo<@p1", idProgramma, gruppo);
                squadra = Math.Max(1, _opI(t.Rows[0][0]));
                pettorale = (squadra - 1) * _opMaxComp() + 1;
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C11_CalcolaInizioGruppo", ex.Message);
                return false;
            }
        }

        /// <summary>Elimina il gruppo squadre con squadre, categorie e serie.</summary>
        public bool _03C12_EliminaGruppoSquadre(DataTable p)
        {
            try
            {
                DataTable g = _opQ("select id from gruppisquadre where idgara=@p0 and gruppo=@p1", _opI(p, "IdGara"), _opI(p, "Gruppo"));
                foreach (DataRow r in g.Rows)
                {
                    foreach (string t in new[] { "gruppisquadre_dett where IDGRUPPISQUADRE", "gruppisquadre_catqua where idgruppisquadre", "gruppisquadre_giorni where idgruppisquadre", "gruppisquadre where id" })
                        _opX("delete from " + t + "=@p0", r[0]);
                }
                return g.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C12_EliminaGruppoSquadre", ex.Message);
                return false;
            }
        }

        /// <summary>Scrive (sostituendolo) il gruppo squadre: testata, squadre (Comp, Numero), categorie (Cat, Qua) e serie per giorno.</summary>
        public bool _03C24_ScriviGruppoSquadre(DataTable testata, DataTable squadre, DataTable cat, DataTable serie)
        {
            try
            {
                _03C12_EliminaGruppoSquadre(testata);
                int id = _opX("insert into gruppisquadre (idgara, anno, gara, gruppo, descrizione, squadra_iniziale, pettorale_iniziale, Isc2Giorno, MatPom) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)",
                    _opI(testata, "IdGara"), _opI(testata, "Anno"), _opI(testata, "Gara"), _opI(testata, "Gruppo"), _opS(testata, "Descrizione"),
                    _opI(testata, "Squadra_Iniziale", 1), _opI(testata, "Pettorale_Iniziale", 1), _opI(testata, "Isc2Giorno"), _opS(testata, "MatPom"));
                foreach (DataRow r in squadre.Rows)
                    if (_opI(r[1]) > 0) _opX("insert into gruppisquadre_dett (IDGRUPPISQUADRE, N_Componenti, N_SQUADRE) values (@p0,@p1,@p2)", id, _opI(r[0]), _opI(r[1]));
                if (cat != null && cat.Columns.Contains("Cat"))
                    foreach (DataRow r in cat.Rows) _opX("insert into gruppisquadre_catqua values (@p0,@p1,@p2)", id, Convert.ToString(r["Cat"]), Convert.ToString(r["Qua"]));
                if (serie != null && serie.Rows.Count > 0)
                    for (int g = 0; g < serie.Columns.Count; g++) _opX("insert into gruppisquadre_giorni values (@p0,@p1,@p2)", id, g + 1, _opI(serie.Rows[0][g]));
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C24_ScriviGruppoSquadre", ex.Message);
                return false;
            }
        }

        /// <summary>Impegno manuale della squadra per il giorno: ogni riga mette il tiratore nella posizione, progressivo 0 libera la posizione.</summary>
        public bool _03C_ScriviImpegno(DataTable t1, DataTable t2)
        {
            try
            {
                int idgara = _opI(t1, "IdGara"), giorno = _opI(t1, "Giorno"), sq = _opI(t1, "Squadra");
                string spec = _opS(t1, "Specifica", "Q");
                foreach (DataRow r in t2.Rows)
                {
                    int pos = _opI(r["Posizione"]), progr = _opI(r["Progressivo"]);
                    _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                        "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra=@p2 and g.N_Posizione=@p3", idgara, giorno, sq, pos);
                    if (progr <= 0) continue;
                    string rei = Convert.ToString(r["Reiscrizione"]);
                    _opImpegna(idgara, progr, rei, giorno, sq, pos, _opI(r["Pettorale"]), spec);
                    _opX("update iscrizioni set ImpegnoManuale=1 where IdGara=@p0 and Progressivo=@p1 and Reiscrizione=@p2", idgara, progr, rei);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C_ScriviImpegno", ex.Message);
                return false;
            }
        }

        // ---------------------------------------------------------------- sorteggio

        /// <summary>Sorteggio casuale dei tiratori del gruppo nelle sue squadre per il giorno; ret=1 se non c'è posto per tutti.</summary>
        public bool _03C31_SorteggioCasuale(DataTable p, ref int ret)
        {
            return _opSorteggio(p, ref ret, 0);
        }

        /// <summary>Sorteggio con squadre prefissate: i compagni di squadra (iscrizioni.Squadra) restano nella stessa squadra.</summary>
        public bool _03C34_SorteggioSquadrePrefissate(DataTable p, ref int ret)
        {
            return _opSorteggio(p, ref ret, 1);
        }

        /// <summary>Sorteggio mixed team: le coppie (stessa iscrizioni.Squadra, uomo e donna) tirano vicine nella stessa squadra.</summary>
        public bool _03C35_SorteggioMixedTeam(DataTable p, ref int ret)
        {
            return _opSorteggio(p, ref ret, 2);
        }

        private bool _opSorteggio(DataTable p, ref int ret, int modo)
        {
            ret = 1;
            try
            {
                int idgara = _opI(p, "IdGara"), gruppo = _opI(p, "Gruppo"), giorno = _opI(p, "GiornoSorteggio", 1);
                int comp = _opI(p, "ComponentiBatteria", _opMaxComp());
                DataTable g = _opQ("select * from gruppisquadre where idgara=@p0 and gruppo=@p1", idgara, gruppo);
                if (g.Rows.Count == 0) return false;
                int idgs = Convert.ToInt32(g.Rows[0]["id"]), sq = _opI(g.Rows[0]["squadra_iniziale"]);
                // posti delle squadre del gruppo, le squadre più numerose per prime
                var posti = new List<int[]>();
                foreach (DataRow d in _opQ("select N_Componenti, N_SQUADRE from gruppisquadre_dett where IDGRUPPISQUADRE=@p0 order by N_Componenti desc", idgs).Rows)
                    for (int k = 0; k < _opI(d[1]); k++, sq++) posti.Add(new[] { sq, _opI(d[0]) });

                string sql = "select i.id, i.Progressivo, i.Reiscrizione, i.Squadra, i.Sesso, g.N_Squadra, g.N_Posizione, i.ImpegnoManuale from iscrizioni i " +
                    "join iscrizioni_giorni g on g.idIscrizioni=i.id and g.Giorno=@p1 where i.IdGara=@p0 and exists (select 1 from gruppisquadre_catqua c where c.idgruppisquadre=@p2 " +
                    "and i.Categoria=c." + _opColonna("gruppisquadre_catqua", 1) + " and ifnull(i.Qualifica,'')=ifnull(c." + _opColonna("gruppisquadre_catqua", 2) + ",''))";
                if (_opS(p, "GaraIsc2g") == "True") sql += " and i.GiornoIsc=" + _opI(p, "Isc2G");
                if (_opS(p, "GaraMatPom") == "True") sql += _opS(p, "MatPom") == "P" ? " and i.MatPom='P'" : " and ifnull(i.MatPom,'')<>'P'";
                DataTable tir = _opQ(sql, idgara, giorno, idgs);
                // gli impegni manuali restano dove sono
                var presi = new HashSet<string>(tir.Rows.Cast<DataRow>().Where(r => _opI(r["ImpegnoManuale"]) == 1 && _opI(r["N_Squadra"]) > 0)
                    .Select(r => _opI(r["N_Squadra"]) + "-" + _opI(r["N_Posizione"])));
                var liberi = tir.Rows.Cast<DataRow>().Where(r => !(_opI(r["ImpegnoManuale"]) == 1 && _opI(r["N_Squadra"]) > 0)).ToList();

                // unità da sorteggiare: il singolo tiratore, o i compagni della stessa squadra
                var unita = liberi.GroupBy(r => modo == 0 || Convert.ToString(r["Squadra"]).Trim() == "" ? "#" + r["id"] : Convert.ToString(r["Squadra"]).Trim())
                    .Select(u => modo == 2 ? u.OrderBy(r => Convert.ToString(r["Sesso"]) == "F" ? 1 : 0).ToList() : u.OrderBy(r => _opCaso.Next()).ToList())
                    .OrderBy(u => _opCaso.Next()).ToList();
                if (modo > 0) unita = unita.OrderByDescending(u => u.Count).ToList();

                var liberiSquadra = posti.ToDictionary(s => s[0], s => Enumerable.Range(1, s[1]).Where(x => !presi.Contains(s[0] + "-" + x)).ToList());
                var assegna = new List<Tuple<DataRow, int, int>>();
                foreach (var u in unita)
                {
                    var s = posti.Select(x => x[0]).FirstOrDefault(x => liberiSquadra[x].Count >= u.Count);
                    if (s == 0) return false;
                    foreach (DataRow r in u) { assegna.Add(Tuple.Create(r, s, liberiSquadra[s][0])); liberiSquadra[s].RemoveAt(0); }
                }
                _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                    "where g.Giorno=@p0 and i.id in (" + string.Join(",", liberi.Select(r => Convert.ToInt32(r["id"])).DefaultIfEmpty(0)) + ")", giorno);
                foreach (var a in assegna)
                    _opX("update iscrizioni_giorni set N_Squadra=@p0, N_Posizione=@p1, Pettorale=@p2, Specifica='Q' where idIscrizioni=@p3 and Giorno=@p4",
                        a.Item2, a.Item3, (a.Item2 - 1) * comp + a.Item3, a.Item1["id"], giorno);
                ret = 0;
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C3_Sorteggio", ex.Message);
                return false;
            }
        }

        /// <summary>Nome della colonna in posizione indice della tabella (per le tabelle scritte a posizione).</summary>
        private static string _opColonna(string tabella, int indice)
        {
            return "`" + _opQ("select * from " + tabella + " limit 0").Columns[indice].ColumnName + "`";
        }

        /// <summary>
        /// Giorno successivo con le squadre del giorno precedente: la posizione i+1 va al tiratore che
        /// era in posizione ord[i]; il pettorale resta quello del tiratore. ret=1 se il giorno precedente non ha squadre.
        /// </summary>
        public bool _03C33_SorteggioModificaSequenza(DataTable p, int[] ord, ref int ret)
        {
            ret = 1;
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "GiornoSorteggio");
                DataTable prec = _opQ("select g.idIscrizioni, g.N_Squadra, g.N_Posizione, g.Pettorale from iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni " +
                    "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0", idgara, giorno - 1);
                if (prec.Rows.Count == 0) return false;
                foreach (DataRow r in prec.Rows)
                {
                    int nuova = Array.IndexOf(ord, _opI(r["N_Posizione"])) + 1;
                    if (nuova == 0) nuova = _opI(r["N_Posizione"]);
                    if (_opX("update iscrizioni_giorni set N_Squadra=@p0, N_Posizione=@p1, Pettorale=@p2, Specifica='Q' where idIscrizioni=@p3 and Giorno=@p4",
                            r["N_Squadra"], nuova, r["Pettorale"], r["idIscrizioni"], giorno) == 0)
                        _opX("insert into iscrizioni_giorni (idIscrizioni, Giorno, N_Squadra, N_Posizione, Pettorale, Specifica) values (@p0,@p1,@p2,@p3,@p4,'Q')",
                            r["idIscrizioni"], giorno, r["N_Squadra"], nuova, r["Pettorale"]);
                }
                ret = 0;
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C33_SorteggioModificaSequenza", ex.Message);
                return false;
            }
        }

        /// <summary>Annulla il sorteggio del giorno (esclusi gli impegni manuali); codice = tiratori liberati.</summary>
        public bool _03C36_EliminaSorteggio(DataTable p, ref int codice)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "GiornoSorteggio");
                codice = _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                    "where i.IdGara=@p0 and g.Giorno=@p1 and ifnull(i.ImpegnoManuale,0)=0", idgara, giorno);
                _opX("update tracking set SORTEGGIO=0 where IDGARA=@p0 and GIORNO=@p1", idgara, giorno);
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C36_EliminaSorteggio", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Griglia del sorteggio del giorno: [0] riferimento del gruppo ("G." + giorno d'iscrizione + M/P, "Team" per squadre prefissate),
        /// Squadra, poi una colonna per posizione con il tiratore.
        /// </summary>
        public DataTable _03C71_LeggiSorteggio(int idgara, int giorno, bool prefissate, bool matPom)
        {
            try
            {
                int max = _opMaxComp();
                DataTable pr = _opQ("select Isc_2Giorno from programma where id=@p0", idgara);
                bool isc2 = pr.Rows.Count > 0 && Convert.ToString(pr.Rows[0][0]) == "S";
                DataTable t = _opQ("select g.N_Squadra, g.N_Posizione, g.Pettorale, i.Cognome_Nome, i.GiornoIsc, i.MatPom from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id " +
                    "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0 order by g.N_Squadra, g.N_Posizione", idgara, giorno);
                DataTable dt = new DataTable();
                dt.Columns.Add("Rif"); dt.Columns.Add("Squadra", typeof(int));
                for (int i = 1; i <= max; i++) dt.Columns.Add(i.ToString());
                foreach (var sq in t.Rows.Cast<DataRow>().GroupBy(r => _opI(r["N_Squadra"])))
                {
                    DataRow r0 = sq.First();
                    DataRow nr = dt.NewRow();
                    nr[0] = prefissate ? "Team" : "G." + (isc2 ? (_opI(r0["GiornoIsc"]) + 1).ToString() : "") + (matPom ? (Convert.ToString(r0["MatPom"]) == "P" ? "P" : "M") : "");
                    nr[1] = sq.Key;
                    foreach (DataRow r in sq)
                        if (_opI(r["N_Posizione"]) >= 1 && _opI(r["N_Posizione"]) <= max) nr[1 + _opI(r["N_Posizione"])] = r["Pettorale"] + " " + r["Cognome_Nome"];
                    dt.Rows.Add(nr);
                }
                return dt;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C71_LeggiSorteggio", ex.Message);
                return null;
            }
        }

        /// <summary>Prepara apposorteggio per la stampa "visualsort": per ogni squadra della griglia una riga d'intestazione e una per posizione.</summary>
        public void _03C72_StampaSorteggio(int anno, int gara, int giorno, bool prefissate, DataTable dt)
        {
            try
            {
                _opX("delete from apposorteggio");
                DataTable t = _opQ("select g.N_Squadra, g.N_Posizione, i.Cognome_Nome, i.Nazione, i.Categoria, i.Qualifica, i.Tessera, i.Squadra from iscrizioni i " +
                    "join iscrizioni_giorni g on g.idIscrizioni=i.id where i.Anno=@p0 and i.Gara=@p1 and g.Giorno=@p2 and g.N_Squadra>0 order by g.N_Squadra, g.N_Posizione", anno, gara, giorno);
                foreach (DataRow s in dt.Rows)
                {
                    int sq = _opI(s["Squadra"]);
                    var righe = t.Rows.Cast<DataRow>().Where(r => _opI(r["N_Squadra"]) == sq).ToList();
                    _opX("insert into apposorteggio (ANNO, GARA, NSORTEGGIO, POS, TIRATORE, CAT, QUA, TESSERA) values (@p0,@p1,@p2,'',@p3,'','','')",
                        anno, gara, giorno, "Squadra " + sq + (prefissate && righe.Count > 0 ? " - " + righe[0]["Squadra"] : ""));
                    foreach (DataRow r in righe)
                        _opX("insert into apposorteggio (ANNO, GARA, NSORTEGGIO, POS, TIRATORE, CAT, QUA, TESSERA) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)",
                            anno, gara, giorno, r["N_Posizione"].ToString(), r["Cognome_Nome"] + " " + r["Nazione"], r["Categoria"], r["Qualifica"], r["Tessera"]);
                }
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C72_StampaSorteggio", ex.Message);
            }
        }

        // ---------------------------------------------------------------- ordine di tiro

        /// <summary>Campi della gara in ordine di sequenza (Campo fisico).</summary>
        private static List<int> _opCampi(int idgara, int nCampi)
        {
            var c = _opQ("select Campo from programma_campi where idprogramma=@p0 order by Sequenza", idgara).Rows.Cast<DataRow>().Select(r => _opI(r[0])).ToList();
            while (c.Count < nCampi) c.Add(c.Count + 1);
            return nCampi > 0 ? c.Take(nCampi).ToList() : c;
        }

        private static string _opMP(DataTable p)
        {
            string mp = _opS(p, "MP", _opS(p, "MatPom", "N"));
            return mp == "M" || mp == "P" ? mp : "N";
        }

        /// <summary>Scrive l'ordine di tiro (ordinetiro, ordinetiro_squadre) e lo restituisce come griglia Orario + una colonna per campo.</summary>
        private static DataTable _opScriviSequenza(DataTable p, List<int[]> celle, ref int id)
        {
            int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno");
            string mp = _opMP(p);
            foreach (DataRow r in _opQ("select ID from ordinetiro where IdGara=@p0 and Giorno=@p1 and MATPOM=@p2", idgara, giorno, mp).Rows)
                _opX("delete from ordinetiro_squadre where IDORDINETIRO=@p0", r[0]);
            _opX("delete from ordinetiro where IdGara=@p0 and Giorno=@p1 and MATPOM=@p2", idgara, giorno, mp);
            id = _opI(_opQ("select ifnull(max(ID),0)+1 from ordinetiro").Rows[0][0]);
            _opX("insert into ordinetiro (ID, IdGara, Giorno, MATPOM, Ora_Inizio) values (@p0,@p1,@p2,@p3,@p4)", id, idgara, giorno, mp, _opS(p, "OraInizio"));
            foreach (int[] c in celle) _opX("insert into ordinetiro_squadre (IDORDINETIRO, CAMPO, PROGRESSIVO, SQUADRA) values (@p0,@p1,@p2,@p3)", id, c[1], c[0], c[2]);

            int nCampi = Math.Max(1, _opI(p, "N_Campi"));
            var campi = _opCampi(idgara, nCampi);
            DataTable dt = new DataTable();
            dt.Columns.Add("Orario");
            foreach (int c in campi) dt.Columns.Add("C: " + c);
            DateTime ora;
            bool okOra = DateTime.TryParse(_opS(p, "OraInizio"), CultureInfo.InvariantCulture, DateTimeStyles.None, out ora);
            int righe = celle.Count == 0 ? 0 : celle.Max(c => c[0]);
            for (int r = 1; r <= righe; r++)
            {
                DataRow nr = dt.NewRow();
                nr[0] = okOra ? ora.ToString("HH:mm") : "";
                ora = ora.AddMinutes(r == 1 ? _opI(p, "DurataPrima", _opI(p, "Durata")) : _opI(p, "Durata"));
                foreach (int[] c in celle.Where(c => c[0] == r)) nr[c[1]] = c[2].ToString();
                dt.Rows.Add(nr);
            }
            return dt;
        }

        /// <summary>Sequenza automatica: le squadre sorteggiate del giorno, dalla squadra di partenza, distribuite sui campi riga per riga.</summary>
        public bool _03C22_SequenzaAutomatica(DataTable p, ref DataTable griglia, ref int id)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno"), nCampi = Math.Max(1, _opI(p, "N_Campi")), part = _opI(p, "SquadraPartenza");
                string sql = "select distinct g.N_Squadra from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0";
                string mp = _opMP(p), i2 = _opS(p, "Isc2G", _opS(p, "Isc2g"));
                if (mp == "P") sql += " and i.MatPom='P'";
                if (mp == "M") sql += " and ifnull(i.MatPom,'')<>'P'";
                if (i2 == "0" || i2 == "1") sql += " and i.GiornoIsc=" + i2;
                var sq = _opQ(sql + " order by g.N_Squadra", idgara, giorno).Rows.Cast<DataRow>().Select(r => _opI(r[0])).ToList();
                sq = sq.Where(s => s >= part).Concat(sq.Where(s => s < part)).ToList();
                var celle = sq.Select((s, k) => new[] { k / nCampi + 1, k % nCampi + 1, s }).ToList();
                griglia = _opScriviSequenza(p, celle, ref id);
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C22_SequenzaAutomatica", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Giorno successivo: l'ordine del giorno precedente con ogni squadra spostata al campo seguente
        /// e le righe riprese dalla squadra di partenza; messaggio se il giorno precedente non ha ordine di tiro.
        /// </summary>
        public bool _03C23_InvCampo(DataTable p, ref DataTable griglia, ref int id, ref string messaggio)
        {
            messaggio = "";
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno"), nCampi = Math.Max(1, _opI(p, "N_Campi")), part = _opI(p, "SquadraPartenza");
                DataTable prec = _opQ("select s.PROGRESSIVO, s.CAMPO, s.SQUADRA from ordinetiro o, ordinetiro_squadre s where s.IDORDINETIRO=o.ID and o.IdGara=@p0 and o.Giorno=@p1 and o.MATPOM=@p2 order by s.PROGRESSIVO, s.CAMPO",
                    idgara, giorno - 1, _opMP(p));
                if (prec.Rows.Count == 0) { messaggio = "Ordine di tiro del giorno " + (giorno - 1) + " non presente"; return false; }
                var celle = prec.Rows.Cast<DataRow>().Select(r => new[] { _opI(r[0]), _opI(r[1]) % nCampi + 1, _opI(r[2]) }).ToList();
                int righe = celle.Max(c => c[0]);
                int inizio = celle.Where(c => c[2] == part).Select(c => c[0]).DefaultIfEmpty(1).First();
                foreach (int[] c in celle) c[0] = (c[0] - inizio + righe) % righe + 1;
                griglia = _opScriviSequenza(p, celle, ref id);
                return true;
            }
            catch (Exception ex)
            {
                messaggio = ex.Message;
                _99_ScriviErrore(glo.idgara, "UserController", "_03C23_InvCampo", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Dalla sequenza (righe di squadre per campo) l'ordine di tiro di tutte le serie del giorno: a ogni serie la squadra
        /// passa al campo seguente. PrimaPerSerie "S": prima tutte le squadre la serie 1, poi la 2...; altrimenti ogni riga di
        /// squadre tira le sue serie di seguito. Celle "squadra - serie"; otiRiga riceve gli orari.
        /// </summary>
        public bool _03C41_PreparaOrdTir(DataTable p, DataTable sequenza, ref string[] otiRiga, ref DataTable griglia)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno"), nCampi = Math.Max(1, sequenza.Columns.Count - 1);
                DataTable gg = _opQ("select Giorno, Numero_Serie from programma_giorni where IdProgramma=@p0 order by Giorno", idgara);
                int serie1 = 1 + gg.Rows.Cast<DataRow>().Where(r => _opI(r[0]) < giorno).Sum(r => _opI(r[1]));
                int nSerie = gg.Rows.Cast<DataRow>().Where(r => _opI(r[0]) == giorno).Sum(r => _opI(r[1]));
                var righe = sequenza.Rows.Cast<DataRow>().Where(r => Enumerable.Range(1, nCampi).Any(c => _opI(r[c]) > 0)).ToList();
                griglia = new DataTable();
                griglia.Columns.Add("Orario");
                for (int c = 1; c <= nCampi; c++) griglia.Columns.Add(sequenza.Columns[c].ColumnName);
                var ordine = _opS(p, "PrimaPerSerie") == "S"
                    ? Enumerable.Range(0, nSerie).SelectMany(j => righe.Select(r => Tuple.Create(r, j)))
                    : righe.SelectMany(r => Enumerable.Range(0, nSerie).Select(j => Tuple.Create(r, j)));
                DateTime ora = _opV(p, "OraInizio") is DateTime ? (DateTime)_opV(p, "OraInizio") : DateTime.Today.AddHours(9);
                int k = 0;
                foreach (var t in ordine)
                {
                    DataRow nr = griglia.NewRow();
                    nr[0] = ora.ToString("HH:mm");
                    for (int c = 0; c < nCampi; c++)
                    {
                        int s = _opI(t.Item1[1 + ((c - t.Item2) % nCampi + nCampi) % nCampi]);
                        if (s > 0) nr[c + 1] = s + " - " + (serie1 + t.Item2);
                    }
                    if (otiRiga != null && k < otiRiga.Length) otiRiga[k] = nr[0].ToString();
                    ora = ora.AddMinutes(k++ == 0 ? _opI(p, "DurataPrima", _opI(p, "Durata")) : _opI(p, "Durata"));
                    griglia.Rows.Add(nr);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C41_PreparaOrdTir", ex.Message);
                return false;
            }
        }

        /// <summary>Crea (o sposta, se esiste) la batteria della squadra per la serie del giorno e vi mette i tiratori impegnati.</summary>
        private static void _opScriviBatteria(int idgara, int giorno, int indiceCampo, int squadra, string serie, string orario, ref int batteria)
        {
            DataTable pr = _opQ("select * from programma where id=@p0", idgara);
            int fisico = _opCampi(idgara, indiceCampo)[indiceCampo - 1];
            DateTime data = pr.Rows[0]["Data_Inizio"] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(pr.Rows[0]["Data_Inizio"]).AddDays(giorno - 1);
            DataTable e = _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadra, serie);
            batteria++;
            if (e.Rows.Count > 0)
            {
                _opX("update batterie set giorno=@p0, Campo=@p1, CampoFisico=@p2, Batteria=@p3, orario=@p4, data=@p5 where ID=@p6", giorno, indiceCampo, fisico, batteria, orario, data, e.Rows[0][0]);
                return;
            }
            int idb = _opX("insert into batterie (idgara, Anno, Gara, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, MaxComponenti, npiattelli, Stato, flag_stato) " +
                "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,0,0)", idgara, pr.Rows[0]["Anno"], pr.Rows[0]["Gara"], giorno, indiceCampo, fisico,
                batteria, squadra, serie, orario, data, _opMaxComp(), pr.Rows[0]["PiattelliSerie"]);
            _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) " +
                "select @p0, g.N_Posizione, i.Progressivo, i.Reiscrizione, g.Pettorale, 0, 0, '', '' from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id " +
                "where i.IdGara=@p1 and g.Giorno=@p2 and g.N_Squadra=@p3 order by g.N_Posizione", idb, idgara, giorno, squadra);
        }

        /// <summary>Memorizza l'ordine di tiro della griglia (celle "squadra - serie") nelle batterie del giorno.</summary>
        public bool _03C45_ScriviOrdTir(DataTable p, DataTable griglia)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno"), batteria = 0;
                foreach (DataRow r in griglia.Rows)
                    for (int c = 1; c < griglia.Columns.Count; c++)
                    {
                        string[] v = Convert.ToString(r[c]).Split('-');
                        if (_opI(v[0].Trim()) <= 0) continue;
                        _opScriviBatteria(idgara, giorno, c, _opI(v[0].Trim()), v.Length > 1 ? v[1].Trim() : _opS(p, "SerieIniz", "1"), Convert.ToString(r[0]), ref batteria);
                    }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C45_ScriviOrdTir", ex.Message);
                return false;
            }
        }

        /// <summary>Ordine di tiro modificato a mano: righe Tipo 1 (Orario, Squadra n, Serie n per campo) e Tipo 2 (commenti).</summary>
        public bool _03C61_ScriviOtiMan(DataTable p, DataTable righe)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno"), nCampi = _opI(p, "N_Campi"), batteria = 0;
                _opX("delete from batteriecommento where IDGARA=@p0 and Giorno=@p1", idgara, giorno);
                foreach (DataRow r in righe.Select("", "Orario"))
                {
                    string orario = Convert.ToString(r["Orario"]);
                    if (_opI(r["Tipo"]) == 2)
                    {
                        _opX("insert into batteriecommento (anno, gara, Giorno, IDGARA, orario, Riga) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                            _opI(p, "Anno"), _opI(p, "Gara"), giorno, idgara, orario, Convert.ToString(r["Commento"]));
                        continue;
                    }
                    for (int c = 1; c <= nCampi; c++)
                        if (righe.Columns.Contains("Squadra" + c) && _opI(r["Squadra" + c]) > 0)
                            _opScriviBatteria(idgara, giorno, c, _opI(r["Squadra" + c]), Convert.ToString(r["Serie" + c]).Trim(), orario, ref batteria);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C61_ScriviOtiMan", ex.Message);
                return false;
            }
        }

        /// <summary>Elimina l'ordine di tiro del giorno: batterie delle serie (con posizioni) e sequenza; n = batterie eliminate.</summary>
        public bool _03C_EliminaOrdineDiTiro(DataTable p, ref int n)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), giorno = _opI(p, "Giorno");
                // solo le serie di qualificazione: finali e spareggi del giorno restano
                _opX("delete bp from batterie_posizione bp join batterie b on b.ID=bp.idBatteria where b.idgara=@p0 and b.giorno=@p1 and b.Serie regexp '^[0-9]+$'", idgara, giorno);
                n = _opX("delete from batterie where idgara=@p0 and giorno=@p1 and Serie regexp '^[0-9]+$'", idgara, giorno);
                foreach (DataRow r in _opQ("select ID from ordinetiro where IdGara=@p0 and Giorno=@p1", idgara, giorno).Rows)
                    _opX("delete from ordinetiro_squadre where IDORDINETIRO=@p0", r[0]);
                _opX("delete from ordinetiro where IdGara=@p0 and Giorno=@p1", idgara, giorno);
                _opX("update tracking set ORDINE_TIRO=0 where IDGARA=@p0 and GIORNO=@p1", idgara, giorno);
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C_EliminaOrdineDiTiro", ex.Message);
                return false;
            }
        }
    }
}
