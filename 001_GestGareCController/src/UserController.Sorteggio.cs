/*
 * Manages shooting-competition squads for a competition and day. It stores groups of squads,
 * places shooters by hand or by draw, and builds the shooting order and batteries from the draw.
 * Group definitions (gruppisquadre with its _dett, _catqua and _giorni rows) give the numbering
 * and size of squads and which categories a draw takes. The draw writes squad, position and bib
 * into iscrizioni_giorni. The sequence methods read those squads into ordinetiro, _03C41 turns a
 * sequence into a grid of "squad - series" cells, and _03C45 or _03C61 store the grid as batterie
 * rows. Every public method catches exceptions, logs them through _99_ScriviErrore and reports
 * failure through its return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace GestGareC_Controller
{
    /// <summary>Composizione squadre: gruppi, impegni manuali, sorteggio e ordine di tiro.</summary>
    public partial class UserController
    {
        /// <summary>
        /// One shared random generator, used by _opMescola for every shuffle of the draw.
        /// </summary>
        private static readonly Random _opCaso = new Random();

        // ---------------------------------------------------------------- gruppi squadre

        /// <summary>
        /// Modo 1: in dtScopo (terza tabella) le categoria/qualifica di tutti i gruppi con il loro Gruppo.
        /// Modo 0: il gruppo indicato: testata, squadre per numero di componenti (Comp, Numero),
        /// categorie/qualifiche, serie per giorno (N_Serie); numero = tiratori già impegnati nelle squadre.
        /// </summary>
        public bool _03C01_LeggiGruppoSquadre(DataTable parametri, ref DataTable testata, ref DataTable squadre, ref DataTable dtScopo, ref DataTable serie, ref int numero)
        {
            try
            {
                // Modo 1 returns only dtScopo, with the category/qualification pairs of every
                // group in the competition; any other Modo also fills the header, squad counts and
                // series for the single group.
                int idgara = _opI(parametri, "IdGara");
                int gruppo = _opI(parametri, "Gruppo");
                bool tutti = _opI(parametri, "Modo") == 1;
                // The group filter is appended only when one group is wanted; gruppo is passed as
                // @p1 in both cases and is simply unused in the "all groups" query.
                DataTable catQua = _opQ("select g.Gruppo, c.* from gruppisquadre g, gruppisquadre_catqua c where c.idgruppisquadre=g.id and g.idgara=@p0" +
                    (tutti ? "" : " and g.gruppo=@p1") + " order by g.Gruppo", idgara, gruppo);
                dtScopo = new DataTable();
                dtScopo.Columns.Add("Categoria");
                dtScopo.Columns.Add("Qualifica");
                dtScopo.Columns.Add("Gruppo", typeof(int));
                foreach (DataRow riga in catQua.Rows) dtScopo.Rows.Add(riga["Categoria"], riga["Qualifica"], riga["Gruppo"]);
                // In "all groups" mode numero is the number of category/qualification rows, not a
                // count of shooters; testata, squadre and serie are left as they came in.
                if (tutti) { numero = dtScopo.Rows.Count; return true; }

                testata = _opQ("select Descrizione, Squadra_Iniziale, Pettorale_Iniziale, MatPom, Isc2Giorno, id from gruppisquadre where idgara=@p0 and gruppo=@p1", idgara, gruppo);
                // When the group does not exist the id falls back to 0, so the following detail
                // and day queries just return empty tables.
                int idGruppoSquadre = testata.Rows.Count > 0 ? Convert.ToInt32(testata.Rows[0]["id"]) : 0;
                DataTable dettaglio = _opQ("select N_Componenti, N_SQUADRE from gruppisquadre_dett where IDGRUPPISQUADRE=@p0", idGruppoSquadre);
                squadre = new DataTable();
                squadre.Columns.Add("Comp", typeof(int));
                squadre.Columns.Add("Numero", typeof(int));
                numero = 0;
                // One row for every squad size from the largest allowed down to 1, including sizes
                // with zero squads, so the caller always gets a full table.
                for (int componenti = _opMaxComp(); componenti >= 1; componenti--)
                {
                    int numeroSquadre = 0;
                    for (int i = 0; i < dettaglio.Rows.Count; i++)
                        if (_opI(dettaglio.Rows[i]["N_Componenti"]) == componenti) numeroSquadre += _opI(dettaglio.Rows[i]["N_SQUADRE"]);
                    squadre.Rows.Add(componenti, numeroSquadre);
                    // Total places of the group, e.g. 2 squads of 6 plus 1 of 5 gives 2*6 + 1*5 =
                    // 17.
                    numero += componenti * numeroSquadre;
                }
                DataTable giorni = _opQ("select * from gruppisquadre_giorni where idgruppisquadre=@p0 order by Giorno", idGruppoSquadre);
                serie = new DataTable();
                serie.Columns.Add("Giorno", typeof(int));
                serie.Columns.Add("N_Serie", typeof(int));
                foreach (DataRow giorno in giorni.Rows) serie.Rows.Add(_opI(giorno["Giorno"]), _opI(giorno["Numero_Serie"]));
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
                // For every earlier group (lower Gruppo) it adds its starting squad to its number
                // of squads and takes the maximum, which is the first squad number after them; the
                // parameter named idProgramma is matched against gruppisquadre.idgara.
                DataTable ultima = _opQ("select max(g.squadra_iniziale + (select ifnull(sum(d.N_SQUADRE),0) from gruppisquadre_dett d where d.IDGRUPPISQUADRE=g.id)) " +
                    "from gruppisquadre g where g.idgara=@p0 and g.gruppo<@p1", idProgramma, gruppo);
                // With no earlier groups the maximum is null, and Math.Max keeps the start at
                // squad 1.
                squadra = Math.Max(1, _opI(ultima.Rows[0][0]));
                // Bibs are numbered in blocks of the largest squad size, e.g. with 6 per squad
                // squad 9 starts at bib (9-1)*6+1 = 49.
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
        public bool _03C12_EliminaGruppoSquadre(DataTable parametri)
        {
            try
            {
                // Normally one header matches IdGara and Gruppo, but every match is removed.
                DataTable gruppi = _opQ("select id from gruppisquadre where idgara=@p0 and gruppo=@p1", _opI(parametri, "IdGara"), _opI(parametri, "Gruppo"));
                foreach (DataRow gruppo in gruppi.Rows)
                {
                    // Child tables are deleted before the header row because they are all found by
                    // its id; each string holds the table and the key column, to which "=@p0" is
                    // appended.
                    foreach (string tabellaChiave in new[] { "gruppisquadre_dett where IDGRUPPISQUADRE", "gruppisquadre_catqua where idgruppisquadre", "gruppisquadre_giorni where idgruppisquadre", "gruppisquadre where id" })
                        _opX("delete from " + tabellaChiave + "=@p0", gruppo["id"]);
                }
                // True only when a group existed; deleting a missing group is reported as false
                // even though nothing failed.
                return gruppi.Rows.Count > 0;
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
                // The header table carries IdGara and Gruppo, so it doubles as the parameter table
                // for removing the previous version of the group; the write is therefore a full
                // replace, not a merge.
                _03C12_EliminaGruppoSquadre(testata);
                // The id returned by the insert becomes the key of every detail, category and day
                // row written below.
                int id = _opX("insert into gruppisquadre (idgara, anno, gara, gruppo, descrizione, squadra_iniziale, pettorale_iniziale, Isc2Giorno, MatPom) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)",
                    _opI(testata, "IdGara"), _opI(testata, "Anno"), _opI(testata, "Gara"), _opI(testata, "Gruppo"), _opS(testata, "Descrizione"),
                    _opI(testata, "Squadra_Iniziale", 1), _opI(testata, "Pettorale_Iniziale", 1), _opI(testata, "Isc2Giorno"), _opS(testata, "MatPom"));
                // squadre is read by position: column 0 is the squad size, column 1 the number of
                // squads; sizes with zero squads are not stored.
                foreach (DataRow squadra in squadre.Rows)
                    if (_opI(squadra[1]) > 0) _opX("insert into gruppisquadre_dett (IDGRUPPISQUADRE, N_Componenti, N_SQUADRE) values (@p0,@p1,@p2)", id, _opI(squadra[0]), _opI(squadra[1]));
                // Categories are written only when the table has a "Cat" column, with the
                // qualification taken from "Qua".
                if (cat != null && cat.Columns.Contains("Cat"))
                    foreach (DataRow catQua in cat.Rows) _opX("insert into gruppisquadre_catqua values (@p0,@p1,@p2)", id, Convert.ToString(catQua["Cat"]), Convert.ToString(catQua["Qua"]));
                // Series are read from the first row only, one column per day: column 0 becomes
                // day 1, column 1 day 2, and so on.
                if (serie != null && serie.Rows.Count > 0)
                    for (int giorno = 0; giorno < serie.Columns.Count; giorno++) _opX("insert into gruppisquadre_giorni values (@p0,@p1,@p2)", id, giorno + 1, _opI(serie.Rows[0][giorno]));
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C24_ScriviGruppoSquadre", ex.Message);
                return false;
            }
        }

        /// <summary>Impegno manuale della squadra per il giorno: ogni riga mette il tiratore nella posizione, progressivo 0 libera la posizione.</summary>
        public bool _03C_ScriviImpegno(DataTable testata, DataTable impegni)
        {
            try
            {
                int idgara = _opI(testata, "IdGara");
                int giorno = _opI(testata, "Giorno");
                int squadra = _opI(testata, "Squadra");
                string specifica = _opS(testata, "Specifica", "Q");
                // Each row names a position of the squad: the current occupant is always cleared
                // first, and a new shooter is placed only when Progressivo is positive.
                foreach (DataRow impegno in impegni.Rows)
                {
                    int posizione = _opI(impegno["Posizione"]);
                    int progressivo = _opI(impegno["Progressivo"]);
                    // The position is freed for whoever holds it in this competition and day,
                    // manual or drawn, before anyone is placed.
                    _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                        "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra=@p2 and g.N_Posizione=@p3", idgara, giorno, squadra, posizione);
                    if (progressivo <= 0) continue;
                    string reiscrizione = Convert.ToString(impegno["Reiscrizione"]);
                    // _opImpegna is given the bib from the row and the Specifica from the header,
                    // which defaults to "Q".
                    _opImpegna(idgara, progressivo, reiscrizione, giorno, squadra, posizione, _opI(impegno["Pettorale"]), specifica);
                    // The manual flag is what makes the draw and the draw deletion leave this
                    // shooter where it is.
                    _opX("update iscrizioni set ImpegnoManuale=1 where IdGara=@p0 and Progressivo=@p1 and Reiscrizione=@p2", idgara, progressivo, reiscrizione);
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
        public bool _03C31_SorteggioCasuale(DataTable parametri, ref int ret)
        {
            // Mode 0: every shooter is drawn alone.
            return _opSorteggio(parametri, ref ret, 0);
        }

        /// <summary>Sorteggio con squadre prefissate: i compagni di squadra (iscrizioni.Squadra) restano nella stessa squadra.</summary>
        public bool _03C34_SorteggioSquadrePrefissate(DataTable parametri, ref int ret)
        {
            // Mode 1: shooters with the same iscrizioni.Squadra text form one unit.
            return _opSorteggio(parametri, ref ret, 1);
        }

        /// <summary>Sorteggio mixed team: le coppie (stessa iscrizioni.Squadra, uomo e donna) tirano vicine nella stessa squadra.</summary>
        public bool _03C35_SorteggioMixedTeam(DataTable parametri, ref int ret)
        {
            // Mode 2: like mode 1, but each unit is ordered men first, then women.
            return _opSorteggio(parametri, ref ret, 2);
        }

        /// <summary>Mescola la lista a caso.</summary>
        private static void _opMescola<T>(List<T> lista)
        {
            // Fisher–Yates shuffle in place: each slot from the end swaps with a random slot at or
            // before it; lists of 0 or 1 items are left unchanged.
            for (int i = lista.Count - 1; i > 0; i--)
            {
                int scelto = _opCaso.Next(i + 1);
                T elemento = lista[scelto];
                lista[scelto] = lista[i];
                lista[i] = elemento;
            }
        }

        /// <summary>
        /// Shared body of the three draws; modo chooses how shooters are grouped into units and how
        /// units are ordered. Nothing is written until every unit has a place, so a failed draw
        /// leaves the existing assignment unchanged.
        /// </summary>
        private bool _opSorteggio(DataTable parametri, ref int ret, int modo)
        {
            // ret starts at 1 so that every early exit, including "no room", reports failure; it
            // is set to 0 only after all writes.
            ret = 1;
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int gruppo = _opI(parametri, "Gruppo");
                int giorno = _opI(parametri, "GiornoSorteggio", 1);
                // ComponentiBatteria is used only to compute bibs; squad sizes come from the group
                // detail.
                int componenti = _opI(parametri, "ComponentiBatteria", _opMaxComp());
                DataTable gruppoSquadre = _opQ("select * from gruppisquadre where idgara=@p0 and gruppo=@p1", idgara, gruppo);
                if (gruppoSquadre.Rows.Count == 0) return false;
                int idGruppoSquadre = Convert.ToInt32(gruppoSquadre.Rows[0]["id"]);
                // Squads are numbered consecutively from the group's starting squad in the order
                // of the detail rows.
                int squadra = _opI(gruppoSquadre.Rows[0]["squadra_iniziale"]);
                // posti delle squadre del gruppo, le squadre più numerose per prime
                List<int[]> posti = new List<int[]>();
                // Each entry is {squad number, size}. Example: start 10, two squads of 6 and one
                // of 5 give {10,6}, {11,6}, {12,5}.
                foreach (DataRow dettaglio in _opQ("select N_Componenti, N_SQUADRE from gruppisquadre_dett where IDGRUPPISQUADRE=@p0 order by N_Componenti desc", idGruppoSquadre).Rows)
                    for (int k = 0; k < _opI(dettaglio["N_SQUADRE"]); k++, squadra++) posti.Add(new[] { squadra, _opI(dettaglio["N_Componenti"]) });

                // Shooters of the competition with a row for the drawn day whose category and
                // qualification match one of the group's pairs; a null qualification matches an
                // empty one.
                string sql = "select i.id, i.Progressivo, i.Reiscrizione, i.Squadra, i.Sesso, g.N_Squadra, g.N_Posizione, i.ImpegnoManuale from iscrizioni i " +
                    "join iscrizioni_giorni g on g.idIscrizioni=i.id and g.Giorno=@p1 where i.IdGara=@p0 and exists (select 1 from gruppisquadre_catqua c where c.idgruppisquadre=@p2 " +
                    "and i.Categoria=c.Categoria and ifnull(i.Qualifica,'')=ifnull(c.Qualifica,''))";
                // Filters on the enrolment day and on morning/afternoon are added only when the
                // competition uses them; the "P" turn takes MatPom 'P' and any other value takes
                // everyone else.
                if (_opS(parametri, "GaraIsc2g") == "True") sql += " and i.GiornoIsc=@p3";
                if (_opS(parametri, "GaraMatPom") == "True") sql += _opS(parametri, "MatPom") == "P" ? " and i.MatPom='P'" : " and ifnull(i.MatPom,'')<>'P'";
                DataTable tiratori = _opQ(sql, idgara, giorno, idGruppoSquadre, _opI(parametri, "Isc2G"));
                // gli impegni manuali restano dove sono
                HashSet<string> presi = new HashSet<string>();
                List<DataRow> liberi = new List<DataRow>();
                for (int i = 0; i < tiratori.Rows.Count; i++)
                {
                    DataRow tiratore = tiratori.Rows[i];
                    // Only a manual placement that already has a squad reserves its slot, keyed
                    // "squad-position"; a manual shooter without a squad is drawn like the others.
                    if (_opI(tiratore["ImpegnoManuale"]) == 1 && _opI(tiratore["N_Squadra"]) > 0) presi.Add(_opI(tiratore["N_Squadra"]) + "-" + _opI(tiratore["N_Posizione"]));
                    else liberi.Add(tiratore);
                }

                // unità da sorteggiare: il singolo tiratore, o i compagni della stessa squadra
                Dictionary<string, List<DataRow>> compagni = new Dictionary<string, List<DataRow>>();
                List<List<DataRow>> unita = new List<List<DataRow>>();
                foreach (DataRow tiratore in liberi)
                {
                    string squadraIscritto = Convert.ToString(tiratore["Squadra"]).Trim();
                    // In mode 0, or when the shooter has no team text, the key "#"+id makes a unit
                    // of one; otherwise all shooters with the same team text share a unit.
                    string chiave = modo == 0 || squadraIscritto == "" ? "#" + tiratore["id"] : squadraIscritto;
                    if (!compagni.ContainsKey(chiave))
                    {
                        compagni[chiave] = new List<DataRow>();
                        unita.Add(compagni[chiave]);
                    }
                    compagni[chiave].Add(tiratore);
                }
                for (int u = 0; u < unita.Count; u++)
                {
                    if (modo != 2)
                    {
                        // Shooters inside a unit get a random order, which becomes their order of
                        // positions in the squad.
                        _opMescola(unita[u]);
                        continue;
                    }
                    // mixed team: prima l'uomo, poi la donna
                    List<DataRow> coppia = new List<DataRow>();
                    // Two passes keep the draw order within each sex: first all who are not "F",
                    // then all "F".
                    foreach (DataRow tiratore in unita[u]) if (Convert.ToString(tiratore["Sesso"]) != "F") coppia.Add(tiratore);
                    foreach (DataRow tiratore in unita[u]) if (Convert.ToString(tiratore["Sesso"]) == "F") coppia.Add(tiratore);
                    unita[u] = coppia;
                }
                // The units themselves are shuffled after their members are ordered.
                _opMescola(unita);
                // con i compagni le unità più numerose per prime (a parità resta l'ordine sorteggiato)
                List<List<DataRow>> ordinate = new List<List<DataRow>>();
                foreach (List<DataRow> unitaTiratori in unita)
                {
                    int posto = 0;
                    while (posto < ordinate.Count && (modo == 0 || ordinate[posto].Count >= unitaTiratori.Count)) posto++;
                    ordinate.Insert(posto, unitaTiratori);
                }

                Dictionary<int, List<int>> postiLiberi = new Dictionary<int, List<int>>();
                foreach (int[] posto in posti)
                {
                    List<int> posizioni = new List<int>();
                    // Free positions of each squad in ascending order, leaving out the slots kept
                    // by manual placements.
                    for (int posizione = 1; posizione <= posto[1]; posizione++)
                        if (!presi.Contains(posto[0] + "-" + posizione)) posizioni.Add(posizione);
                    postiLiberi.Add(posto[0], posizioni);
                }
                // id iscrizione, squadra e posizione di ogni tiratore sorteggiato
                List<int[]> assegnati = new List<int[]>();
                foreach (List<DataRow> unitaTiratori in ordinate)
                {
                    int squadraScelta = 0;
                    // Each unit goes to the first squad, largest first, that still has as many
                    // free positions as the unit has shooters, so teammates never split across
                    // squads.
                    foreach (int[] posto in posti)
                        if (postiLiberi[posto[0]].Count >= unitaTiratori.Count) { squadraScelta = posto[0]; break; }
                    // A unit that fits nowhere fails the whole draw before anything has been
                    // written.
                    if (squadraScelta == 0) return false;
                    foreach (DataRow tiratore in unitaTiratori)
                    {
                        // Members take the lowest free positions in their order, so a unit sits in
                        // consecutive positions unless a reserved slot lies in between.
                        assegnati.Add(new[] { Convert.ToInt32(tiratore["id"]), squadraScelta, postiLiberi[squadraScelta][0] });
                        postiLiberi[squadraScelta].RemoveAt(0);
                    }
                }
                // All drawn shooters are cleared for the day first, so shooters from a previous
                // draw of this group do not keep stale squads.
                foreach (DataRow tiratore in liberi)
                    _opX("update iscrizioni_giorni set N_Squadra=0, N_Posizione=0, Pettorale=0 where idIscrizioni=@p0 and Giorno=@p1", tiratore["id"], giorno);
                foreach (int[] assegnato in assegnati)
                    _opX("update iscrizioni_giorni set N_Squadra=@p0, N_Posizione=@p1, Pettorale=@p2, Specifica='Q' where idIscrizioni=@p3 and Giorno=@p4",
                        assegnato[1], assegnato[2], (assegnato[1] - 1) * componenti + assegnato[2], assegnato[0], giorno);
                ret = 0;
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C3_Sorteggio", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Giorno successivo con le squadre del giorno precedente: la posizione i+1 va al tiratore che
        /// era in posizione ord[i]; il pettorale resta quello del tiratore. ret=1 se il giorno precedente non ha squadre.
        /// </summary>
        public bool _03C33_SorteggioModificaSequenza(DataTable parametri, int[] ord, ref int ret)
        {
            ret = 1;
            try
            {
                int idgara = _opI(parametri, "IdGara");
                // Every shooter who had a squad on the previous day is copied to this day, in the
                // same squad and with the same bib.
                int giorno = _opI(parametri, "GiornoSorteggio");
                DataTable precedente = _opQ("select g.idIscrizioni, g.N_Squadra, g.N_Posizione, g.Pettorale from iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni " +
                    "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0", idgara, giorno - 1);
                // With no squads on the previous day nothing is written and ret stays 1.
                if (precedente.Rows.Count == 0) return false;
                foreach (DataRow tiratore in precedente.Rows)
                {
                    // New position is the index in ord of the old position plus one; e.g. ord
                    // {3,1,2} moves position 3 to 1, 1 to 2 and 2 to 3.
                    int nuova = Array.IndexOf(ord, _opI(tiratore["N_Posizione"])) + 1;
                    // Positions not listed in ord keep their previous number.
                    if (nuova == 0) nuova = _opI(tiratore["N_Posizione"]);
                    // The update reports no row when the shooter has no entry for this day yet;
                    // the insert then creates it.
                    if (_opX("update iscrizioni_giorni set N_Squadra=@p0, N_Posizione=@p1, Pettorale=@p2, Specifica='Q' where idIscrizioni=@p3 and Giorno=@p4",
                            tiratore["N_Squadra"], nuova, tiratore["Pettorale"], tiratore["idIscrizioni"], giorno) == 0)
                        _opX("insert into iscrizioni_giorni (idIscrizioni, Giorno, N_Squadra, N_Posizione, Pettorale, Specifica) values (@p0,@p1,@p2,@p3,@p4,'Q')",
                            tiratore["idIscrizioni"], giorno, tiratore["N_Squadra"], nuova, tiratore["Pettorale"]);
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
        public bool _03C36_EliminaSorteggio(DataTable parametri, ref int codice)
        {
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int giorno = _opI(parametri, "GiornoSorteggio");
                // Manual placements are kept; codice gets the count returned for the update, i.e.
                // the shooters freed.
                codice = _opX("update iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni set g.N_Squadra=0, g.N_Posizione=0, g.Pettorale=0 " +
                    "where i.IdGara=@p0 and g.Giorno=@p1 and ifnull(i.ImpegnoManuale,0)=0", idgara, giorno);
                // The day's draw flag in tracking is reset along with the placements.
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
                // The grid always has one column per position up to the largest squad size, filled
                // or not.
                int massimo = _opMaxComp();
                DataTable programma = _opQ("select Isc_2Giorno from programma where id=@p0", idgara);
                // Enrolment-day labels are used only when the programme's Isc_2Giorno is "S".
                bool isc2 = programma.Rows.Count > 0 && Convert.ToString(programma.Rows[0][0]) == "S";
                DataTable tiratori = _opQ("select g.N_Squadra, g.N_Posizione, g.Pettorale, i.Cognome_Nome, i.GiornoIsc, i.MatPom from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id " +
                    "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0 order by g.N_Squadra, g.N_Posizione", idgara, giorno);
                DataTable dt = new DataTable();
                dt.Columns.Add("Rif");
                dt.Columns.Add("Squadra", typeof(int));
                for (int i = 1; i <= massimo; i++) dt.Columns.Add(i.ToString());
                // le righe arrivano per squadra: una riga della griglia per squadra, dal suo primo tiratore
                DataRow rigaSquadra = null;
                for (int i = 0; i < tiratori.Rows.Count; i++)
                {
                    DataRow tiratore = tiratori.Rows[i];
                    int squadra = _opI(tiratore["N_Squadra"]);
                    // Rows arrive sorted by squad, so a new grid row starts whenever the squad
                    // number changes.
                    if (rigaSquadra == null || (int)rigaSquadra[1] != squadra)
                    {
                        rigaSquadra = dt.NewRow();
                        // The label comes from the squad's first shooter: e.g. with enrolment days
                        // and turns, GiornoIsc 0 and MatPom "P" give "G.1P"; squads of prefixed
                        // teams are labelled "Team".
                        rigaSquadra[0] = prefissate ? "Team" : "G." + (isc2 ? (_opI(tiratore["GiornoIsc"]) + 1).ToString() : "") + (matPom ? (Convert.ToString(tiratore["MatPom"]) == "P" ? "P" : "M") : "");
                        rigaSquadra[1] = squadra;
                        dt.Rows.Add(rigaSquadra);
                    }
                    int posizione = _opI(tiratore["N_Posizione"]);
                    // Position p goes in column 1+p, since columns 0 and 1 hold the label and
                    // squad; positions outside 1..max are not shown.
                    if (posizione >= 1 && posizione <= massimo) rigaSquadra[1 + posizione] = tiratore["Pettorale"] + " " + tiratore["Cognome_Nome"];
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
                // The whole print table is emptied, whatever the competition, before it is
                // refilled.
                _opX("delete from apposorteggio");
                // Shooters here are selected by Anno and Gara, not by IdGara, and only those with
                // a squad on the day.
                DataTable tiratori = _opQ("select g.N_Squadra, g.N_Posizione, i.Cognome_Nome, i.Nazione, i.Categoria, i.Qualifica, i.Tessera, i.Squadra from iscrizioni i " +
                    "join iscrizioni_giorni g on g.idIscrizioni=i.id where i.Anno=@p0 and i.Gara=@p1 and g.Giorno=@p2 and g.N_Squadra>0 order by g.N_Squadra, g.N_Posizione", anno, gara, giorno);
                // Squads are printed in the order of the rows of the given grid; a grid squad with
                // no shooters still gets its heading.
                foreach (DataRow rigaSquadra in dt.Rows)
                {
                    int squadra = _opI(rigaSquadra["Squadra"]);
                    List<DataRow> componenti = new List<DataRow>();
                    for (int i = 0; i < tiratori.Rows.Count; i++)
                        if (_opI(tiratori.Rows[i]["N_Squadra"]) == squadra) componenti.Add(tiratori.Rows[i]);
                    _opX("insert into apposorteggio (ANNO, GARA, NSORTEGGIO, POS, TIRATORE, CAT, QUA, TESSERA) values (@p0,@p1,@p2,'',@p3,'','','')",
                        anno, gara, giorno, "Squadra " + squadra + (prefissate && componenti.Count > 0 ? " - " + componenti[0]["Squadra"] : ""));
                    foreach (DataRow tiratore in componenti)
                        _opX("insert into apposorteggio (ANNO, GARA, NSORTEGGIO, POS, TIRATORE, CAT, QUA, TESSERA) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)",
                            anno, gara, giorno, tiratore["N_Posizione"].ToString(), tiratore["Cognome_Nome"] + " " + tiratore["Nazione"], tiratore["Categoria"], tiratore["Qualifica"], tiratore["Tessera"]);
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
            List<int> campi = new List<int>();
            // Physical field numbers in their sequence order, padded with consecutive numbers when
            // fewer are configured, e.g. [2,1] with 3 fields becomes [2,1,3].
            DataTable programmaCampi = _opQ("select Campo from programma_campi where idprogramma=@p0 order by Sequenza", idgara);
            for (int i = 0; i < programmaCampi.Rows.Count; i++) campi.Add(_opI(programmaCampi.Rows[i]["Campo"]));
            while (campi.Count < nCampi) campi.Add(campi.Count + 1);
            // The list is cut to exactly nCampi items; with nCampi 0 nothing is cut.
            if (nCampi > 0) campi.RemoveRange(nCampi, campi.Count - nCampi);
            return campi;
        }

        private static string _opMP(DataTable parametri)
        {
            // Turn from "MP", else "MatPom", else "N"; any value other than "M" or "P" becomes
            // "N", so all three keys of ordinetiro stay consistent.
            string matPom = _opS(parametri, "MP", _opS(parametri, "MatPom", "N"));
            return matPom == "M" || matPom == "P" ? matPom : "N";
        }

        /// <summary>Scrive l'ordine di tiro (ordinetiro, ordinetiro_squadre) e lo restituisce come griglia Orario + una colonna per campo.</summary>
        private static DataTable _opScriviSequenza(DataTable parametri, List<int[]> celle, ref int id)
        {
            // Replaces the stored sequence of this competition, day and turn; each cell is {row,
            // field index, squad}.
            int idgara = _opI(parametri, "IdGara");
            int giorno = _opI(parametri, "Giorno");
            string matPom = _opMP(parametri);
            // Squad rows are removed before their header, because they are found through the
            // header ids.
            _opX("delete from ordinetiro_squadre where IDORDINETIRO in (select ID from ordinetiro where IdGara=@p0 and Giorno=@p1 and MATPOM=@p2)", idgara, giorno, matPom);
            _opX("delete from ordinetiro where IdGara=@p0 and Giorno=@p1 and MATPOM=@p2", idgara, giorno, matPom);
            // The new id is one more than the largest id in the whole table, not only in this
            // competition.
            id = _opI(_opQ("select ifnull(max(ID),0)+1 from ordinetiro").Rows[0][0]);
            _opX("insert into ordinetiro (ID, IdGara, Giorno, MATPOM, Ora_Inizio) values (@p0,@p1,@p2,@p3,@p4)", id, idgara, giorno, matPom, _opS(parametri, "OraInizio"));
            foreach (int[] cella in celle) _opX("insert into ordinetiro_squadre (IDORDINETIRO, CAMPO, PROGRESSIVO, SQUADRA) values (@p0,@p1,@p2,@p3)", id, cella[1], cella[0], cella[2]);

            // At least one field column is always built.
            int nCampi = Math.Max(1, _opI(parametri, "N_Campi"));
            List<int> campi = _opCampi(idgara, nCampi);
            DataTable dt = new DataTable();
            dt.Columns.Add("Orario");
            // Columns are labelled with physical field numbers, but a cell goes in column cella[1]
            // (field index), since column 0 is Orario.
            foreach (int campo in campi) dt.Columns.Add("C: " + campo);
            DateTime ora;
            // When OraInizio does not parse, the Orario column stays empty instead of failing.
            bool okOra = DateTime.TryParse(_opS(parametri, "OraInizio"), CultureInfo.InvariantCulture, DateTimeStyles.None, out ora);
            int righe = 0;
            foreach (int[] cella in celle) if (cella[0] > righe) righe = cella[0];
            // Rows go up to the highest row number used, so any row without cells stays in the
            // grid as a time slot.
            for (int riga = 1; riga <= righe; riga++)
            {
                DataRow nuovaRiga = dt.NewRow();
                nuovaRiga[0] = okOra ? ora.ToString("HH:mm") : "";
                // The first row lasts DurataPrima (Durata when that is missing) and every later
                // row Durata.
                ora = ora.AddMinutes(riga == 1 ? _opI(parametri, "DurataPrima", _opI(parametri, "Durata")) : _opI(parametri, "Durata"));
                foreach (int[] cella in celle) if (cella[0] == riga) nuovaRiga[cella[1]] = cella[2].ToString();
                dt.Rows.Add(nuovaRiga);
            }
            return dt;
        }

        /// <summary>Sequenza automatica: le squadre sorteggiate del giorno, dalla squadra di partenza, distribuite sui campi riga per riga.</summary>
        public bool _03C22_SequenzaAutomatica(DataTable parametri, ref DataTable griglia, ref int id)
        {
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int giorno = _opI(parametri, "Giorno");
                // Squads are laid out on nCampi fields, one row after another.
                int nCampi = Math.Max(1, _opI(parametri, "N_Campi"));
                int partenza = _opI(parametri, "SquadraPartenza");
                string sql = "select distinct g.N_Squadra from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0";
                string matPom = _opMP(parametri);
                // Enrolment-day filter from "Isc2G" or "Isc2g"; it is applied only for "0" or "1".
                string giornoIscrizione = _opS(parametri, "Isc2G", _opS(parametri, "Isc2g"));
                if (matPom == "P") sql += " and i.MatPom='P'";
                if (matPom == "M") sql += " and ifnull(i.MatPom,'')<>'P'";
                if (giornoIscrizione == "0" || giornoIscrizione == "1") sql += " and i.GiornoIsc=@p2";
                DataTable squadre = _opQ(sql + " order by g.N_Squadra", idgara, giorno, _opI(giornoIscrizione));
                // dalla squadra di partenza in poi, poi quelle che la precedono
                List<int[]> celle = new List<int[]>();
                // Two passes: first squads from the starting squad upwards, then the earlier ones,
                // e.g. start 4 with squads 1..6 gives 4,5,6,1,2,3.
                for (int passata = 0; passata < 2; passata++)
                    for (int i = 0; i < squadre.Rows.Count; i++)
                    {
                        int squadra = _opI(squadre.Rows[i]["N_Squadra"]);
                        // Row and field follow from the count already placed: with 3 fields the
                        // 7th squad (count 6) lands in row 3, field 1.
                        if ((squadra >= partenza) == (passata == 0)) celle.Add(new[] { celle.Count / nCampi + 1, celle.Count % nCampi + 1, squadra });
                    }
                griglia = _opScriviSequenza(parametri, celle, ref id);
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
        public bool _03C23_InvCampo(DataTable parametri, ref DataTable griglia, ref int id, ref string messaggio)
        {
            messaggio = "";
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int giorno = _opI(parametri, "Giorno");
                int nCampi = Math.Max(1, _opI(parametri, "N_Campi"));
                int partenza = _opI(parametri, "SquadraPartenza");
                // Reads the previous day's sequence for the same turn, row by row and field by
                // field.
                DataTable precedente = _opQ("select s.PROGRESSIVO, s.CAMPO, s.SQUADRA from ordinetiro o, ordinetiro_squadre s where s.IDORDINETIRO=o.ID and o.IdGara=@p0 and o.Giorno=@p1 and o.MATPOM=@p2 order by s.PROGRESSIVO, s.CAMPO",
                    idgara, giorno - 1, _opMP(parametri));
                if (precedente.Rows.Count == 0) { messaggio = "Ordine di tiro del giorno " + (giorno - 1) + " non presente"; return false; }
                List<int[]> celle = new List<int[]>();
                // Starts at the lowest int so the first cell sets it; an empty sequence has
                // already returned.
                int righe = int.MinValue;
                int inizio = 1;
                bool partenzaTrovata = false;
                for (int i = 0; i < precedente.Rows.Count; i++)
                {
                    DataRow cellaPrecedente = precedente.Rows[i];
                    // Field index moves to the next one, wrapping: with 4 fields field 4 goes to 1
                    // and field 1 to 2.
                    int[] cella = { _opI(cellaPrecedente["PROGRESSIVO"]), _opI(cellaPrecedente["CAMPO"]) % nCampi + 1, _opI(cellaPrecedente["SQUADRA"]) };
                    celle.Add(cella);
                    if (cella[0] > righe) righe = cella[0];
                    // The first row holding the starting squad becomes row 1; if that squad is
                    // missing the rows stay as they were.
                    if (!partenzaTrovata && cella[2] == partenza)
                    {
                        inizio = cella[0];
                        partenzaTrovata = true;
                    }
                }
                // Rows rotate by the start: with 5 rows and start 3, row 3 becomes 1, row 5
                // becomes 3 and row 2 becomes 5.
                foreach (int[] cella in celle) cella[0] = (cella[0] - inizio + righe) % righe + 1;
                griglia = _opScriviSequenza(parametri, celle, ref id);
                return true;
            }
            catch (Exception ex)
            {
                // The exception message is also returned to the caller here, unlike the other
                // methods.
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
        public bool _03C41_PreparaOrdTir(DataTable parametri, DataTable sequenza, ref string[] otiRiga, ref DataTable griglia)
        {
            try
            {
                int giorno = _opI(parametri, "Giorno");
                // The sequence grid is expected to have Orario in column 0 and one column per
                // field after it.
                int nCampi = Math.Max(1, sequenza.Columns.Count - 1);
                DataTable giorni = _opQ("select Giorno, Numero_Serie from programma_giorni where IdProgramma=@p0 order by Giorno", _opI(parametri, "IdGara"));
                int primaSerie = 1;
                int nSerie = 0;
                for (int i = 0; i < giorni.Rows.Count; i++)
                {
                    // Series are numbered across days: the day's first series follows all series
                    // of earlier days, e.g. 4 series on day 1 make day 2 start at series 5.
                    if (_opI(giorni.Rows[i]["Giorno"]) < giorno) primaSerie += _opI(giorni.Rows[i]["Numero_Serie"]);
                    if (_opI(giorni.Rows[i]["Giorno"]) == giorno) nSerie += _opI(giorni.Rows[i]["Numero_Serie"]);
                }
                // righe della sequenza con almeno una squadra
                List<DataRow> righe = new List<DataRow>();
                // Only rows with at least one squad are kept, so empty time slots do not produce
                // series.
                for (int i = 0; i < sequenza.Rows.Count; i++)
                    for (int campo = 1; campo <= nCampi; campo++)
                        if (_opI(sequenza.Rows[i][campo]) > 0) { righe.Add(sequenza.Rows[i]); break; }
                griglia = new DataTable();
                griglia.Columns.Add("Orario");
                for (int campo = 1; campo <= nCampi; campo++) griglia.Columns.Add(sequenza.Columns[campo].ColumnName);
                bool primaPerSerie = _opS(parametri, "PrimaPerSerie") == "S";
                // Without a DateTime OraInizio the grid starts at 09:00 today.
                DateTime ora = _opV(parametri, "OraInizio") is DateTime ? (DateTime)_opV(parametri, "OraInizio") : DateTime.Today.AddHours(9);
                // One grid row per kept sequence row and series. With PrimaPerSerie "S" the rows
                // cycle and the series step grows every full cycle; otherwise each row repeats for
                // all its series before the next.
                for (int k = 0; k < righe.Count * nSerie; k++)
                {
                    DataRow riga = primaPerSerie ? righe[k % righe.Count] : righe[k / nSerie];
                    int passo = primaPerSerie ? k / righe.Count : k % nSerie;
                    DataRow nuovaRiga = griglia.NewRow();
                    nuovaRiga[0] = ora.ToString("HH:mm");
                    for (int campo = 0; campo < nCampi; campo++)
                    {
                        // Each series moves every squad one field on: for output field c the squad
                        // is taken from source field c-passo, wrapping; e.g. with 3 fields and
                        // passo 1, field 1 gets the squad that was on field 3.
                        int squadra = _opI(riga[1 + ((campo - passo) % nCampi + nCampi) % nCampi]);
                        if (squadra > 0) nuovaRiga[campo + 1] = squadra + " - " + (primaSerie + passo);
                    }
                    // otiRiga gets the time of each row only as far as its length allows.
                    if (otiRiga != null && k < otiRiga.Length) otiRiga[k] = nuovaRiga[0].ToString();
                    // The first row lasts DurataPrima (Durata when missing), later rows Durata.
                    ora = ora.AddMinutes(k == 0 ? _opI(parametri, "DurataPrima", _opI(parametri, "Durata")) : _opI(parametri, "Durata"));
                    griglia.Rows.Add(nuovaRiga);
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
            DataTable programma = _opQ("select * from programma where id=@p0", idgara);
            // Physical field of the field index, taken from the list of the first indiceCampo
            // fields.
            int fisico = _opCampi(idgara, indiceCampo)[indiceCampo - 1];
            // Date is the programme's start date moved to the day, or today when no start date is
            // set.
            DateTime data = programma.Rows[0]["Data_Inizio"] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(programma.Rows[0]["Data_Inizio"]).AddDays(giorno - 1);
            DataTable esistente = _opQ("select ID from batterie where idgara=@p0 and Squadra=@p1 and Serie=@p2", idgara, squadra, serie);
            // The battery counter grows for each stored cell, whether the battery is new or moved,
            // so numbers follow the order of the calls.
            batteria++;
            // A battery for the same squad and series is only moved to the new day, field, number
            // and time; its shooter positions are left as they are.
            if (esistente.Rows.Count > 0)
            {
                _opX("update batterie set giorno=@p0, Campo=@p1, CampoFisico=@p2, Batteria=@p3, orario=@p4, data=@p5 where ID=@p6", giorno, indiceCampo, fisico, batteria, orario, data, esistente.Rows[0]["ID"]);
                return;
            }
            int idBatteria = _opX("insert into batterie (idgara, Anno, Gara, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, MaxComponenti, npiattelli, Stato, flag_stato) " +
                "values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,0,0)", idgara, programma.Rows[0]["Anno"], programma.Rows[0]["Gara"], giorno, indiceCampo, fisico,
                batteria, squadra, serie, orario, data, _opMaxComp(), programma.Rows[0]["PiattelliSerie"]);
            // A new battery gets a copy of the squad's shooters for the day, with their positions
            // and bibs and empty scores.
            _opX("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni, zeri, Piattelli1, Piattelli2) " +
                "select @p0, g.N_Posizione, i.Progressivo, i.Reiscrizione, g.Pettorale, 0, 0, '', '' from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id " +
                "where i.IdGara=@p1 and g.Giorno=@p2 and g.N_Squadra=@p3 order by g.N_Posizione", idBatteria, idgara, giorno, squadra);
        }

        /// <summary>Memorizza l'ordine di tiro della griglia (celle "squadra - serie") nelle batterie del giorno.</summary>
        public bool _03C45_ScriviOrdTir(DataTable parametri, DataTable griglia)
        {
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int giorno = _opI(parametri, "Giorno");
                int batteria = 0;
                // Cells are read row by row and field by field; the column index is the field
                // index passed on.
                foreach (DataRow riga in griglia.Rows)
                    for (int campo = 1; campo < griglia.Columns.Count; campo++)
                    {
                        string[] squadraSerie = Convert.ToString(riga[campo]).Split('-');
                        // Cells without a positive squad number before the "-" are skipped.
                        if (_opI(squadraSerie[0].Trim()) <= 0) continue;
                        // Without a "-" part the series comes from SerieIniz, default "1".
                        _opScriviBatteria(idgara, giorno, campo, _opI(squadraSerie[0].Trim()), squadraSerie.Length > 1 ? squadraSerie[1].Trim() : _opS(parametri, "SerieIniz", "1"), Convert.ToString(riga[0]), ref batteria);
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
        public bool _03C61_ScriviOtiMan(DataTable parametri, DataTable righe)
        {
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int giorno = _opI(parametri, "Giorno");
                int nCampi = _opI(parametri, "N_Campi");
                int batteria = 0;
                // Comments of the day are always rewritten; batteries are updated or added through
                // _opScriviBatteria, not deleted first.
                _opX("delete from batteriecommento where IDGARA=@p0 and Giorno=@p1", idgara, giorno);
                // Rows are handled in order of Orario, which drives the battery numbering.
                foreach (DataRow riga in righe.Select("", "Orario"))
                {
                    string orario = Convert.ToString(riga["Orario"]);
                    if (_opI(riga["Tipo"]) == 2)
                    {
                        _opX("insert into batteriecommento (anno, gara, Giorno, IDGARA, orario, Riga) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                            _opI(parametri, "Anno"), _opI(parametri, "Gara"), giorno, idgara, orario, Convert.ToString(riga["Commento"]));
                        continue;
                    }
                    // Fields without Squadra<n> columns or without a positive squad are skipped;
                    // Serie<n> gives the series text.
                    for (int campo = 1; campo <= nCampi; campo++)
                        if (righe.Columns.Contains("Squadra" + campo) && _opI(riga["Squadra" + campo]) > 0)
                            _opScriviBatteria(idgara, giorno, campo, _opI(riga["Squadra" + campo]), Convert.ToString(riga["Serie" + campo]).Trim(), orario, ref batteria);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "UserController", "_03C61_ScriviOtiMan", ex.Message);
                return false;
            }
        }

        /// <summary>Elimina l'ordine di tiro del giorno: batterie delle serie (con posizioni) e sequenza; eliminate = batterie eliminate.</summary>
        public bool _03C_EliminaOrdineDiTiro(DataTable parametri, ref int eliminate)
        {
            try
            {
                int idgara = _opI(parametri, "IdGara");
                int giorno = _opI(parametri, "Giorno");
                // solo le serie di qualificazione: finali e spareggi del giorno restano
                _opX("delete bp from batterie_posizione bp join batterie b on b.ID=bp.idBatteria where b.idgara=@p0 and b.giorno=@p1 and b.Serie regexp '^[0-9]+$'", idgara, giorno);
                // eliminate gets the count returned for the battery deletion.
                eliminate = _opX("delete from batterie where idgara=@p0 and giorno=@p1 and Serie regexp '^[0-9]+$'", idgara, giorno);
                // Sequences of every turn of the day are removed, squad rows before headers.
                _opX("delete from ordinetiro_squadre where IDORDINETIRO in (select ID from ordinetiro where IdGara=@p0 and Giorno=@p1)", idgara, giorno);
                _opX("delete from ordinetiro where IdGara=@p0 and Giorno=@p1", idgara, giorno);
                // The day's shooting-order flag in tracking is reset.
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
