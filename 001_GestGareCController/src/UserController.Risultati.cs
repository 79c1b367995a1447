/*
 * Reads and writes shooting results kept in batterie (one row per squad, series and field) and
 * batterie_posizione (one row per shooter slot), and builds ISSF final steps, printable sheets,
 * the entrant list and the field-controller status view from them. Squad creation and result
 * writing connect: writing results for a squad and series with no battery first creates it through
 * the squad-creation method, then upserts each slot and marks the battery with flag_stato 2. For
 * ISSF finals, a battery closed by the controller is turned into a row table and passed to the
 * step-advance logic. That logic totals each shooter's hits over the steps so far, drops the
 * lowest groups and builds the next step's battery. Every public method catches exceptions, logs
 * them through _99_ScriviErrore and returns false or null.
 */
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
        public bool _06C011_CreaSquadra(DataTable dati, ref int squadra, ref int batteria)
        {
            // Any failure below, including a missing header value, ends in the catch and returns
            // false, so callers must check the result before trusting squadra and batteria.
            try
            {
                // Campo = campo fisico (campoInt); in batterie.Campo va la sua sequenza tra i campi della gara
                int idgara = _opI(dati, "IdGara");
                int giorno = _opI(dati, "Giorno", 1);
                int fisico = _opI(dati, "Campo");
                // The programma row supplies Anno, Gara and PiattelliSerie for the insert; with no
                // such row nothing is created.
                DataTable programma = _opQ("select * from programma where id=@p0", idgara);
                if (programma.Rows.Count == 0) return false;
                squadra = _opI(dati, "Squadra");
                // Squad 0 asks for a new number one above the highest already used in either
                // batterie or the enrolment-day squads, e.g. max 12 in batterie and 15 in
                // iscrizioni_giorni gives 16.
                if (squadra == 0)
                    squadra = 1 + Math.Max(_opI(_opQ("select max(Squadra) from batterie where idgara=@p0", idgara).Rows[0][0]),
                        _opI(_opQ("select max(g.N_Squadra) from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id where i.IdGara=@p0", idgara).Rows[0][0]));
                DataTable sequenza = _opQ("select Sequenza from programma_campi where idprogramma=@p0 and Campo=@p1", idgara, fisico);
                // batterie.Campo stores the field's sequence among the competition's fields when
                // one is configured, otherwise the physical number itself; CampoFisico always
                // keeps the physical number.
                int campo = sequenza.Rows.Count > 0 ? _opI(sequenza.Rows[0]["Sequenza"]) : fisico;
                // Battery numbers count separately per competition, day and physical field, so the
                // new one is the next after the highest on that field that day.
                batteria = 1 + _opI(_opQ("select max(Batteria) from batterie where idgara=@p0 and giorno=@p1 and CampoFisico=@p2", idgara, giorno, fisico).Rows[0][0]);
                DateTime data;
                // An empty or unparsable DataBatteria falls back to today's date.
                if (!DateTime.TryParse(_opS(dati, "DataBatteria"), out data)) data = DateTime.Today;
                // The new battery starts with Stato and flag_stato 0; NComponenti defaults to the
                // number of rows passed in, and npiattelli is copied from the programme's targets
                // per series.
                int idBatteria = _opX("insert into batterie (idgara, Anno, Gara, GRUPPO, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, Descrizione, MaxComponenti, npiattelli, Stato, flag_stato) " +
                    "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,0,0)", idgara, programma.Rows[0]["Anno"], programma.Rows[0]["Gara"], _opI(dati, "Gruppo"), giorno,
                    campo, fisico, batteria, squadra, _opS(dati, "Serie"), _opS(dati, "Orario"), data, _opS(dati, "Descrizione"), _opI(dati, "NComponenti", dati.Rows.Count), programma.Rows[0]["PiattelliSerie"]);
                // A slot's position is its row index plus one, counted even across skipped rows:
                // rows 0 and 2 filled give positions 1 and 3. The bib (@p1 reused) equals the
                // position, and scores start at zero with empty target strings.
                for (int i = 0; i < dati.Rows.Count; i++)
                    if (_opI(dati, "Progressivo", 0, i) > 0)
                        _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) values (@p0,@p1,@p2,@p3,@p1,0,0,'','')",
                            idBatteria, i + 1, _opI(dati, "Progressivo", 0, i), _opS(dati, "Reiscrizione", "0", i));
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged under glo.idgara, not the IdGara of the input table.
                _99_ScriviErrore(glo.idgara, "UserController", "_06C011_CreaSquadra", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scrive i risultati della squadra per la serie (riga 0: IdGara, Anno, Gara, Campo, Giorno, Squadra, Serie...; per riga:
        /// Progressivo, Reiscrizione, Posizione, Pettorale, Buoni, Zeri, Piattelli, Piattelli2). La batteria manca? la crea.
        /// Segna la batteria completa.
        /// </summary>
        public bool _06C012_ScriviRisultati(DataTable dati)
        {
            try
            {
                // The battery is found by competition, squad and series alone, so the header row
                // must carry the same Squadra and Serie used when it was created.
                int idgara = _opI(dati, "IdGara");
                int squadra = _opI(dati, "Squadra");
                string serie = _opS(dati, "Serie");
                DataTable batteria = _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadra, serie);
                int idBatteria;
                if (batteria.Rows.Count > 0) idBatteria = Convert.ToInt32(batteria.Rows[0]["ID"]);
                else
                {
                    int squadraCreata = squadra;
                    int numeroBatteria = 0;
                    // The header row is copied into a table of the same shape with Progressivo
                    // cleared, so the creation call does not add it as a shooter; the loop below
                    // writes every slot itself.
                    DataTable testata = dati.Clone();
                    testata.ImportRow(dati.Rows[0]);
                    testata.Rows[0]["Progressivo"] = DBNull.Value;
                    // squadraCreata can change when Squadra is 0, because the creation call then
                    // assigns a new number; the lookup below uses that number.
                    if (!_06C011_CreaSquadra(testata, ref squadraCreata, ref numeroBatteria)) return false;
                    // The highest ID for the squad and series is taken as the battery just
                    // created.
                    idBatteria = Convert.ToInt32(_opQ("select max(ID) from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadraCreata, serie).Rows[0][0]);
                }
                for (int i = 0; i < dati.Rows.Count; i++)
                {
                    int posizione = _opI(dati, "Posizione", 0, i);
                    int progressivo = _opI(dati, "Progressivo", 0, i);
                    // Rows with neither a position nor a shooter are skipped; a row with a shooter
                    // but no position takes its row index plus one, and the bib defaults to the
                    // position.
                    if (posizione <= 0 && progressivo <= 0) continue;
                    if (posizione <= 0) posizione = i + 1;
                    // The values array follows the parameter order of both the update and the
                    // insert below, so the same array serves either statement.
                    object[] valori = { progressivo, _opS(dati, "Reiscrizione", "0", i), _opI(dati, "Pettorale", posizione, i), _opI(dati, "Buoni", 0, i), _opI(dati, "Zeri", 0, i),
                        _opS(dati, "Piattelli", "", i), _opS(dati, "Piattelli2", "", i), idBatteria, posizione };
                    // The slot is updated in place, and when the update call returns 0 a new slot
                    // is inserted with the same values.
                    if (_opX("update batterie_posizione set Progressivo=@p0, reiscrizione=@p1, pettorale=@p2, buoni=@p3, zeri=@p4, Piattelli1=@p5, Piattelli2=@p6 where idBatteria=@p7 and Posizione=@p8", valori) == 0)
                        _opX("insert into batterie_posizione (Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2, idBatteria, Posizione) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)", valori);
                }
                // flag_stato 2 marks the battery complete; the controller status view shows this
                // as TERMINATA.
                _opX("update batterie set flag_stato=2 where ID=@p0", idBatteria);
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C012_ScriviRisultati", ex.Message);
                return false;
            }
        }

        /// <summary>Elimina la squadra della serie (una lettera comprende i passi: "I" = I1, I2...) con i suoi risultati.</summary>
        public bool _06C013_EliminaRisultati(DataTable dati)
        {
            try
            {
                string serie = _opS(dati, "Serie");
                // A single-letter series also matches that letter followed by digits, so "I"
                // removes I, I1, I2 and so on; any other value removes only that exact series.
                string filtro = Regex.IsMatch(serie, "^[A-Za-z]$") ? "(Serie=@p2 or Serie regexp concat('^',@p2,'[0-9]+$'))" : "Serie=@p2";
                object[] valori = { _opI(dati, "IdGara"), _opI(dati, "Squadra"), serie };
                // Slots are deleted first through the join on their battery, because once the
                // battery rows are gone the join could no longer find them; the Replace qualifies
                // both Serie references in the filter for the joined query.
                _opX("delete bp from batterie_posizione bp join batterie b on b.ID=bp.idBatteria where b.idgara=@p0 and b.Squadra=@p1 and " + filtro.Replace("Serie", "b.Serie"), valori);
                // The result is true only when at least one battery row was deleted.
                return _opX("delete from batterie where idgara=@p0 and Squadra=@p1 and " + filtro, valori) > 0;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C013_EliminaRisultati", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns a series code into its display label: the four known letters get names, a purely
        /// numeric code becomes "Serie n" (e.g. "3" gives "Serie 3"), and anything else is returned
        /// unchanged.
        /// </summary>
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
                // Numeric series come first in numeric order ("2" before "10"), followed by the
                // others in text order, and at most 20 rows are returned.
                dt = _opQ("select b.Serie, '' Estesa, b.CampoFisico Campo, b.Batteria, b.orario Orario, bp.Piattelli1, bp.Piattelli2, bp.buoni Buoni, bp.zeri Zeri " +
                    "from batterie b join batterie_posizione bp on bp.idBatteria=b.ID where b.idgara=@p0 and bp.Progressivo=@p1 and bp.reiscrizione=@p2 " +
                    "order by b.Serie regexp '^[0-9]+$' desc, cast(b.Serie as unsigned), b.Serie limit 20", _opI(chiave, "IdGara"), _opI(chiave, "Progressivo"), _opS(chiave, "Reiscrizione", "0"));
                // Estesa comes from an empty literal in the query, so it is made writable and its
                // length limit removed before labels such as "Shoot-Off" are stored.
                dt.Columns["Estesa"].ReadOnly = false;
                dt.Columns["Estesa"].MaxLength = -1;
                foreach (DataRow riga in dt.Rows) riga["Estesa"] = _opEstesa(Convert.ToString(riga["Serie"]));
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
                // IdGara, Progressivo and Reiscrizione are read without a row index, the same for
                // every row, while series, target strings and scores come from each row; a series
                // with no matching slot is left untouched.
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
        public bool _06C033_RisultatiCasuali(DataTable parametri)
        {
            try
            {
                int idgara = _opI(parametri, "IdGara");
                // The hit chance is a percentage that defaults to 50.
                int percentuale = _opI(parametri, "PercentoBuoni", 50);
                DataTable posizioni = _opQ("select bp.ID, ifnull(b.npiattelli,0) np, pr.PiattelliSerie from batterie b join batterie_posizione bp on bp.idBatteria=b.ID join programma pr on pr.id=b.idgara " +
                    "where b.idgara=@p0 and b.Serie=@p1 and bp.Progressivo>0", idgara, _opI(parametri, "NumeroSerie").ToString());
                foreach (DataRow posizione in posizioni.Rows)
                {
                    // A battery's own target count wins when above zero; otherwise the programme's
                    // targets per series is used.
                    int piattelli = _opI(posizione["np"]) > 0 ? _opI(posizione["np"]) : _opI(posizione["PiattelliSerie"]);
                    char[] colpi = new char[piattelli];
                    int buoni = 0;
                    for (int i = 0; i < colpi.Length; i++)
                    {
                        // Each target is a '1' when the draw below 100 falls under the percentage,
                        // else '0'; 25 targets with 20 hits store a 25-character string, buoni 20
                        // and zeri 5.
                        colpi[i] = _opCaso.Next(100) < percentuale ? '1' : '0';
                        if (colpi[i] == '1') buoni++;
                    }
                    _opX("update batterie_posizione set Piattelli1=@p0, buoni=@p1, zeri=@p2 where ID=@p3", new string(colpi), buoni, colpi.Length - buoni, posizione["ID"]);
                }
                // Every battery of the series is marked complete, as when results are written by
                // hand.
                _opX("update batterie set flag_stato=2 where idgara=@p0 and Serie=@p1", idgara, _opI(parametri, "NumeroSerie").ToString());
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
                // Only occupied slots are read, ordered by position; an empty battery returns
                // false without advancing.
                DataTable posizioni = _opQ("select b.*, bp.Posizione, bp.Progressivo, bp.reiscrizione Reiscrizione, bp.buoni Buoni from batterie b join batterie_posizione bp on bp.idBatteria=b.ID " +
                    "where b.ID=@p0 and bp.Progressivo>0 order by bp.Posizione", idBatteria);
                if (posizioni.Rows.Count == 0) return false;
                DataTable dt = new DataTable();
                // The table rebuilds the header and per-slot columns the advance methods read,
                // with the Serie passed in replacing the stored one on every row.
                foreach (string colonna in new[] { "IdGara", "Anno", "Gara", "Campo", "Giorno", "Squadra", "Serie", "Progressivo", "Reiscrizione", "Posizione", "Buoni" }) dt.Columns.Add(colonna);
                foreach (DataRow posizione in posizioni.Rows)
                    dt.Rows.Add(posizione["idgara"], posizione["Anno"], posizione["Gara"], posizione["Campo"], posizione["giorno"], posizione["Squadra"], serie, posizione["Progressivo"], posizione["Reiscrizione"], posizione["Posizione"], posizione["Buoni"]);
                // Series starting with X follow the mixed-team rules; all others use the
                // FINALIFASI phases.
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
                // The lazy prefix leaves all trailing digits to the step number: "Q12" gives
                // identifier "Q" and step 12.
                Match numerata = Regex.Match(serie, "^(.*?)([0-9]+)$");
                bool lettere = !numerata.Success && Regex.IsMatch(serie, "^[I-M]$");
                string identificativo = numerata.Success ? numerata.Groups[1].Value : lettere ? "I" : serie;
                int passo = numerata.Success ? int.Parse(numerata.Groups[2].Value) : lettere ? serie[0] - 'I' + 1 : 1;
                // Phases come from the final of the programme's speciality that has this
                // identifier, ordered by FASE, so row passo-1 holds the phase of the step just
                // shot.
                DataTable fasi = _opQ("select f.NSTEP, ff.* from finali f join finalifasi ff on ff.CODICEFINALE=f.CODICE join programma p on p.Specialita=f.SPECIALITA " +
                    "where p.id=@p0 and f.IDENTIFICATIVO=@p1 order by ff.FASE", _opI(dt, "IdGara"), identificativo);
                if (fasi.Rows.Count == 0) return false;
                // A step beyond the listed phases removes nobody; NSTEP of the first row gives the
                // total number of steps.
                int escludere = passo <= fasi.Rows.Count ? _opI(fasi.Rows[passo - 1]["TiratoridaEscludere"]) : 0;
                return _opAvanzaISSF(dt, lettere, identificativo, passo, _opI(fasi.Rows[0]["NSTEP"]), escludere, 1);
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
                Match numerata = Regex.Match(_opS(dt, "Serie"), "^(.*?)([0-9]+)$");
                string identificativo = numerata.Success ? numerata.Groups[1].Value : "X";
                // Mixed team always has three steps, removes two groups per step and groups
                // positions in pairs.
                return _opAvanzaISSF(dt, false, identificativo, numerata.Success ? int.Parse(numerata.Groups[2].Value) : 1, 3, 2, 2);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_06C041_AvanzamentoISSF_MixedTeam", ex.Message);
                return false;
            }
        }

        /// <summary>Serie del passo: la lettera (I = passo 1, J = passo 2...) o identificativo + numero del passo.</summary>
        private static string _opNomePasso(bool lettere, string identificativo, int passo)
        {
            // Letters count from I, so step 2 is "J"; otherwise the step number is appended, e.g.
            // "Q" and 3 give "Q3".
            return lettere ? ((char)('I' + passo - 1)).ToString() : identificativo + passo;
        }

        private bool _opAvanzaISSF(DataTable dt, bool lettere, string identificativo, int passo, int passi, int escludere, int perGruppo)
        {
            // On the last step, or beyond it, there is no next step to build and the call
            // succeeds.
            if (passo >= passi) return true;
            int idgara = _opI(dt, "IdGara");
            int squadra = _opI(dt, "Squadra");
            DataTable batteria = _opQ("select * from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadra, _opNomePasso(lettere, identificativo, passo));
            if (batteria.Rows.Count == 0) return false;
            // totale dei passi fatti finora (e del passo appena tirato) per posizione
            List<object> valori = new List<object> { idgara, batteria.Rows[0]["ID"], _opNomePasso(lettere, identificativo, passo), squadra };
            string elencoPassi = "";
            for (int k = 1; k <= passo; k++)
            {
                elencoPassi += (k == 1 ? "@p" : ",@p") + valori.Count;
                valori.Add(_opNomePasso(lettere, identificativo, k));
            }
            // Each slot of the step just shot is joined to every battery of the same squad in the
            // listed steps for the same shooter, giving Totale as hits over all steps so far and
            // Ultimo as hits in this step alone.
            DataTable totali = _opQ("select bp.Posizione, bp.Progressivo, bp.reiscrizione, bp.pettorale, sum(bp2.buoni) Totale, " +
                "sum(case when b2.Serie=@p2 then bp2.buoni else 0 end) Ultimo from batterie_posizione bp " +
                "join batterie_posizione bp2 on bp2.Progressivo=bp.Progressivo and bp2.reiscrizione=bp.reiscrizione " +
                "join batterie b2 on b2.ID=bp2.idBatteria and b2.idgara=@p0 and b2.Squadra=@p3 and b2.Serie in (" + elencoPassi + ") " +
                "where bp.idBatteria=@p1 and bp.Progressivo>0 group by bp.Posizione, bp.Progressivo, bp.reiscrizione, bp.pettorale", valori.ToArray());
            // gruppi di posizioni (la coppia nel mixed team): escono i primi per totale, ultimo passo e, a parità, il gruppo più avanti
            List<int> gruppi = new List<int>();
            Dictionary<int, int> totaleGruppo = new Dictionary<int, int>();
            Dictionary<int, int> ultimoGruppo = new Dictionary<int, int>();
            for (int i = 0; i < totali.Rows.Count; i++)
            {
                // Positions are grouped by perGruppo: with 2, positions 1-2 form group 0 and 3-4
                // group 1; with 1 each shooter is a group.
                int gruppo = (_opI(totali.Rows[i]["Posizione"]) - 1) / perGruppo;
                if (!gruppi.Contains(gruppo))
                {
                    gruppi.Add(gruppo);
                    totaleGruppo[gruppo] = 0;
                    ultimoGruppo[gruppo] = 0;
                }
                totaleGruppo[gruppo] += Convert.ToInt32(totali.Rows[i]["Totale"]);
                ultimoGruppo[gruppo] += Convert.ToInt32(totali.Rows[i]["Ultimo"]);
            }
            // Groups sort from worst to best: lower total first, then lower last-step hits, and on
            // a full tie the higher group index first, so the group further along the line leaves
            // first.
            gruppi.Sort((primo, secondo) => totaleGruppo[primo] != totaleGruppo[secondo] ? totaleGruppo[primo].CompareTo(totaleGruppo[secondo]) :
                ultimoGruppo[primo] != ultimoGruppo[secondo] ? ultimoGruppo[primo].CompareTo(ultimoGruppo[secondo]) : secondo.CompareTo(primo));
            // The first escludere groups are removed; asking for more than exist removes them all.
            gruppi.RemoveRange(0, Math.Min(escludere, gruppi.Count));
            // i rimasti in ordine di posizione
            List<DataRow> rimasti = new List<DataRow>();
            for (int i = 0; i < totali.Rows.Count; i++)
            {
                DataRow tiratore = totali.Rows[i];
                if (!gruppi.Contains((_opI(tiratore["Posizione"]) - 1) / perGruppo)) continue;
                int posto = rimasti.Count;
                while (posto > 0 && _opI(rimasti[posto - 1]["Posizione"]) > _opI(tiratore["Posizione"])) posto--;
                rimasti.Insert(posto, tiratore);
            }

            string prossima = _opNomePasso(lettere, identificativo, passo + 1);
            DataRow passoTirato = batteria.Rows[0];
            // Any battery already present for the next step is deleted with its slots, so running
            // the advance again replaces that step rather than duplicating it.
            foreach (DataRow vecchia in _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadra, prossima).Rows)
            {
                _opX("delete from batterie_posizione where idBatteria=@p0", vecchia["ID"]);
                _opX("delete from batterie where ID=@p0", vecchia["ID"]);
            }
            // The next step copies the header of the step just shot, including battery number,
            // fields, time and targets, with state reset to 0.
            int idBatteria = _opX("insert into batterie (idgara, Anno, Gara, GRUPPO, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, Descrizione, MaxComponenti, npiattelli, Stato, flag_stato) " +
                "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,0,0)", idgara, passoTirato["Anno"], passoTirato["Gara"], passoTirato["GRUPPO"], passoTirato["giorno"], passoTirato["Campo"],
                passoTirato["CampoFisico"], passoTirato["Batteria"], squadra, prossima, passoTirato["orario"], passoTirato["data"], passoTirato["Descrizione"], passoTirato["MaxComponenti"], passoTirato["npiattelli"]);
            // Survivors keep their position and bib and start the new step with zero hits and
            // empty target strings.
            foreach (DataRow rimasto in rimasti)
                _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) values (@p0,@p1,@p2,@p3,@p4,0,0,'','')",
                    idBatteria, rimasto["Posizione"], rimasto["Progressivo"], rimasto["reiscrizione"], rimasto["pettorale"]);
            return true;
        }

        /// <summary>
        /// Finale già creata per il gruppo: la prima batteria la cui serie comincia con serie. t: Batteria, Campo, Squadra, Orario,
        /// Posizione, Tiratore, Nominativo, Pettorale, Categoria, Qualifica, Nazione, TotaleQualifica, Progressivo, Reiscrizione.
        /// squadra, batteria e numero (tiratori) per riferimento; errore se non esiste.
        /// </summary>
        public bool _06C042_LeggiISSFEsistente(int idgara, int gruppo, string serie, ref int squadra, ref int batteria, ref int numero, ref string errore, ref DataTable tiratori)
        {
            // errore is cleared first so callers see an empty text on success.
            errore = "";
            try
            {
                // Only the first battery of the group whose series starts with serie is read,
                // ordered by Serie then ID. TotaleQualifica sums the shooter's hits over the
                // numeric series of the competition, and Tiratore and Nominativo both carry the
                // name.
                tiratori = _opQ("select b.Batteria, b.Campo, b.Squadra, b.orario Orario, bp.Posizione, i.Cognome_Nome Tiratore, i.Cognome_Nome Nominativo, bp.pettorale Pettorale, " +
                    "i.Categoria, i.Qualifica, i.Nazione, (select ifnull(sum(q.buoni),0) from batterie_posizione q join batterie qb on qb.ID=q.idBatteria " +
                    "where qb.idgara=b.idgara and q.Progressivo=bp.Progressivo and q.reiscrizione=bp.reiscrizione and qb.Serie regexp '^[0-9]+$') TotaleQualifica, " +
                    "bp.Progressivo, bp.reiscrizione Reiscrizione from batterie b join batterie_posizione bp on bp.idBatteria=b.ID " +
                    "left join iscrizioni i on i.IdGara=b.idgara and i.Progressivo=bp.Progressivo and i.Reiscrizione=bp.reiscrizione " +
                    "where b.ID=(select ID from batterie where idgara=@p0 and GRUPPO=@p1 and Serie like concat(@p2,'%') order by Serie, ID limit 1) order by bp.Posizione",
                    idgara, gruppo, serie);
                // With no slots the error text is set and the ref values keep what the caller
                // passed in.
                if (tiratori.Rows.Count == 0) { errore = "Finale non presente"; return false; }
                squadra = _opI(tiratori.Rows[0]["Squadra"]);
                batteria = _opI(tiratori.Rows[0]["Batteria"]);
                // numero counts every slot read, including unoccupied ones, since this query does
                // not filter on Progressivo.
                numero = tiratori.Rows.Count;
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
                // The left join keeps a slot even when no enrolment matches, in which case
                // Cognome_Nome is null.
                dt = _opQ("select bp.Posizione, i.Cognome_Nome, bp.Progressivo, bp.reiscrizione Reiscrizione, bp.Piattelli1, bp.buoni Buoni " +
                    "from batterie b join batterie_posizione bp on bp.idBatteria=b.ID left join iscrizioni i on i.IdGara=b.idgara and i.Progressivo=bp.Progressivo and i.Reiscrizione=bp.reiscrizione " +
                    "where b.idgara=@p0 and b.Squadra=@p1 and b.Serie=@p2 and bp.Progressivo>0 order by bp.Posizione", idgara, squadra, serie);
                // An empty step returns false while still handing back the empty table; on an
                // exception dt becomes null.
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
        private static DataTable _opStatino(string filtro, string ordine, params object[] valori)
        {
            // The date falls back to the programme's start date when the battery has none. The
            // enrolment join also requires Progressivo above zero, so empty slots still appear
            // with blank name, category and qualification.
            return _opQ("select date_format(ifnull(b.data, p.Data_Inizio),'%Y-%m-%d') Data, b.CampoFisico Campo, b.Batteria, b.Squadra, b.Serie, bp.Posizione, " +
                "ifnull(i.Cognome_Nome,'') Tiratore, ifnull(i.Categoria,'') Categoria, ifnull(bp.Piattelli1,'') Piattelli, bp.zeri Zeri, bp.buoni Buoni, ifnull(i.Qualifica,'') Qualifica, " +
                "b.ID, bp.pettorale Pettorale from batterie b join programma p on p.id=b.idgara join batterie_posizione bp on bp.idBatteria=b.ID " +
                "left join iscrizioni i on i.IdGara=b.idgara and i.Progressivo=bp.Progressivo and i.Reiscrizione=bp.reiscrizione and bp.Progressivo>0 " +
                "where p.Anno=@p0 and p.Gara=@p1 and " + filtro + " order by " + ordine, valori);
        }

        /// <summary>Righe degli statini delle squadre sqDa..sqA per la serie ("TUTTE" = tutte), per squadra e serie.</summary>
        public DataTable _07_StatinoPerSquadra(int anno, int gara, int sqDa, int sqA, string serie)
        {
            try
            {
                // A null series means all series; within each squad numeric series come first in
                // numeric order, then the others.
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
                string elencoCampi = "";
                // Field numbers separated by '|' become a comma list for find_in_set, e.g. "1|2|"
                // gives "1,2"; blank pieces are skipped.
                foreach (string campo in (campi ?? "").Split('|'))
                    if (campo.Trim() != "") elencoCampi += (elencoCampi == "" ? "" : ",") + _opI(campo.Trim());
                // The day matches either the day number or the battery date written as yyyy-MM-dd.
                return _opStatino("find_in_set(b.CampoFisico, @p2) and (@p3='' or b.giorno=@p3 or date_format(b.data,'%Y-%m-%d')=@p3)",
                    "b.CampoFisico, b.orario, b.Batteria, b.Squadra, b.Serie, bp.Posizione", anno, gara, elencoCampi, giorno ?? "");
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_07_StatinoPerCampo", ex.Message);
                return null;
            }
        }

        /// <summary>Iscritti della gara con i filtri non vuoti ("TUTTE" in categoria e qualifica = tutte, qualifica vuota = senza qualifica);
        /// orderBy è una delle scelte della pagina Stampe (vuoto = per progressivo).</summary>
        public DataTable _07_ElencoIscritti(int anno, int gara, string cat, string qua, string squadra, string nazione, string fucile, string cartucce, string claSpe, string societa, string orderBy)
        {
            try
            {
                string sql = "select i.Progressivo, i.Reiscrizione, i.Cognome_Nome, i.Tessera, i.Categoria, i.Qualifica, i.Nazione, i.Squadra, i.Cat_Squadra, i.Societa, " +
                    "i.Fucile, i.Cartucce, i.GruppoSorteggio, i.MatPom, i.GiornoIsc, (select max(g.Pettorale) from iscrizioni_giorni g where g.idIscrizioni=i.id) Pettorale from iscrizioni i where i.Anno=@p0 and i.Gara=@p1";
                // Entry k of the column list reads argument k+2 and binds it as @p(k+2); the null
                // entry stands for the special-ranking filter bound as @p8.
                string[] campi = { "Categoria", "Qualifica", "Squadra", "Nazione", "Fucile", "Cartucce", null, "Societa" };
                object[] valori = { anno, gara, cat, qua, squadra, nazione, fucile, cartucce, claSpe, societa };
                // "TUTTE" skips the category and qualification filters, an empty qualification
                // (null included, as Convert.ToString turns null into "") keeps only entrants
                // without one, and any other empty filter is ignored.
                for (int k = 0; k < campi.Length; k++)
                    if (k < 2 && Convert.ToString(valori[k + 2]) == "TUTTE") continue;
                    else if (k == 1 && Convert.ToString(valori[k + 2]) == "") sql += " and ifnull(i.Qualifica,'')=''";
                    else if (!string.IsNullOrEmpty(Convert.ToString(valori[k + 2])))
                        sql += campi[k] == null ? " and exists (select 1 from iscrizioni_classifichespeciali c where c.idIscrizioni=i.id and c.classifica_speciale=@p8)"
                            : " and i." + campi[k] + "=@p" + (k + 2);
                // The sort text is accepted only if made of letters, underscores, commas and
                // spaces; anything else, or blank, sorts by progressive and re-enrolment.
                if (string.IsNullOrWhiteSpace(orderBy) || !Regex.IsMatch(orderBy, "^[A-Za-z_, ]+$")) orderBy = "Progressivo, Reiscrizione";
                return _opQ(sql + " order by " + orderBy, valori);
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_07_ElencoIscritti", ex.Message);
                return null;
            }
        }

        /// <summary>Numero della cella del bilancio; 0 se non è un numero.</summary>
        private static decimal _opNumero(object valore)
        {
            decimal numero;
            // Parsing follows the current culture, and a cell that does not parse counts as 0.
            return decimal.TryParse(Convert.ToString(valore), out numero) ? numero : 0;
        }

        /// <summary>Prepara appobilancio per la stampa "bilanciogara" dalle righe della pagina (voce, numero, entrate, uscite, differenza).</summary>
        public void _074_StampaBilancioGara(int anno, int gara, DataTable dati)
        {
            try
            {
                // The whole work table is emptied first, so only the last prepared balance is kept
                // whatever its competition.
                _opX("delete from appobilancio");
                // Columns are read by position (voice, number, income, expense, difference), and
                // each row's Progressivo is its index from 0.
                for (int i = 0; i < dati.Rows.Count; i++)
                    _opX("insert into appobilancio (Anno, Gara, Progressivo, VoceBilancio, Numero, Entrate, Uscite, Differenza) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)",
                        anno, gara, i, Convert.ToString(dati.Rows[i][0]), _opNumero(dati.Rows[i][1]), _opNumero(dati.Rows[i][2]), _opNumero(dati.Rows[i][3]), _opNumero(dati.Rows[i][4]));
            }
            catch (Exception ex)
            {
                // Errors are only logged; the method gives the caller no result to check.
                _99_ScriviErrore(glo.idgara, "UserController", "_074_StampaBilancioGara", ex.Message);
            }
        }

        // ---------------------------------------------------------------- centraline

        /// <summary>Invia alla centralina Elfipa la batteria del campo fisico (formato e porta della classe CentralinaElfipa).</summary>
        public bool _20C00_InviaBatterieElfipa(int idgara, int gara, string specialita, int campo, int batteria, string porta, ref string messaggio)
        {
            // Only idgara, batteria and campo are passed on to the sending call, and true is
            // returned in any case.
            new CentralinaElfipa().InviaBatterieElfipaNoAsync(idgara, batteria, campo);
            return true;
        }

        /// <summary>Una riga per campo dell'impianto: Campo, Gara, Abil, idGara, giorno, Batteria, Spec., Descrizione, Stato (batteria in corso oggi).</summary>
        public bool _20C01_LeggiBatterieAttuali(int campiImpianto, ref DataTable dt)
        {
            try
            {
                dt = new DataTable();
                // Abil is typed bool and every other column string, matching the values added
                // below.
                foreach (string colonna in new[] { "Campo", "Gara", "Abil", "idGara", "giorno", "Batteria", "Spec.", "Descrizione", "Stato" })
                    dt.Columns.Add(colonna, colonna == "Abil" ? typeof(bool) : typeof(string));
                DataTable abilitazioni = _opQ("select campo, abilitato from abilitazionecampi");
                // Today's batteries are ordered with those in progress (flag_stato 1) first, then
                // those not started (0), then the rest, each by battery number.
                DataTable batterie = _opQ("select b.CampoFisico, b.Gara, b.idgara, b.giorno, b.Batteria, p.Specialita, p.Denominazione1, b.flag_stato from batterie b join programma p on p.id=b.idgara " +
                    "where b.data=curdate() order by b.flag_stato=1 desc, b.flag_stato=0 desc, b.Batteria");
                for (int campo = 1; campo <= campiImpianto; campo++)
                {
                    // la prima riga del campo: per le batterie quella in corso, poi da iniziare
                    DataRow abilitazione = null;
                    // The first enablement row found for the field is used.
                    for (int i = 0; i < abilitazioni.Rows.Count && abilitazione == null; i++)
                        if (_opI(abilitazioni.Rows[i]["campo"]) == campo) abilitazione = abilitazioni.Rows[i];
                    DataRow batteria = null;
                    // Because of that ordering the first match per field is its running battery if
                    // any, else one not yet started, else a finished one.
                    for (int i = 0; i < batterie.Rows.Count && batteria == null; i++)
                        if (_opI(batterie.Rows[i]["CampoFisico"]) == campo) batteria = batterie.Rows[i];
                    // A field with no battery today gets null cells and an empty state; Abil is
                    // true only when a row exists with abilitato 1.
                    dt.Rows.Add(campo.ToString(), batteria?["Gara"], abilitazione != null && _opI(abilitazione["abilitato"]) == 1, batteria?["idgara"], batteria?["giorno"], batteria?["Batteria"],
                        batteria?["Specialita"], batteria?["Denominazione1"],
                        batteria == null ? "" : _opI(batteria["flag_stato"]) == 1 ? "IN CORSO" : _opI(batteria["flag_stato"]) == 2 ? "TERMINATA" : "DA INIZIARE");
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_20C01_LeggiBatterieAttuali", ex.Message);
                return false;
            }
        }

        /// <summary>Stato della centralina Elfipa: stato[0] attiva/non attiva, stato[1] ultima riga del registro logelfipa.</summary>
        public bool leggiElfipa(int n, string[] stato)
        {
            try
            {
                // stato must hold at least two entries; entry 0 reflects glo.centralinaAttiva.
                stato[0] = glo.centralinaAttiva ? "ELFIPA ATTIVA" : "ELFIPA NON ATTIVA";
                // The last line of the log file is returned, or an empty text when the file is
                // missing or empty.
                stato[1] = File.Exists(cartellaBase + "logelfipa.txt") ? File.ReadLines(cartellaBase + "logelfipa.txt").LastOrDefault() ?? "" : "";
                return true;
            }
            catch (Exception ex)
            {
                // On failure the exception message replaces the log line.
                stato[1] = ex.Message;
                return false;
            }
        }
    }
}
