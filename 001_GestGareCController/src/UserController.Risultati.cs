using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GestGareC_Controller
{
    /// <summary>Risultati, finali ISSF, statini, elenchi e centraline.</summary>
    public partial class UserController
    {
        // ---------------------------------------------------------------- squadre e risultati

        /// <summary>
        /// Crea la batteria della squadra per la serie (riga 0: IdGara, Anno, Gara, Gruppo, Campo, Giorno, Squadra, Serie, Orario,
        /// Descrizione, DataBatteria, NComponenti; righe: Progressivo, Reiscrizione nelle posizioni 1..n).
        /// Squadra 0 = nuova squadra; restituisce squadra e numero di batteria del campo.
        /// </summary>
        public bool _06C011_CreaSquadra(DataTable r, ref int squadra, ref int batteria)
        {
            try
            {
                // Campo = campo fisico (campoInt); in batterie.Campo va la sua sequenza tra i campi della gara
                int idgara = _opI(r, "IdGara"), giorno = _opI(r, "Giorno", 1), fisico = _opI(r, "Campo");
                DataTable pr = _opQ("select * from programma where id=@p0", idgara);
                if (pr.Rows.Count == 0) return false;
                squadra = _opI(r, "Squadra");
                if (squadra == 0)
                    squadra = 1 + Math.Max(_opI(_opQ("select max(Squadra) from batterie where idgara=@p0", idgara).Rows[0][0]),
                        _opI(_opQ("select max(g.N_Squadra) from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id where i.IdGara=@p0", idgara).Rows[0][0]));
                DataTable seq = _opQ("select Sequenza from programma_campi where idprogramma=@p0 and Campo=@p1", idgara, fisico);
                int campo = seq.Rows.Count > 0 ? _opI(seq.Rows[0][0]) : fisico;
                batteria = 1 + _opI(_opQ("select max(Batteria) from batterie where idgara=@p0 and giorno=@p1 and CampoFisico=@p2", idgara, giorno, fisico).Rows[0][0]);
                DateTime data;
                if (!DateTime.TryParse(_opS(r, "DataBatteria"), out data)) data = DateTime.Today;
                int idb = _opX("insert into batterie (idgara, Anno, Gara, GRUPPO, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, Descrizione, MaxComponenti, npiattelli, Stato, flag_stato) " +
                    "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,0,0)", idgara, pr.Rows[0]["Anno"], pr.Rows[0]["Gara"], _opI(r, "Gruppo"), giorno,
                    campo, fisico, batteria, squadra, _opS(r, "Serie"), _opS(r, "Orario"), data, _opS(r, "Descrizione"), _opI(r, "NComponenti", r.Rows.Count), pr.Rows[0]["PiattelliSerie"]);
                for (int i = 0; i < r.Rows.Count; i++)
                    if (_opI(r, "Progressivo", 0, i) > 0)
                        _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) values (@p0,@p1,@p2,@p3,@p1,0,0,'','')",
                            idb, i + 1, _opI(r, "Progressivo", 0, i), _opS(r, "Reiscrizione", "0", i));
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C011_CreaSquadra", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scrive i risultati della squadra per la serie (riga 0: IdGara, Anno, Gara, Campo, Giorno, Squadra, Serie...; per riga:
        /// Progressivo, Reiscrizione, Posizione, Pettorale, Buoni, Zeri, Piattelli, Piattelli2). La batteria manca? la crea.
        /// Segna la batteria completa.
        /// </summary>
        public bool _06C012_ScriviRisultati(DataTable r)
        {
            try
            {
                int idgara = _opI(r, "IdGara"), sq = _opI(r, "Squadra");
                string serie = _opS(r, "Serie");
                DataTable b = _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, sq, serie);
                int idb;
                if (b.Rows.Count > 0) idb = Convert.ToInt32(b.Rows[0][0]);
                else
                {
                    int s = sq, bt = 0;
                    DataTable t = r.Clone();
                    t.ImportRow(r.Rows[0]);
                    t.Rows[0]["Progressivo"] = DBNull.Value;
                    if (!_06C011_CreaSquadra(t, ref s, ref bt)) return false;
                    idb = Convert.ToInt32(_opQ("select max(ID) from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, s, serie).Rows[0][0]);
                }
                for (int i = 0; i < r.Rows.Count; i++)
                {
                    int pos = _opI(r, "Posizione", 0, i), progr = _opI(r, "Progressivo", 0, i);
                    if (pos <= 0 && progr <= 0) continue;
                    if (pos <= 0) pos = i + 1;
                    object[] v = { progr, _opS(r, "Reiscrizione", "0", i), _opI(r, "Pettorale", pos, i), _opI(r, "Buoni", 0, i), _opI(r, "Zeri", 0, i),
                        _opS(r, "Piattelli", "", i), _opS(r, "Piattelli2", "", i), idb, pos };
                    if (_opX("update batterie_posizione set Progressivo=@p0, reiscrizione=@p1, pettorale=@p2, buoni=@p3, zeri=@p4, Piattelli1=@p5, Piattelli2=@p6 where idBatteria=@p7 and Posizione=@p8", v) == 0)
                        _opX("insert into batterie_posizione (Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2, idBatteria, Posizione) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)", v);
                }
                _opX("update batterie set flag_stato=2 where ID=@p0", idb);
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C012_ScriviRisultati", ex.Message);
                return false;
            }
        }

        /// <summary>Elimina la squadra della serie (una lettera comprende i passi: "I" = I1, I2...) con i suoi risultati.</summary>
        public bool _06C013_EliminaRisultati(DataTable r)
        {
            try
            {
                string serie = _opS(r, "Serie");
                string filtro = Regex.IsMatch(serie, "^[A-Za-z]$") ? "(Serie=@p2 or Serie regexp concat('^',@p2,'[0-9]+$'))" : "Serie=@p2";
                object[] v = { _opI(r, "IdGara"), _opI(r, "Squadra"), serie };
                _opX("delete bp from batterie_posizione bp join batterie b on b.ID=bp.idBatteria where b.idgara=@p0 and b.Squadra=@p1 and " + filtro.Replace("Serie", "b.Serie"), v);
                return _opX("delete from batterie where idgara=@p0 and Squadra=@p1 and " + filtro, v) > 0;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C013_EliminaRisultati", ex.Message);
                return false;
            }
        }

        private static string _opEstesa(string serie)
        {
            switch (serie)
            {
                case "A": return "Shoot-In";
                case "B": return "Shoot-Off";
                case "F": return "Finale";
                case "T": return "Trofeo";
                default: return Regex.IsMatch(serie, "^[0-9]+$") ? "Serie " + serie : serie;
            }
        }

        /// <summary>Serie del tiratore (al più 20): Serie, Estesa, Campo, Batteria, Orario, Piattelli1, Piattelli2, Buoni, Zeri.</summary>
        public bool _06C031_LeggiRisultatiTiratore(DataTable chiave, ref DataTable dt)
        {
            try
            {
                dt = _opQ("select b.Serie, '' Estesa, b.CampoFisico Campo, b.Batteria, b.orario Orario, bp.Piattelli1, bp.Piattelli2, bp.buoni Buoni, bp.zeri Zeri " +
                    "from batterie b join batterie_posizione bp on bp.idBatteria=b.ID where b.idgara=@p0 and bp.Progressivo=@p1 and bp.reiscrizione=@p2 " +
                    "order by b.Serie regexp '^[0-9]+$' desc, cast(b.Serie as unsigned), b.Serie limit 20", _opI(chiave, "IdGara"), _opI(chiave, "Progressivo"), _opS(chiave, "Reiscrizione", "0"));
                dt.Columns["Estesa"].ReadOnly = false;
                dt.Columns["Estesa"].MaxLength = -1;
                foreach (DataRow r in dt.Rows) r["Estesa"] = _opEstesa(Convert.ToString(r["Serie"]));
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C031_LeggiRisultatiTiratore", ex.Message);
                return false;
            }
        }

        /// <summary>Riscrive le serie del tiratore (una riga per serie: Serie, Piattelli1, Piattelli2, Buoni, Zeri).</summary>
        public bool _06C032_ScriviRisultatiTiratore(DataTable dati)
        {
            try
            {
                for (int i = 0; i < dati.Rows.Count; i++)
                    _opX("update batterie_posizione bp join batterie b on b.ID=bp.idBatteria set bp.Piattelli1=@p0, bp.Piattelli2=@p1, bp.buoni=@p2, bp.zeri=@p3 " +
                        "where b.idgara=@p4 and b.Serie=@p5 and bp.Progressivo=@p6 and bp.reiscrizione=@p7",
                        _opS(dati, "Piattelli1", "", i), _opS(dati, "Piattelli2", "", i), _opI(dati, "Buoni", 0, i), _opI(dati, "Zeri", 0, i),
                        _opI(dati, "IdGara"), _opS(dati, "Serie", "", i), _opI(dati, "Progressivo"), _opS(dati, "Reiscrizione", "0"));
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C032_ScriviRisultatiTiratore", ex.Message);
                return false;
            }
        }

        /// <summary>Risultati di prova: per la serie NumeroSerie ogni tiratore colpisce ogni piattello con probabilità PercentoBuoni.</summary>
        public bool _06C033_RisultatiCasuali(DataTable p)
        {
            try
            {
                int idgara = _opI(p, "IdGara"), perc = _opI(p, "PercentoBuoni", 50);
                DataTable t = _opQ("select bp.ID, ifnull(b.npiattelli,0) np, pr.PiattelliSerie from batterie b join batterie_posizione bp on bp.idBatteria=b.ID join programma pr on pr.id=b.idgara " +
                    "where b.idgara=@p0 and b.Serie=@p1 and bp.Progressivo>0", idgara, _opI(p, "NumeroSerie").ToString());
                foreach (DataRow r in t.Rows)
                {
                    int np = _opI(r["np"]) > 0 ? _opI(r["np"]) : _opI(r["PiattelliSerie"]);
                    string s = new string(Enumerable.Range(0, np).Select(x => _opCaso.Next(100) < perc ? '1' : '0').ToArray());
                    _opX("update batterie_posizione set Piattelli1=@p0, buoni=@p1, zeri=@p2 where ID=@p3", s, s.Count(c => c == '1'), s.Count(c => c == '0'), r["ID"]);
                }
                _opX("update batterie set flag_stato=2 where idgara=@p0 and Serie=@p1", idgara, _opI(p, "NumeroSerie").ToString());
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C033_RisultatiCasuali", ex.Message);
                return false;
            }
        }

        // ---------------------------------------------------------------- finali ISSF

        /// <summary>Batteria di un passo ISSF chiusa dalla centralina: avanza la finale come dopo la scrittura dei risultati.</summary>
        public bool _06C040_FineBatteriaISSF(int idBatteria, string serie)
        {
            try
            {
                DataTable b = _opQ("select b.*, bp.Posizione, bp.Progressivo, bp.reiscrizione Reiscrizione, bp.buoni Buoni from batterie b join batterie_posizione bp on bp.idBatteria=b.ID " +
                    "where b.ID=@p0 and bp.Progressivo>0 order by bp.Posizione", idBatteria);
                if (b.Rows.Count == 0) return false;
                DataTable dt = new DataTable();
                foreach (string c in new[] { "IdGara", "Anno", "Gara", "Campo", "Giorno", "Squadra", "Serie", "Progressivo", "Reiscrizione", "Posizione", "Buoni" }) dt.Columns.Add(c);
                foreach (DataRow r in b.Rows)
                    dt.Rows.Add(r["idgara"], r["Anno"], r["Gara"], r["Campo"], r["giorno"], r["Squadra"], serie, r["Progressivo"], r["Reiscrizione"], r["Posizione"], r["Buoni"]);
                return serie.StartsWith("X") ? _06C041_AvanzamentoISSF_MixedTeam(dt) : _06C041_AvanzamentoISSF_NEW(dt);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C040_FineBatteriaISSF", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Dopo il passo appena scritto (Serie = identificativo + passo) elimina i tiratori previsti da FINALIFASI con il totale
        /// dei passi più basso e crea la batteria del passo seguente con i rimasti nelle stesse posizioni.
        /// </summary>
        public bool _06C041_AvanzamentoISSF_NEW(DataTable dt)
        {
            try
            {
                // passi "identificativo + numero" (Q1, Q2...) o, dalla centralina, le lettere I, J, K, L, M
                string serie = _opS(dt, "Serie");
                Match m = Regex.Match(serie, "^(.*?)([0-9]+)$");
                bool lettere = !m.Success && Regex.IsMatch(serie, "^[I-M]$");
                string ident = m.Success ? m.Groups[1].Value : lettere ? "I" : serie;
                int passo = m.Success ? int.Parse(m.Groups[2].Value) : lettere ? serie[0] - 'I' + 1 : 1;
                DataTable f = _opQ("select f.NSTEP, ff.* from finali f join finalifasi ff on ff.CODICEFINALE=f.CODICE join programma p on p.Specialita=f.SPECIALITA " +
                    "where p.id=@p0 and f.IDENTIFICATIVO=@p1 order by ff.FASE", _opI(dt, "IdGara"), ident);
                if (f.Rows.Count == 0) return false;
                int escludere = passo <= f.Rows.Count ? _opI(f.Rows[passo - 1]["TiratoridaEscludere"]) : 0;
                return _opAvanzaISSF(dt, k => lettere ? ((char)('I' + k - 1)).ToString() : ident + k, passo, _opI(f.Rows[0]["NSTEP"]), escludere, 1);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C041_AvanzamentoISSF_NEW", ex.Message);
                return false;
            }
        }

        /// <summary>Finale mixed team (Serie X + passo, tre passi): le coppie sono le posizioni 1-2, 3-4...; a ogni passo escono le 2 coppie col totale più basso.</summary>
        public bool _06C041_AvanzamentoISSF_MixedTeam(DataTable dt)
        {
            try
            {
                Match m = Regex.Match(_opS(dt, "Serie"), "^(.*?)([0-9]+)$");
                string ident = m.Success ? m.Groups[1].Value : "X";
                return _opAvanzaISSF(dt, k => ident + k, m.Success ? int.Parse(m.Groups[2].Value) : 1, 3, 2, 2);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C041_AvanzamentoISSF_MixedTeam", ex.Message);
                return false;
            }
        }

        private bool _opAvanzaISSF(DataTable dt, Func<int, string> nome, int passo, int passi, int escludere, int perGruppo)
        {
            if (passo >= passi) return true;
            int idgara = _opI(dt, "IdGara"), sq = _opI(dt, "Squadra");
            DataTable b = _opQ("select * from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, sq, nome(passo));
            if (b.Rows.Count == 0) return false;
            // totale dei passi fatti finora (e del passo appena tirato) per posizione
            var v = new List<object> { idgara, b.Rows[0]["ID"], nome(passo), sq };
            v.AddRange(Enumerable.Range(1, passo).Select(nome));
            DataTable t = _opQ("select bp.Posizione, bp.Progressivo, bp.reiscrizione, bp.pettorale, sum(bp2.buoni) Totale, " +
                "sum(case when b2.Serie=@p2 then bp2.buoni else 0 end) Ultimo from batterie_posizione bp " +
                "join batterie_posizione bp2 on bp2.Progressivo=bp.Progressivo and bp2.reiscrizione=bp.reiscrizione " +
                "join batterie b2 on b2.ID=bp2.idBatteria and b2.idgara=@p0 and b2.Squadra=@p3 and b2.Serie in (" + string.Join(",", Enumerable.Range(4, passo).Select(k => "@p" + k)) + ") " +
                "where bp.idBatteria=@p1 and bp.Progressivo>0 group by bp.Posizione, bp.Progressivo, bp.reiscrizione, bp.pettorale", v.ToArray());
            var gruppi = t.Rows.Cast<DataRow>().GroupBy(r => (_opI(r["Posizione"]) - 1) / perGruppo)
                .OrderBy(g => g.Sum(r => Convert.ToInt32(r["Totale"]))).ThenBy(g => g.Sum(r => Convert.ToInt32(r["Ultimo"]))).ThenByDescending(g => g.Key).ToList();
            var rimasti = gruppi.Skip(Math.Min(escludere, gruppi.Count)).SelectMany(g => g).OrderBy(r => _opI(r["Posizione"])).ToList();

            string prossima = nome(passo + 1);
            DataRow b0 = b.Rows[0];
            foreach (DataRow r in _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, sq, prossima).Rows)
            {
                _opX("delete from batterie_posizione where idBatteria=@p0", r[0]);
                _opX("delete from batterie where ID=@p0", r[0]);
            }
            int idb = _opX("insert into batterie (idgara, Anno, Gara, GRUPPO, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, Descrizione, MaxComponenti, npiattelli, Stato, flag_stato) " +
                "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,0,0)", idgara, b0["Anno"], b0["Gara"], b0["GRUPPO"], b0["giorno"], b0["Campo"],
                b0["CampoFisico"], b0["Batteria"], sq, prossima, b0["orario"], b0["data"], b0["Descrizione"], b0["MaxComponenti"], b0["npiattelli"]);
            foreach (DataRow r in rimasti)
                _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) values (@p0,@p1,@p2,@p3,@p4,0,0,'','')",
                    idb, r["Posizione"], r["Progressivo"], r["reiscrizione"], r["pettorale"]);
            return true;
        }

        /// <summary>
        /// Finale già creata per il gruppo: la prima batteria la cui serie comincia con serie. t: Batteria, Campo, Squadra, Orario,
        /// Posizione, Tiratore, Nominativo, Pettorale, Categoria, Qualifica, Nazione, TotaleQualifica, Progressivo, Reiscrizione.
        /// squadra, batteria e n (tiratori) per riferimento; errore se non esiste.
        /// </summary>
        public bool _06C042_LeggiISSFEsistente(int idgara, int gruppo, string serie, ref int squadra, ref int batteria, ref int n, ref string errore, ref DataTable t)
        {
            errore = "";
            try
            {
                t = _opQ("select b.Batteria, b.Campo, b.Squadra, b.orario Orario, bp.Posizione, i.Cognome_Nome Tiratore, i.Cognome_Nome Nominativo, bp.pettorale Pettorale, " +
                    "i.Categoria, i.Qualifica, i.Nazione, (select ifnull(sum(q.buoni),0) from batterie_posizione q join batterie qb on qb.ID=q.idBatteria " +
                    "where qb.idgara=b.idgara and q.Progressivo=bp.Progressivo and q.reiscrizione=bp.reiscrizione and qb.Serie regexp '^[0-9]+$') TotaleQualifica, " +
                    "bp.Progressivo, bp.reiscrizione Reiscrizione from batterie b join batterie_posizione bp on bp.idBatteria=b.ID " +
                    "left join iscrizioni i on i.IdGara=b.idgara and i.Progressivo=bp.Progressivo and i.Reiscrizione=bp.reiscrizione " +
                    "where b.ID=(select ID from batterie where idgara=@p0 and GRUPPO=@p1 and Serie like concat(@p2,'%') order by Serie, ID limit 1) order by bp.Posizione",
                    idgara, gruppo, serie);
                if (t.Rows.Count == 0) { errore = "Finale non presente"; return false; }
                squadra = _opI(t.Rows[0]["Squadra"]);
                batteria = _opI(t.Rows[0]["Batteria"]);
                n = t.Rows.Count;
                return true;
            }
            catch (Exception ex)
            {
                errore = ex.Message;
                _99_ScriviErrore(glo.idgara, "UserController", "_06C042_LeggiISSFEsistente", ex.Message);
                return false;
            }
        }

        /// <summary>Tiratori del passo (serie) della squadra: Posizione, Cognome_Nome, Progressivo, Reiscrizione, Piattelli1, Buoni.</summary>
        public bool _06C044_LeggiBatteriaISSF(int idgara, int squadra, string serie, ref DataTable dt)
        {
            try
            {
                dt = _opQ("select bp.Posizione, i.Cognome_Nome, bp.Progressivo, bp.reiscrizione Reiscrizione, bp.Piattelli1, bp.buoni Buoni " +
                    "from batterie b join batterie_posizione bp on bp.idBatteria=b.ID left join iscrizioni i on i.IdGara=b.idgara and i.Progressivo=bp.Progressivo and i.Reiscrizione=bp.reiscrizione " +
                    "where b.idgara=@p0 and b.Squadra=@p1 and b.Serie=@p2 and bp.Progressivo>0 order by bp.Posizione", idgara, squadra, serie);
                return dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C044_LeggiBatteriaISSF", ex.Message);
                dt = null;
                return false;
            }
        }

        // ---------------------------------------------------------------- statini ed elenchi

        // colonne lette a posizione dalle pagine: 0-7 intestazione, 8 piattelli, 9 zeri, 10 buoni, 13 pettorale
        private static DataTable _opStatino(string filtro, string ordine, params object[] v)
        {
            DataTable t = _opQ("select date_format(ifnull(b.data, p.Data_Inizio),'%Y-%m-%d') Data, b.CampoFisico Campo, b.Batteria, b.Squadra, b.Serie, bp.Posizione, " +
                "ifnull(i.Cognome_Nome,'') Tiratore, ifnull(i.Categoria,'') Categoria, ifnull(bp.Piattelli1,'') Piattelli, bp.zeri Zeri, bp.buoni Buoni, ifnull(i.Qualifica,'') Qualifica, " +
                "b.ID, bp.pettorale Pettorale from batterie b join programma p on p.id=b.idgara join batterie_posizione bp on bp.idBatteria=b.ID " +
                "left join iscrizioni i on i.IdGara=b.idgara and i.Progressivo=bp.Progressivo and i.Reiscrizione=bp.reiscrizione and bp.Progressivo>0 " +
                "where p.Anno=@p0 and p.Gara=@p1 and " + filtro + " order by " + ordine, v);
            return t;
        }

        /// <summary>Righe degli statini delle squadre sqDa..sqA per la serie ("TUTTE" = tutte), per squadra e serie.</summary>
        public DataTable _07_StatinoPerSquadra(int anno, int gara, int sqDa, int sqA, string serie)
        {
            try
            {
                return _opStatino("b.Squadra between @p2 and @p3 and (@p4='TUTTE' or b.Serie=@p4)",
                    "b.Squadra, b.Serie regexp '^[0-9]+$' desc, cast(b.Serie as unsigned), b.Serie, bp.Posizione", anno, gara, sqDa, sqA, serie ?? "TUTTE");
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_07_StatinoPerSquadra", ex.Message);
                return null;
            }
        }

        /// <summary>Righe degli statini dei campi ("1|2|") nel giorno (data o numero; "" = tutti), per campo e orario.</summary>
        public DataTable _07_StatinoPerCampo(int anno, int gara, string campi, string giorno)
        {
            try
            {
                var c = (campi ?? "").Split('|').Select(x => x.Trim()).Where(x => x != "").Select(_opI).ToList();
                return _opStatino("find_in_set(b.CampoFisico, @p2) and (@p3='' or b.giorno=@p3 or date_format(b.data,'%Y-%m-%d')=@p3)",
                    "b.CampoFisico, b.orario, b.Batteria, b.Squadra, b.Serie, bp.Posizione", anno, gara, string.Join(",", c), giorno ?? "");
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_07_StatinoPerCampo", ex.Message);
                return null;
            }
        }

        /// <summary>Iscritti della gara con i filtri non vuoti; orderBy è una delle scelte della pagina Stampe (vuoto = per progressivo).</summary>
        public DataTable _07_ElencoIscritti(int anno, int gara, string cat, string qua, string squadra, string nazione, string fucile, string cartucce, string claSpe, string societa, string orderBy)
        {
            try
            {
                string sql = "select i.Progressivo, i.Reiscrizione, i.Cognome_Nome, i.Tessera, i.Categoria, i.Qualifica, i.Nazione, i.Squadra, i.Cat_Squadra, i.Societa, " +
                    "i.Fucile, i.Cartucce, i.GruppoSorteggio, i.MatPom, i.GiornoIsc, (select max(g.Pettorale) from iscrizioni_giorni g where g.idIscrizioni=i.id) Pettorale from iscrizioni i where i.Anno=@p0 and i.Gara=@p1";
                string[] campi = { "Categoria", "Qualifica", "Squadra", "Nazione", "Fucile", "Cartucce", null, "Societa" };
                object[] v = { anno, gara, cat, qua, squadra, nazione, fucile, cartucce, claSpe, societa };
                for (int k = 0; k < campi.Length; k++)
                    if (!string.IsNullOrEmpty(Convert.ToString(v[k + 2])))
                        sql += campi[k] == null ? " and exists (select 1 from iscrizioni_classifichespeciali c where c.idIscrizioni=i.id and c.classifica_speciale=@p8)"
                            : " and i." + campi[k] + "=@p" + (k + 2);
                if (string.IsNullOrWhiteSpace(orderBy) || !Regex.IsMatch(orderBy, "^[A-Za-z_, ]+$")) orderBy = "Progressivo, Reiscrizione";
                return _opQ(sql + " order by " + orderBy, v);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_07_ElencoIscritti", ex.Message);
                return null;
            }
        }

        /// <summary>Prepara appobilancio per la stampa "bilanciogara" dalle righe della pagina (voce, numero, entrate, uscite, differenza).</summary>
        public void _074_StampaBilancioGara(int anno, int gara, DataTable dati)
        {
            try
            {
                _opX("delete from appobilancio");
                Func<object, decimal> num = o => { decimal d; return decimal.TryParse(Convert.ToString(o), out d) ? d : 0; };
                for (int i = 0; i < dati.Rows.Count; i++)
                    _opX("insert into appobilancio (Anno, Gara, Progressivo, VoceBilancio, Numero, Entrate, Uscite, Differenza) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)",
                        anno, gara, i, Convert.ToString(dati.Rows[i][0]), num(dati.Rows[i][1]), num(dati.Rows[i][2]), num(dati.Rows[i][3]), num(dati.Rows[i][4]));
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_074_StampaBilancioGara", ex.Message);
            }
        }

        // ---------------------------------------------------------------- centraline

        /// <summary>Invia alla centralina Elfipa la batteria del campo fisico (formato e porta della classe CentralinaElfipa).</summary>
        public bool _20C00_InviaBatterieElfipa(int idgara, int gara, string specialita, int campo, int batteria, string porta, ref string messaggio)
        {
            new CentralinaElfipa().InviaBatterieElfipaNoAsync(idgara, batteria, campo);
            return true;
        }

        /// <summary>Una riga per campo dell'impianto: Campo, Gara, Abil, idGara, giorno, Batteria, Spec., Descrizione, Stato (batteria in corso oggi).</summary>
        public bool _20C01_LeggiBatterieAttuali(int campiImpianto, ref DataTable dt)
        {
            try
            {
                dt = new DataTable();
                foreach (string c in new[] { "Campo", "Gara", "Abil", "idGara", "giorno", "Batteria", "Spec.", "Descrizione", "Stato" })
                    dt.Columns.Add(c, c == "Abil" ? typeof(bool) : typeof(string));
                DataTable ab = _opQ("select campo, abilitato from abilitazionecampi");
                DataTable bt = _opQ("select b.CampoFisico, b.Gara, b.idgara, b.giorno, b.Batteria, p.Specialita, p.Denominazione1, b.flag_stato from batterie b join programma p on p.id=b.idgara " +
                    "where b.data=curdate() order by b.flag_stato=1 desc, b.flag_stato=0 desc, b.Batteria");
                for (int c = 1; c <= campiImpianto; c++)
                {
                    DataRow a = ab.Rows.Cast<DataRow>().FirstOrDefault(r => _opI(r[0]) == c);
                    DataRow b = bt.Rows.Cast<DataRow>().FirstOrDefault(r => _opI(r[0]) == c);
                    dt.Rows.Add(c.ToString(), b?["Gara"], a != null && _opI(a[1]) == 1, b?["idgara"], b?["giorno"], b?["Batteria"], b?["Specialita"], b?["Denominazione1"],
                        b == null ? "" : _opI(b["flag_stato"]) == 1 ? "IN CORSO" : _opI(b["flag_stato"]) == 2 ? "TERMINATA" : "DA INIZIARE");
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_20C01_LeggiBatterieAttuali", ex.Message);
                return false;
            }
        }

        /// <summary>Stato della centralina Elfipa: x[0] attiva/non attiva, x[1] ultima riga del registro logelfipa.</summary>
        public bool leggiElfipa(int n, string[] x)
        {
            try
            {
                x[0] = glo.centralinaAttiva ? "ELFIPA ATTIVA" : "ELFIPA NON ATTIVA";
                x[1] = File.Exists("C:/GestGare25/logelfipa.txt") ? File.ReadLines("C:/GestGare25/logelfipa.txt").LastOrDefault() ?? "" : "";
                return true;
            }
            catch (Exception ex)
            {
                x[1] = ex.Message;
                return false;
            }
        }
    }
}
