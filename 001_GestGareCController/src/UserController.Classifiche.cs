/*
 * Builds ranking and prize tables from the iscrizioni and batterie tables through _opQ queries.
 * _05_CalcolaClassifica reads entries and battery results, sorts them with _05_ConfrontaTiratori
 * and returns an untyped DataTable in rank order. The team, multi-competition and prize
 * calculations all start from that table instead of querying results again. Public instance
 * methods forward to static _VS methods, which choose filters and column sets. Calculations catch
 * every exception and return null; callers that then read the null table fail inside their own try
 * and return null as well. Only the methods that write or allot reserved prizes pass errors to
 * _99_ScriviErrore.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MySql.Data.MySqlClient;

namespace GestGareC_Controller
{
    // Impostazioni della classifica su più gare (MainWindow.piugare). "-" o "" = nessun filtro.
    public class PiuGareImpostazioni
    {
        /// <summary>
        /// Each entry is split on '-' and its first two parts are read as year and competition. An
        /// entry without '-' throws, and _10_ClassificaPiùGare returns null.
        /// </summary>
        public string[] gare = new string[0];   // "Anno-Gara"
        /// <summary>
        /// fucili and cartucce start as "", which _10_Tutti treats exactly like "-".
        /// </summary>
        public string categorie = "-", qualifiche = "-", classifichespeciali = "-", categoriesquadra = "-", fucili = "", cartucce = "";
        /// <summary>
        /// Both are strings read through _opI; numerogare is then raised to at least 1.
        /// </summary>
        public string numerogare = "1", serie = "1";
        /// <summary>
        /// Each option is on only when its value is true, so null behaves like false.
        /// </summary>
        public bool? escludifuoriregione, esclusigareinferiore, primaiscrizione, risultatoprimaiscrizione, rotturacatqua, stessadata;
        /// <summary>
        /// tipoclassifica 0 ranks individuals; any value of 1 or more takes the team path.
        /// </summary>
        public int fucilicartucce, tipoclassifica, modalitaclassifica;
    }

    // Classifiche e premi. Le righe tornano già in ordine di classifica (posizione = indice + 1).
    public partial class UserController
    {
        #region conversioni
        /// <summary>
        /// A comma becomes a dot before parsing with invariant culture, so "12,50" and "12.50" both
        /// give 12.50. Text with both separators, such as "1.234,5", becomes "1.234.5", fails to
        /// parse and gives 0, as does any non-numeric text.
        /// </summary>
        private static decimal _05_Dec(object valore)
        {
            decimal numero;
            string testo = Convert.ToString(valore).Trim().Replace(',', '.');
            return decimal.TryParse(testo, NumberStyles.Any, CultureInfo.InvariantCulture, out numero) ? numero : 0;
        }
        #endregion

        #region classifica individuale
        /// <summary>
        /// One entry (Progressivo plus Reiscrizione) with its results added up while the battery
        /// rows are scanned.
        /// </summary>
        private class RigaTiratore
        {
            public DataRow Iscr;
            /// <summary>
            /// SerieF sums F batteries and SerieT sums the trophy batteries; Totale sums only the
            /// numeric series that pass the filters.
            /// </summary>
            public int Progressivo, Reiscrizione, Totale, SerieF, SerieT;
            public Dictionary<int, int> Serie = new Dictionary<int, int>();      // serie di qualifica (o campo) -> buoni
            public List<int> ShootIn = new List<int>();
            public List<int> ShootOff = new List<int>();
            /// <summary>
            /// Issf holds running totals: step scores 10 then 9 are stored as 10, 19, so the last
            /// item is the final score.
            /// </summary>
            public List<int> Issf = new List<int>();
            public List<int> TrofeoSp = new List<int>();
            public bool HaFinale, HaTrofeo;
            /// <summary>
            /// Pettorale keeps the last non-zero bib met in battery order.
            /// </summary>
            public string Pettorale = "";
        }

        /// <summary>
        /// Joins with single spaces: [24, 25] gives "24 25" and an empty list gives "".
        /// _05_SommaColpi later adds these numbers back up.
        /// </summary>
        private static string _05_Unisci(List<int> valori) { return string.Join(" ", valori); }

        // Confronta due liste di colpi di spareggio, colpo per colpo: vince il primo valore più alto.
        private static int _05_ConfrontaLista(List<int> prima, List<int> seconda)
        {
            // A missing shot counts as -1, so it loses to any recorded value. The result is
            // negative when prima ranks first: [3, 2] against [3, 4] gives 1 at the second shot,
            // putting seconda ahead.
            for (int i = 0; i < Math.Max(prima.Count, seconda.Count); i++)
            {
                int colpoPrima = i < prima.Count ? prima[i] : -1;
                int colpoSeconda = i < seconda.Count ? seconda[i] : -1;
                if (colpoPrima != colpoSeconda) return colpoSeconda.CompareTo(colpoPrima);
            }
            return 0;
        }

        // Vero se una delle coppie categoria/qualifica ammette l'iscritto ("" = tutte).
        private static bool _05_CatQuaAmmessa(List<string[]> catqua, string categoria, string qualifica)
        {
            // Each pair is {categoria, qualifica}. An empty list admits nobody, so callers that
            // mean "no restriction" test Count first.
            foreach (string[] ammessa in catqua)
                if ((ammessa[0] == "" || ammessa[0] == categoria) && (ammessa[1] == "" || ammessa[1] == qualifica)) return true;
            return false;
        }

        // Ordine: (classifica con finale) i finalisti prima, per passi ISSF superati e punteggio finale;
        // poi totale, shoot-in, shoot-off e, a parità, le colonne di spareggio.
        private static int _05_ConfrontaTiratori(RigaTiratore primo, RigaTiratore secondo, string trofeo, bool finale, List<int> spareggio)
        {
            // A negative result puts primo first. Each criterion is checked only when all earlier
            // ones tie.
            int confronto;
            if (!string.IsNullOrEmpty(trofeo))
            {
                // For a trophy ranking, the trophy total and its tie-break shots decide before
                // anything else.
                if ((confronto = secondo.SerieT.CompareTo(primo.SerieT)) != 0) return confronto;
                if ((confronto = _05_ConfrontaLista(primo.TrofeoSp, secondo.TrofeoSp)) != 0) return confronto;
            }
            if (finale)
            {
                // bool.CompareTo orders true after false, so comparing secondo to primo puts
                // finalists ahead of non-finalists.
                if ((confronto = secondo.HaFinale.CompareTo(primo.HaFinale)) != 0) return confronto;
                if (primo.HaFinale)
                {
                    // Reaching more ISSF steps ranks higher whatever the score. Equal step counts
                    // then compare the final figure: the last running total, or Totale + SerieF
                    // without steps (120 + 22 = 142).
                    if ((confronto = secondo.Issf.Count.CompareTo(primo.Issf.Count)) != 0) return confronto;
                    int finalePrimo = primo.Issf.Count > 0 ? primo.Issf[primo.Issf.Count - 1] : primo.Totale + primo.SerieF;
                    int finaleSecondo = secondo.Issf.Count > 0 ? secondo.Issf[secondo.Issf.Count - 1] : secondo.Totale + secondo.SerieF;
                    if ((confronto = finaleSecondo.CompareTo(finalePrimo)) != 0) return confronto;
                    if ((confronto = _05_ConfrontaLista(primo.ShootOff, secondo.ShootOff)) != 0) return confronto;
                }
            }
            // Below the final, a higher qualification total ranks first, then shoot-in and
            // shoot-off shots.
            if ((confronto = secondo.Totale.CompareTo(primo.Totale)) != 0) return confronto;
            if ((confronto = _05_ConfrontaLista(primo.ShootIn, secondo.ShootIn)) != 0) return confronto;
            if ((confronto = _05_ConfrontaLista(primo.ShootOff, secondo.ShootOff)) != 0) return confronto;
            // The tie columns come in the order prepared by the caller. A series missing for an
            // entry counts as 0.
            foreach (int colonna in spareggio)
            {
                int seriePrimo = primo.Serie.ContainsKey(colonna) ? primo.Serie[colonna] : 0;
                int serieSecondo = secondo.Serie.ContainsKey(colonna) ? secondo.Serie[colonna] : 0;
                if ((confronto = serieSecondo.CompareTo(seriePrimo)) != 0) return confronto;
            }
            // The last fallback orders by Progressivo and then Reiscrizione, so equal entries get
            // a fixed order; List.Sort alone is not stable.
            return primo.Progressivo != secondo.Progressivo ? primo.Progressivo.CompareTo(secondo.Progressivo) : primo.Reiscrizione.CompareTo(secondo.Reiscrizione);
        }

        // Legge iscritti e risultati della gara e calcola la classifica.
        // gruppo > 0: solo le categorie/qualifiche del gruppo (gruppi_catqua); claSpe: solo gli iscritti a quella classifica
        // speciale; trofeo: solo chi ha tirato le batterie T/L% con quella descrizione; priorita: colonne Campo<n>.
        private static DataTable _05_CalcolaClassifica(int anno, int gara, int gruppo, string claSpe, string trofeo, string serieDa, string serieA,
            int limite, string squadra, bool finale, bool priorita, string giorno = "T", List<int> soloSerie = null, int togli = 0)
        {
            try
            {
                // serieDa below 1 is raised to 1, but serieA is not checked. If ultimaSerie ends
                // below primaSerie, no numeric series passes and every Totale stays 0.
                int primaSerie = _opI(serieDa);
                int ultimaSerie = _opI(serieA);
                if (primaSerie < 1) primaSerie = 1;
                DataTable iscritti = _opQ("select * from gestgaredb.iscrizioni where Anno = @p0 and Gara = @p1 order by Progressivo, Reiscrizione", anno, gara);
                // Rows come ordered by battery ID, then Posizione, so the shoot-in, shoot-off and
                // ISSF lists build up in battery-ID order. Rows with Progressivo 0 or less are
                // left out.
                DataTable risultati = _opQ("select b.ID, b.Serie, b.Descrizione, b.Campo, b.giorno, ifnull(b.GRUPPO, 0) GRUPPO, bp.Progressivo, bp.reiscrizione, bp.buoni, bp.pettorale " +
                    "from gestgaredb.batterie b, gestgaredb.batterie_posizione bp where bp.idBatteria = b.ID and b.Anno = @p0 and b.Gara = @p1 " +
                    "and bp.Progressivo > 0 order by b.ID, bp.Posizione", anno, gara);

                List<string[]> catqua = null;
                // gruppo 0 means no category or qualification filter, and also that only finals
                // with GRUPPO 0 count.
                if (gruppo > 0)
                {
                    catqua = new List<string[]>();
                    foreach (DataRow riga in _opQ("select c.* from gestgaredb.gruppi_catqua c, gestgaredb.gruppi g where c.idgruppi = g.id and g.Anno = @p0 and g.Gara = @p1 and g.Gruppo = @p2", anno, gara, gruppo).Rows)
                        catqua.Add(new[] { riga["Categoria"].ToString().Trim(), riga["Qualifica"].ToString().Trim() });
                }
                HashSet<string> speciali = null;
                if (!string.IsNullOrEmpty(claSpe))
                {
                    speciali = new HashSet<string>();
                    // Ids are stored as trimmed text so they can be compared with iscritto["id"]
                    // converted the same way.
                    foreach (DataRow riga in _opQ("select idIscrizioni from gestgaredb.iscrizioni_classifichespeciali where classifica_speciale = @p0", claSpe).Rows)
                        speciali.Add(riga["idIscrizioni"].ToString().Trim());
                }

                // Campi in ordine di sequenza per la classifica a priorità
                List<int> campi = new List<int>();
                // A field listed twice keeps its first place in the Sequenza order.
                if (priorita)
                    foreach (DataRow riga in _opQ("select c.Campo from gestgaredb.programma_campi c, gestgaredb.programma p where c.idprogramma = p.id and p.Anno = @p0 and p.Gara = @p1 order by c.Sequenza", anno, gara).Rows)
                        if (!campi.Contains(_opI(riga["Campo"]))) campi.Add(_opI(riga["Campo"]));

                Dictionary<string, RigaTiratore> tiratori = new Dictionary<string, RigaTiratore>();
                List<RigaTiratore> elenco = new List<RigaTiratore>();
                foreach (DataRow iscritto in iscritti.Rows)
                {
                    string categoria = iscritto["Categoria"].ToString().Trim();
                    string qualifica = iscritto["Qualifica"].ToString().Trim();
                    // A group with no gruppi_catqua rows leaves catqua empty, and then every entry
                    // is admitted.
                    if (catqua != null && catqua.Count > 0 && !_05_CatQuaAmmessa(catqua, categoria, qualifica)) continue;
                    if (speciali != null && !speciali.Contains(iscritto["id"].ToString().Trim())) continue;
                    if (!string.IsNullOrEmpty(squadra))
                    {
                        string squadraIscritto = iscritto["Squadra"].ToString().Trim();
                        // squadra matches either the bare team name or the full "Squadra -
                        // Cat_Squadra - Criteri_Squadra" text, such as "TeamX - A - 2".
                        if (squadra.Trim() != squadraIscritto && squadra.Trim() != (squadraIscritto + " - " + iscritto["Cat_Squadra"].ToString().Trim() + " - " + iscritto["Criteri_Squadra"].ToString().Trim()).Trim()) continue;
                    }
                    RigaTiratore tiratore = new RigaTiratore { Iscr = iscritto, Progressivo = _opI(iscritto["Progressivo"]), Reiscrizione = _opI(iscritto["Reiscrizione"]) };
                    // The "Progressivo-Reiscrizione" key links each battery row back to its entry;
                    // elenco keeps the iscrizioni order until the sort.
                    tiratori[tiratore.Progressivo + "-" + tiratore.Reiscrizione] = tiratore;
                    elenco.Add(tiratore);
                }

                // Risultati per tiratore: serie numeriche (o per campo), A shoot-in, B shoot-off, F finale, I..M passi ISSF
                // (cumulati), T/L.. e U trofeo e suo spareggio
                foreach (DataRow risultato in risultati.Rows)
                {
                    RigaTiratore tiratore;
                    // Results of entries removed by the filters above find no key and are ignored.
                    if (!tiratori.TryGetValue(_opI(risultato["Progressivo"]) + "-" + _opI(risultato["reiscrizione"]), out tiratore)) continue;
                    string serie = risultato["Serie"].ToString().Trim().ToUpper();
                    int buoni = _opI(risultato["buoni"]);
                    if (_opI(risultato["pettorale"]) > 0) tiratore.Pettorale = risultato["pettorale"].ToString().Trim();
                    int numeroSerie;
                    if (int.TryParse(serie, out numeroSerie))
                    {
                        // An empty or null soloSerie means every series in range counts.
                        if (numeroSerie < primaSerie || numeroSerie > ultimaSerie || (soloSerie != null && soloSerie.Count > 0 && !soloSerie.Contains(numeroSerie))) continue;
                        // The day filter applies only to numeric series: giorno "T" or "" keeps
                        // every day, and letter series are never filtered by day.
                        if (giorno != "T" && giorno != "" && risultato["giorno"].ToString().Trim() != giorno) continue;
                        // With priorita, series shot on the same field add together: 23 and 24 on
                        // field 2 give Serie[2] = 47.
                        int chiave = priorita ? _opI(risultato["Campo"]) : numeroSerie;
                        tiratore.Serie[chiave] = (tiratore.Serie.ContainsKey(chiave) ? tiratore.Serie[chiave] : 0) + buoni;
                        tiratore.Totale += buoni;
                    }
                    else if (serie == "A") tiratore.ShootIn.Add(buoni);
                    else if (serie == "B") tiratore.ShootOff.Add(buoni);
                    else if ((serie == "F" || ("IJKLM".Contains(serie) && serie.Length == 1)) && _opI(risultato["GRUPPO"]) != gruppo) continue;   // la finale è del suo gruppo
                    else if (serie == "F") { tiratore.SerieF += buoni; tiratore.HaFinale = true; }
                    else if ("IJKLM".Contains(serie) && serie.Length == 1) { tiratore.Issf.Add((tiratore.Issf.Count > 0 ? tiratore.Issf[tiratore.Issf.Count - 1] : 0) + buoni); tiratore.HaFinale = true; }
                    else if ((serie == "T" || serie.StartsWith("L")) && trofeo != "" && risultato["Descrizione"].ToString().Trim() == trofeo) { tiratore.SerieT += buoni; tiratore.HaTrofeo = true; }
                    else if (serie == "U" && trofeo != "" && risultato["Descrizione"].ToString().Trim() == trofeo) tiratore.TrofeoSp.Add(buoni);
                }
                // With a trophy, entries that never shot a matching trophy battery leave the
                // ranking.
                if (!string.IsNullOrEmpty(trofeo)) elenco.RemoveAll(tiratore => !tiratore.HaTrofeo);

                // colonne: i campi a priorità in ordine di sequenza, poi gli altri campi con risultati; altrimenti le serie 1..serieA
                List<int> colonne = new List<int>();
                if (priorita)
                {
                    List<int> altri = new List<int>();
                    foreach (RigaTiratore tiratore in elenco)
                        foreach (int campo in tiratore.Serie.Keys)
                            if (!altri.Contains(campo)) altri.Add(campo);
                    // Fields that have results but are missing from the sequence follow in
                    // ascending order after the sequenced ones.
                    altri.Sort();
                    colonne.AddRange(campi);
                    foreach (int campo in altri) if (!colonne.Contains(campo)) colonne.Add(campo);
                }
                else
                    for (int serie = 1; serie <= ultimaSerie; serie++) colonne.Add(serie);
                // a parità: campi a priorità nell'ordine di sequenza, serie dall'ultima alla prima
                List<int> spareggio = new List<int>(colonne);
                // Series ties are broken from the last series back: with serieA 3, series 3 is
                // compared, then 2, then 1. Fields keep their sequence order.
                if (!priorita) spareggio.Reverse();
                // The sort must come before the de-duplication below, which keeps the first, and
                // so the best, row of each Progressivo.
                elenco.Sort((primo, secondo) => _05_ConfrontaTiratori(primo, secondo, trofeo, finale, spareggio));
                // "Reiscritti con più posizioni in classifica" (programma.FlagReiClass = S); altrimenti solo la migliore iscrizione
                DataTable programma = _opQ("select FlagReiClass from gestgaredb.programma where Anno = @p0 and Gara = @p1", anno, gara);
                // Without flag S, or with no programma row, only the best entry of each shooter
                // stays: if 12-0 has 95 and 12-1 has 97, only 12-1 is listed.
                if (programma.Rows.Count == 0 || programma.Rows[0]["FlagReiClass"].ToString().Trim() != "S")
                {
                    HashSet<int> presi = new HashSet<int>();
                    List<RigaTiratore> migliori = new List<RigaTiratore>();
                    foreach (RigaTiratore tiratore in elenco) if (presi.Add(tiratore.Progressivo)) migliori.Add(tiratore);
                    elenco = migliori;
                }
                // limite 0 or less keeps everyone. The cut comes after de-duplication, so it
                // counts shooters, not entries.
                if (limite > 0 && elenco.Count > limite) elenco.RemoveRange(limite, elenco.Count - limite);

                // Every column is untyped text, so readers convert values themselves.
                DataTable dt = new DataTable();
                foreach (string colonna in new[] { "Progressivo", "Reiscrizione", "Tiratore", "Categoria", "Qualifica" }) dt.Columns.Add(colonna);
                foreach (int colonna in colonne) dt.Columns.Add((priorita ? "Campo" : "Serie") + colonna);
                // togli: colonne finali lasciate fuori, come le leggono le stampe (classifica 1, a priorità 2, speciale 3)
                string[] colonneFinali = { "SerieA", "TotaleQualifica", "SerieF", "TotaleFinale", "ISSF Step 1", "ISSF Step 2", "ISSF Step 3", "ISSF Step 4", "ISSF Step 5",
                    "SerieB", "Pettorale", "Squadra", "Cat_Squadra", "Tessera", "Criteri_Squadra", "Nazione", "Fucile", "Cartucce" };
                // togli drops names from the end of the list: 1 drops Cartucce, 2 also drops
                // Fucile, 3 also drops Nazione. The copy loop below fills only the columns that
                // exist.
                for (int i = 0; i < colonneFinali.Length - togli; i++) dt.Columns.Add(colonneFinali[i]);
                // Trophy columns come last, after the optional trailing ones.
                if (!string.IsNullOrEmpty(trofeo)) { dt.Columns.Add("SerieT"); dt.Columns.Add("SerieU"); }
                foreach (RigaTiratore tiratore in elenco)
                {
                    DataRow riga = dt.NewRow();
                    riga["Progressivo"] = tiratore.Progressivo.ToString();
                    riga["Reiscrizione"] = tiratore.Reiscrizione.ToString();
                    riga["Tiratore"] = tiratore.Iscr["Cognome_Nome"].ToString().Trim();
                    foreach (string colonna in new[] { "Categoria", "Qualifica", "Squadra", "Cat_Squadra", "Tessera", "Criteri_Squadra", "Nazione", "Fucile", "Cartucce" })
                        if (dt.Columns.Contains(colonna)) riga[colonna] = tiratore.Iscr[colonna].ToString().Trim();
                    // A series with no result shows "" rather than 0.
                    foreach (int colonna in colonne) riga[(priorita ? "Campo" : "Serie") + colonna] = tiratore.Serie.ContainsKey(colonna) ? tiratore.Serie[colonna].ToString() : "";
                    riga["SerieA"] = _05_Unisci(tiratore.ShootIn);
                    riga["TotaleQualifica"] = tiratore.Totale.ToString();
                    riga["SerieB"] = _05_Unisci(tiratore.ShootOff);
                    riga["Pettorale"] = tiratore.Pettorale;
                    // TotaleFinale starts as the qualification total and is replaced below only
                    // when a final is counted.
                    riga["TotaleFinale"] = tiratore.Totale.ToString();
                    if (finale)
                    {
                        // SerieF is shown when positive, or for a finalist with no ISSF steps even
                        // if it is 0. TotaleFinale then becomes qualification plus final.
                        if (tiratore.SerieF > 0 || (tiratore.HaFinale && tiratore.Issf.Count == 0)) { riga["SerieF"] = tiratore.SerieF.ToString(); riga["TotaleFinale"] = (tiratore.Totale + tiratore.SerieF).ToString(); }
                        // Only the first five steps get columns; further steps still count in the
                        // sort.
                        for (int i = 0; i < tiratore.Issf.Count && i < 5; i++) riga["ISSF Step " + (i + 1)] = tiratore.Issf[i].ToString();
                        // When steps exist, TotaleFinale is the last running total alone, not
                        // added to the qualification score.
                        if (tiratore.Issf.Count > 0) riga["TotaleFinale"] = tiratore.Issf[tiratore.Issf.Count - 1].ToString();
                    }
                    if (!string.IsNullOrEmpty(trofeo)) { riga["SerieT"] = tiratore.SerieT.ToString(); riga["SerieU"] = _05_Unisci(tiratore.TrofeoSp); }
                    dt.Rows.Add(riga);
                }
                return dt;
            }
            catch (Exception)
            {
                // Any failure, including a query error or a missing column, gives null instead of
                // a partial table.
                return null;
            }
        }

        public DataTable _05_Classifica(int anno, int gara, int gruppo, string serieDa, string serieA, int limite = 0, string squadra = "", bool b8 = false, string s9 = "T", bool finale = true, int i11 = -1)
        {
            return _05_Classifica_VS(anno, gara, gruppo, serieDa, serieA, limite, squadra, b8, s9, finale, i11);
        }
        public static DataTable _05_Classifica_VS(int anno, int gara, int gruppo, string serieDa, string serieA, int limite = 0, string squadra = "", bool b8 = false, string s9 = "T", bool finale = true, int i11 = -1)
        {
            // No special ranking, no trophy and no day are passed, so every day counts. togli 1
            // leaves out the Cartucce column.
            return _05_CalcolaClassifica(anno, gara, gruppo, "", "", serieDa, serieA, limite, squadra, finale, false, togli: 1);
        }
        public DataTable _05_ClassificaPriorita(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, bool b8)
        {
            return _05_ClassificaPriorita_VS(anno, gara, gruppo, serieDa, serieA, limite, squadra, b8);
        }
        /// <summary>
        /// togli 2 leaves out Fucile and Cartucce, and the columns are named Campo&lt;n&gt;, one
        /// for each field.
        /// </summary>
        public static DataTable _05_ClassificaPriorita_VS(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, bool b8)
        {
            // la classifica a priorità non riceve la scelta "finale": solo qualificazione, parità decise dai campi
            return _05_CalcolaClassifica(anno, gara, gruppo, "", "", serieDa, serieA, limite, squadra, false, true, togli: 2);
        }
        public DataTable _05_ClassificaSpeciale(int anno, int gara, string codiceClaSpe, string serieDa, string serieA, int limite)
        {
            return _05_ClassificaSpeciale_VS(anno, gara, codiceClaSpe, serieDa, serieA, limite);
        }
        /// <summary>
        /// gruppo is 0, so only finals whose battery GRUPPO is 0 count. togli 3 leaves out Nazione,
        /// Fucile and Cartucce.
        /// </summary>
        public static DataTable _05_ClassificaSpeciale_VS(int anno, int gara, string codiceClaSpe, string serieDa, string serieA, int limite)
        {
            return _05_CalcolaClassifica(anno, gara, 0, codiceClaSpe, "", serieDa, serieA, limite, "", true, false, togli: 3);
        }
        public DataTable _05_Classifica_trofei(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, string trofeo, bool finale)
        {
            return _05_Classifica_trofei_VS(anno, gara, gruppo, serieDa, serieA, limite, squadra, trofeo, finale);
        }
        /// <summary>
        /// A null trofeo becomes "", which turns off both the trophy filter and the trophy columns.
        /// </summary>
        public static DataTable _05_Classifica_trofei_VS(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, string trofeo, bool finale)
        {
            return _05_CalcolaClassifica(anno, gara, gruppo, "", trofeo ?? "", serieDa, serieA, limite, squadra, finale, false, togli: 1);
        }
        #endregion

        #region classifiche a squadre
        private class RigaSquadra
        {
            /// <summary>
            /// Membri lists every team member in individual-ranking order. Contano holds the first
            /// N of them, the members whose scores make up the team total.
            /// </summary>
            public List<DataRow> Membri, Contano;
            public int Totale, ShootIn, ShootOff;
            /// <summary>
            /// Passi holds running team totals for each mixed-final step, once they have been
            /// accumulated.
            /// </summary>
            public List<int> Passi;
        }

        // Somma dei colpi scritti separati da spazi ("1 2" = 3).
        private static int _05_SommaColpi(object colpi)
        {
            int somma = 0;
            // Used to add back up the space-joined shoot-in and shoot-off text written by
            // _05_Unisci, giving one number per member.
            foreach (string colpo in colpi.ToString().Split(' ')) somma += _opI(colpo);
            return somma;
        }

        // Righe dei componenti, poi una riga riepilogo per squadra (Posizione valorizzata solo lì).
        private static DataTable _05_CalcolaSquadre(int anno, int gara, string serieDa, string serieA, string catSquadra, bool priorita, bool mixed, bool finale)
        {
            // Reads the individual table with no filters and no limit, so all columns, including
            // Squadra and Criteri_Squadra, are present. Finals are counted only for mixed-team
            // finals.
            DataTable individuale = _05_CalcolaClassifica(anno, gara, 0, "", "", serieDa, serieA, 0, "", mixed && finale, priorita);
            if (individuale == null) return null;
            try
            {
                Dictionary<int, int> componenti = new Dictionary<int, int>();
                HashSet<int> accettaInferiore = new HashSet<int>();   // criteri con AccettaNumeroInferiore: in classifica anche le squadre incomplete
                // Maps each criterion id to its required member count and notes which criteria
                // accept short teams.
                foreach (DataRow criterio in _opQ("select id, N_Componenti, ifnull(AccettaNumeroInferiore, 0) + 0 from gestgaredb.criterisquadre where Anno = @p0 and Gara = @p1", anno, gara).Rows)
                {
                    componenti[_opI(criterio[0])] = _opI(criterio[1]);
                    if (_opI(criterio[2]) != 0) accettaInferiore.Add(_opI(criterio[0]));
                }
                // Passi della finale a squadre miste (batterie X), per squadra e per tiratore (Progressivo-Reiscrizione)
                Dictionary<string, List<int>> passiX = new Dictionary<string, List<int>>();
                if (mixed && finale)
                {
                    DataTable finaleMista = _opQ("select b.ID, bp.Progressivo, bp.reiscrizione, bp.buoni from gestgaredb.batterie b, gestgaredb.batterie_posizione bp " +
                        "where bp.idBatteria = b.ID and b.Anno = @p0 and b.Gara = @p1 and b.Serie = 'X' order by b.ID", anno, gara);
                    // Step index is the order of first appearance of each X battery by ID:
                    // batteries 40, 41 and 43 become steps 0, 1 and 2.
                    List<int> batterieX = new List<int>();
                    for (int i = 0; i < finaleMista.Rows.Count; i++)
                        if (!batterieX.Contains(_opI(finaleMista.Rows[i]["ID"]))) batterieX.Add(_opI(finaleMista.Rows[i]["ID"]));
                    foreach (DataRow rigaFinale in finaleMista.Rows)
                    {
                        DataRow membro = null;
                        for (int i = 0; i < individuale.Rows.Count && membro == null; i++)
                            if (individuale.Rows[i]["Progressivo"].ToString() == rigaFinale["Progressivo"].ToString().Trim() &&
                                individuale.Rows[i]["Reiscrizione"].ToString() == rigaFinale["reiscrizione"].ToString().Trim()) membro = individuale.Rows[i];
                        // X-battery shooters missing from the individual table are skipped.
                        if (membro == null) continue;
                        // Each X result is added twice, under the team key and under the member's
                        // own key, so both can show step scores.
                        foreach (string chiave in new[] { membro["Squadra"] + "|" + membro["Cat_Squadra"], membro["Progressivo"] + "-" + membro["Reiscrizione"] })
                        {
                            if (!passiX.ContainsKey(chiave)) passiX[chiave] = new List<int>();
                            // The list is padded with zeros up to the step index, so a step a team
                            // did not shoot stays 0.
                            int passo = batterieX.IndexOf(_opI(rigaFinale["ID"]));
                            while (passiX[chiave].Count <= passo) passiX[chiave].Add(0);
                            // Scores of members in the same battery add up into the team's step
                            // total; they become running totals only later.
                            passiX[chiave][passo] += _opI(rigaFinale["buoni"]);
                        }
                    }
                }
                // Only names with a digit after the five-letter prefix are kept: "Serie12" or
                // "Campo4" pass, while "SerieA" or "SerieF" do not.
                List<string> serie = new List<string>();
                foreach (DataColumn colonna in individuale.Columns)
                    if (colonna.ColumnName.StartsWith(priorita ? "Campo" : "Serie") && colonna.ColumnName.Length > 5 && char.IsDigit(colonna.ColumnName[5])) serie.Add(colonna.ColumnName);

                // componenti per squadra (Squadra|Cat_Squadra), già in ordine di classifica individuale
                List<string> chiavi = new List<string>();
                Dictionary<string, List<DataRow>> membriSquadra = new Dictionary<string, List<DataRow>>();
                for (int i = 0; i < individuale.Rows.Count; i++)
                {
                    DataRow tiratore = individuale.Rows[i];
                    // Entries without a team are skipped, and a catSquadra filter must match
                    // Cat_Squadra exactly after trimming.
                    if (tiratore["Squadra"].ToString() == "" || (!string.IsNullOrEmpty(catSquadra) && tiratore["Cat_Squadra"].ToString() != catSquadra.Trim())) continue;
                    // The key joins name and category, so one team name in two categories ranks as
                    // two separate teams.
                    string chiave = tiratore["Squadra"] + "|" + tiratore["Cat_Squadra"];
                    if (!membriSquadra.ContainsKey(chiave))
                    {
                        membriSquadra[chiave] = new List<DataRow>();
                        chiavi.Add(chiave);
                    }
                    membriSquadra[chiave].Add(tiratore);
                }
                List<RigaSquadra> squadre = new List<RigaSquadra>();
                foreach (string chiave in chiavi)
                {
                    List<DataRow> membri = membriSquadra[chiave];
                    // The criterion is read from the team's best-placed member.
                    int criterio = _opI(membri[0]["Criteri_Squadra"]);
                    int numero;
                    // A team with fewer members than its criterion requires is dropped, unless the
                    // criterion accepts fewer. An unknown criterion leaves numero at 0, so the
                    // team is kept with every member counting.
                    if (componenti.TryGetValue(criterio, out numero) && membri.Count < numero && !accettaInferiore.Contains(criterio)) continue;
                    RigaSquadra squadra = new RigaSquadra { Membri = membri, Contano = membri };
                    // With N = 3 and five members, only the three best-placed add to the total,
                    // but all five are listed.
                    if (numero > 0 && membri.Count > numero) squadra.Contano = membri.GetRange(0, numero);
                    squadra.Passi = passiX.ContainsKey(chiave) ? passiX[chiave] : new List<int>();
                    // Turns step scores into running totals in place: [20, 18, 19] becomes [20,
                    // 38, 57].
                    for (int i = 1; i < squadra.Passi.Count; i++) squadra.Passi[i] += squadra.Passi[i - 1];
                    // Totale counts only the counting members, while shoot-in and shoot-off sums
                    // include every member.
                    foreach (DataRow membro in squadra.Contano) squadra.Totale += _opI(membro["TotaleQualifica"]);
                    foreach (DataRow membro in membri)
                    {
                        squadra.ShootIn += _05_SommaColpi(membro["SerieA"]);
                        squadra.ShootOff += _05_SommaColpi(membro["SerieB"]);
                    }
                    squadre.Add(squadra);
                }
                // For mixed finals, more steps reached and then the last running total decide.
                // After that a higher Totale wins, then a higher shoot-off sum; teams still tied
                // may come out in either order.
                squadre.Sort((prima, seconda) =>
                {
                    int confronto;
                    if (mixed && finale)
                    {
                        if ((confronto = seconda.Passi.Count.CompareTo(prima.Passi.Count)) != 0) return confronto;
                        if (prima.Passi.Count > 0 && (confronto = seconda.Passi[seconda.Passi.Count - 1].CompareTo(prima.Passi[prima.Passi.Count - 1])) != 0) return confronto;
                    }
                    if ((confronto = seconda.Totale.CompareTo(prima.Totale)) != 0) return confronto;
                    return seconda.ShootOff.CompareTo(prima.ShootOff);
                });

                DataTable dt = new DataTable();
                foreach (string colonna in new[] { "Posizione", "Squadra", "Categoria_Squadra", "Nominativo", "Categoria", "Qualifica" }) dt.Columns.Add(colonna);
                // In priority tables "Campo4" becomes "C4".
                foreach (string colonna in serie) dt.Columns.Add(priorita ? "C" + colonna.Substring(5) : colonna);
                foreach (string colonna in new[] { "Totale", "Sp", "Tessera", "Pettorale", "Nazione", "Progressivo", "Reiscrizione" }) dt.Columns.Add(colonna);
                if (mixed)
                    foreach (string colonna in new[] { "SerieA", "SerieB", "TotaleQualifica", "TotaleFinale", "ISSF Step 1", "ISSF Step 2", "ISSF Step 3", "ISSF Step 4", "ISSF Step 5",
                        "Shoot IN", "Step1", "Step2", "Step3", "Totale Finale", "Shoot OFF" }) dt.Columns.Add(colonna);
                // posizione counts teams only; member rows leave Posizione empty, and that is how
                // readers tell them from summary rows.
                int posizione = 0;
                foreach (RigaSquadra squadra in squadre)
                {
                    posizione++;
                    foreach (DataRow membro in squadra.Membri)
                    {
                        DataRow riga = dt.NewRow();
                        riga["Nominativo"] = membro["Tiratore"];
                        foreach (string colonna in new[] { "Categoria", "Qualifica", "Tessera", "Pettorale", "Nazione", "Progressivo", "Reiscrizione" }) riga[colonna] = membro[colonna];
                        foreach (string colonna in serie) riga[priorita ? "C" + colonna.Substring(5) : colonna] = membro[colonna];
                        riga["Totale"] = membro["TotaleQualifica"];
                        // For members, Sp shows the shoot-off text ("24 25"); the summary row
                        // shows the summed number.
                        riga["Sp"] = membro["SerieB"];
                        if (mixed)
                        {
                            foreach (string colonna in new[] { "SerieA", "SerieB", "TotaleQualifica", "TotaleFinale", "ISSF Step 1", "ISSF Step 2", "ISSF Step 3", "ISSF Step 4", "ISSF Step 5" }) riga[colonna] = membro[colonna];
                            // anche il tiratore ha i suoi valori di finale (le classifiche statiche li scrivono come numeri)
                            string chiaveMembro = membro["Progressivo"] + "-" + membro["Reiscrizione"];
                            List<int> passiMembro = passiX.ContainsKey(chiaveMembro) ? passiX[chiaveMembro] : new List<int>();
                            // Builds running totals in place on the member's own list, keyed by
                            // Progressivo-Reiscrizione, which appears once per table.
                            for (int i = 1; i < passiMembro.Count; i++) passiMembro[i] += passiMembro[i - 1];
                            riga["Shoot IN"] = _05_SommaColpi(membro["SerieA"]).ToString();
                            // Only the first three steps get Step columns.
                            for (int i = 0; i < 3; i++) riga["Step" + (i + 1)] = i < passiMembro.Count ? passiMembro[i].ToString() : "";
                            // Without X results, Totale Finale falls back to the member's
                            // qualification total.
                            riga["Totale Finale"] = passiMembro.Count > 0 ? passiMembro[passiMembro.Count - 1].ToString() : membro["TotaleQualifica"].ToString();
                            riga["Shoot OFF"] = _05_SommaColpi(membro["SerieB"]).ToString();
                        }
                        dt.Rows.Add(riga);
                    }
                    // The summary row follows its members and carries the position, team and
                    // category, with an empty Nominativo.
                    DataRow riepilogo = dt.NewRow();
                    riepilogo["Posizione"] = posizione.ToString();
                    riepilogo["Squadra"] = squadra.Membri[0]["Squadra"];
                    riepilogo["Categoria_Squadra"] = squadra.Membri[0]["Cat_Squadra"];
                    riepilogo["Nominativo"] = "";
                    foreach (string colonna in serie)
                    {
                        int somma = 0;
                        // Series sums use only the counting members, matching the team Totale.
                        foreach (DataRow membro in squadra.Contano) somma += _opI(membro[colonna]);
                        riepilogo[priorita ? "C" + colonna.Substring(5) : colonna] = somma.ToString();
                    }
                    riepilogo["Totale"] = squadra.Totale.ToString();
                    riepilogo["Sp"] = squadra.ShootOff.ToString();
                    if (mixed)
                    {
                        riepilogo["Shoot IN"] = squadra.ShootIn.ToString();
                        for (int i = 0; i < 3; i++) riepilogo["Step" + (i + 1)] = i < squadra.Passi.Count ? squadra.Passi[i].ToString() : "";
                        // Without final steps, the team Totale Finale is the qualification total.
                        riepilogo["Totale Finale"] = squadra.Passi.Count > 0 ? squadra.Passi[squadra.Passi.Count - 1].ToString() : squadra.Totale.ToString();
                        riepilogo["Shoot OFF"] = squadra.ShootOff.ToString();
                    }
                    dt.Rows.Add(riepilogo);
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DataTable _05_ClassificheSquadraNew(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_ClassificheSquadra_VS(anno, gara, b3, serieDa, serieA, catSquadra);
        }
        /// <summary>
        /// Plain series columns with no final columns and no X batteries.
        /// </summary>
        public static DataTable _05_ClassificheSquadra_VS(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_CalcolaSquadre(anno, gara, serieDa, serieA, catSquadra, false, false, false);
        }
        public DataTable _05_ClassificheSquadraPrioritaNew(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_ClassificheSquadraPrioritaNew_VS(anno, gara, b3, serieDa, serieA, catSquadra);
        }
        /// <summary>
        /// Same layout, with field columns renamed C&lt;n&gt; and team totals taken from field
        /// scores.
        /// </summary>
        public static DataTable _05_ClassificheSquadraPrioritaNew_VS(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_CalcolaSquadre(anno, gara, serieDa, serieA, catSquadra, true, false, false);
        }
        public DataTable _05_ClassificheSquadraMixedTeam(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra, bool finale)
        {
            return _05_ClassificheSquadraMixedTeam_VS(anno, gara, b3, serieDa, serieA, catSquadra, finale);
        }
        /// <summary>
        /// Adds the mixed-final columns; X batteries are read only when finale is true.
        /// </summary>
        public static DataTable _05_ClassificheSquadraMixedTeam_VS(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra, bool finale)
        {
            return _05_CalcolaSquadre(anno, gara, serieDa, serieA, catSquadra, false, true, finale);
        }
        #endregion

        #region classifica su più gare
        private class RigaPiuGare
        {
            /// <summary>
            /// Chiave is the tessera, the name or the team name. Ordine groups by category and
            /// qualification, and Migliori lists the competitions that count.
            /// </summary>
            public string Chiave, Ordine;
            public Dictionary<string, int> Punti;
            public List<string> Migliori;
            public int Totale;
        }

        // "-" o "" = nessun filtro
        private static bool _10_Tutti(string valore)
        {
            // Both "" and "-" mean no filter; any other value must match exactly.
            return string.IsNullOrEmpty(valore) || valore == "-";
        }

        // Per categoria/qualifica (rottura), poi per totale decrescente e chiave.
        private static int _10_Confronta(RigaPiuGare prima, RigaPiuGare seconda)
        {
            // Ordine is "" for everyone unless there is a category/qualification break, so this
            // first test then always ties.
            int confronto = string.Compare(prima.Ordine, seconda.Ordine);
            if (confronto != 0) return confronto;
            if ((confronto = seconda.Totale.CompareTo(prima.Totale)) != 0) return confronto;
            // Equal totals are ordered by key, so the result does not depend on dictionary order.
            return string.Compare(prima.Chiave, seconda.Chiave);
        }

        // Somma per tiratore (tessera) o squadra i migliori "numerogare" risultati delle gare scelte.
        // Colonne individuali (come le stampa PiuGare): Posizione, Tiratore, Tessera, Categoria, Qualifica, Fucile, Cartucce, Totale, una colonna per gara
        // (negativa = non conteggiata), Punti. A squadre: Posizione, Squadra, Cat_Squadra, Totale, una colonna per gara, Punti.
        public DataTable _10_ClassificaPiùGare(PiuGareImpostazioni impostazioni)
        {
            try
            {
                bool squadre = impostazioni.tipoclassifica >= 1;   // 1 squadre, 2 squadre prefissate
                // A value of 0 or one that will not parse still counts at least one competition.
                int numero = Math.Max(1, _opI(impostazioni.numerogare));
                Dictionary<string, Dictionary<string, int>> punti = new Dictionary<string, Dictionary<string, int>>();
                Dictionary<string, string[]> info = new Dictionary<string, string[]>();
                Dictionary<string, string> data = new Dictionary<string, string>();   // gara -> data di inizio (stessadata)
                foreach (string garaScelta in impostazioni.gare)
                {
                    string[] annoGara = garaScelta.Split('-');
                    int anno = _opI(annoGara[0]);
                    int gara = _opI(annoGara[1]);
                    DataTable programma = _opQ("select Data_Inizio from gestgaredb.programma where Anno = @p0 and Gara = @p1", anno, gara);
                    // A competition without a start date is keyed by its own "Anno-Gara" text, so
                    // it never shares a day with another.
                    data[garaScelta] = garaScelta;
                    for (int i = 0; i < programma.Rows.Count; i++)
                        if (programma.Rows[i]["Data_Inizio"].ToString() != "") { data[garaScelta] = programma.Rows[i]["Data_Inizio"].ToString(); break; }
                    if (squadre)
                    {
                        // Team results are keyed by team name alone. A team listed under two
                        // categories in one competition has its earlier score overwritten by the
                        // later summary row.
                        DataTable classificaSquadre = _05_ClassificheSquadra_VS(anno, gara, true, "1", impostazioni.serie, _10_Tutti(impostazioni.categoriesquadra) ? "" : impostazioni.categoriesquadra);
                        foreach (DataRow riga in classificaSquadre.Rows)
                        {
                            // Only summary rows have a Posizione; member rows are skipped.
                            if (riga["Posizione"].ToString() == "") continue;
                            string chiave = riga["Squadra"].ToString();
                            info[chiave] = new[] { chiave, riga["Categoria_Squadra"].ToString() };
                            if (!punti.ContainsKey(chiave)) punti[chiave] = new Dictionary<string, int>();
                            punti[chiave][garaScelta] = _opI(riga["Totale"]);
                        }
                        continue;
                    }
                    // tabella completa (con Fucile e Cartucce), generale o della classifica speciale scelta
                    DataTable classifica = _05_CalcolaClassifica(anno, gara, 0, _10_Tutti(impostazioni.classifichespeciali) ? "" : impostazioni.classifichespeciali, "", "1", impostazioni.serie, 0, "", false, false);
                    foreach (DataRow riga in classifica.Rows)
                    {
                        if (!_10_Tutti(impostazioni.categorie) && riga["Categoria"].ToString() != impostazioni.categorie) continue;
                        if (!_10_Tutti(impostazioni.qualifiche) && riga["Qualifica"].ToString() != impostazioni.qualifiche) continue;
                        if (!_10_Tutti(impostazioni.fucili) && riga["Fucile"].ToString() != impostazioni.fucili) continue;
                        if (!_10_Tutti(impostazioni.cartucce) && riga["Cartucce"].ToString() != impostazioni.cartucce) continue;
                        // Only original entries (Reiscrizione "0") count when primaiscrizione is
                        // true.
                        if (impostazioni.primaiscrizione == true && riga["Reiscrizione"].ToString() != "0") continue;   // "Prende risultato prima iscrizione"
                        // Shooters are matched across competitions by tessera, falling back to the
                        // name when the tessera is empty.
                        string chiave = riga["Tessera"].ToString() != "" ? riga["Tessera"].ToString() : riga["Tiratore"].ToString();
                        // The details shown come from the last row read for that key.
                        info[chiave] = new[] { riga["Tiratore"].ToString(), riga["Tessera"].ToString(), riga["Categoria"].ToString(), riga["Qualifica"].ToString(), riga["Fucile"].ToString(), riga["Cartucce"].ToString() };
                        if (!punti.ContainsKey(chiave)) punti[chiave] = new Dictionary<string, int>();
                        int risultato = _opI(riga["TotaleQualifica"]);
                        // With several entries in one competition, only the best score is kept for
                        // it.
                        if (!punti[chiave].ContainsKey(garaScelta) || punti[chiave][garaScelta] < risultato) punti[chiave][garaScelta] = risultato;
                    }
                }
                DataTable dt = new DataTable();
                // The order of info fields must match these columns after Posizione, because
                // values are copied below by position index.
                foreach (string colonna in squadre ? new[] { "Posizione", "Squadra", "Cat_Squadra", "Totale" } : new[] { "Posizione", "Tiratore", "Tessera", "Categoria", "Qualifica", "Fucile", "Cartucce", "Totale" })
                    dt.Columns.Add(colonna);
                foreach (string garaScelta in impostazioni.gare) dt.Columns.Add(garaScelta);
                // Punti is the only typed column, holding an int rather than text.
                dt.Columns.Add("Punti", typeof(int));
                List<RigaPiuGare> righe = new List<RigaPiuGare>();
                foreach (KeyValuePair<string, Dictionary<string, int>> concorrente in punti)
                {
                    // "Stessa data -> risultato migliore": delle gare dello stesso giorno conta solo la migliore
                    List<string> valide = new List<string>();
                    foreach (KeyValuePair<string, int> risultato in concorrente.Value)
                    {
                        bool superato = false;
                        // With the same-day option, a result is dropped if another result on the
                        // same date is higher, or equal with an ordinally smaller key.
                        // Competitions g1 and g2 on one day with 90 and 95 keep only g2; with 90
                        // and 90 they keep g1.
                        if (impostazioni.stessadata == true)
                            foreach (KeyValuePair<string, int> altro in concorrente.Value)
                                if (data[altro.Key] == data[risultato.Key] && (altro.Value > risultato.Value || (altro.Value == risultato.Value && string.CompareOrdinal(altro.Key, risultato.Key) < 0))) superato = true;
                        if (!superato) valide.Add(risultato.Key);
                    }
                    // Entries with fewer valid competitions than numero are left out only when
                    // esclusigareinferiore is true.
                    if (impostazioni.esclusigareinferiore == true && valide.Count < numero) continue;          // escludi chi ha meno gare del numero richiesto
                    // i risultati migliori (a parità nell'ordine delle gare), i primi "numerogare"
                    List<string> migliori = new List<string>();
                    foreach (string garaValida in valide)
                    {
                        int posto = migliori.Count;
                        while (posto > 0 && concorrente.Value[migliori[posto - 1]] < concorrente.Value[garaValida]) posto--;
                        migliori.Insert(posto, garaValida);
                    }
                    // Only the best numero results count; the rest stay in Punti and are shown
                    // negated.
                    if (migliori.Count > numero) migliori.RemoveRange(numero, migliori.Count - numero);
                    RigaPiuGare rigaPiuGare = new RigaPiuGare { Chiave = concorrente.Key, Punti = concorrente.Value, Migliori = migliori };
                    foreach (string garaMigliore in migliori) rigaPiuGare.Totale += concorrente.Value[garaMigliore];
                    // classifica per categoria/qualifica
                    rigaPiuGare.Ordine = impostazioni.rotturacatqua == true && !squadre ? info[concorrente.Key][2] + "|" + info[concorrente.Key][3] : "";
                    int indice = righe.Count;
                    while (indice > 0 && _10_Confronta(righe[indice - 1], rigaPiuGare) > 0) indice--;
                    // Insertion sort with _10_Confronta keeps rows grouped by Ordine, then by
                    // total.
                    righe.Insert(indice, rigaPiuGare);
                }
                int posizione = 0;
                string gruppo = null;
                foreach (RigaPiuGare rigaPiuGare in righe)
                {
                    DataRow riga = dt.NewRow();
                    string[] dati = info[rigaPiuGare.Chiave];
                    // When the category/qualification break is on, positions restart at 1 for each
                    // new group.
                    if (impostazioni.rotturacatqua == true && !squadre && dati[2] + "|" + dati[3] != gruppo) { gruppo = dati[2] + "|" + dati[3]; posizione = 0; }
                    riga["Posizione"] = (++posizione).ToString();
                    // Copies info fields into columns 1 onward: six for individuals, two for
                    // teams.
                    for (int k = 0; k < dati.Length; k++) riga[k + 1] = dati[k];
                    riga["Totale"] = rigaPiuGare.Totale.ToString();
                    // Results that do not count are written negative (85 becomes "-85").
                    // Competitions the entry did not shoot stay empty.
                    foreach (KeyValuePair<string, int> risultato in rigaPiuGare.Punti) riga[risultato.Key] = (rigaPiuGare.Migliori.Contains(risultato.Key) ? risultato.Value : -risultato.Value).ToString();
                    riga["Punti"] = rigaPiuGare.Totale;
                    dt.Rows.Add(riga);
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region premi
        // Coppie categoria/qualifica ammesse al premio (premi_catqua).
        private static List<string[]> _08_CatQuaPremio(object idPremio)
        {
            // Pairs are trimmed; an empty list means the prize restricts nothing.
            List<string[]> catqua = new List<string[]>();
            DataTable righe = _opQ("select Categoria, Qualifica from gestgaredb.premi_catqua where IdPremi = @p0", idPremio);
            for (int i = 0; i < righe.Rows.Count; i++)
                catqua.Add(new[] { righe.Rows[i]["Categoria"].ToString().Trim(), righe.Rows[i]["Qualifica"].ToString().Trim() });
            return catqua;
        }

        // Assegna i premi del gruppo premio scorrendo la classifica (generale o speciale ClaSpe), solo agli iscritti con
        // categoria/qualifica ammesse (premi_catqua); importi da premi_importi (NumeroPremi a ImportoPremio), netto =
        // lordo - ritenuta % + reintegro (importi nella cultura corrente, come li rilegge la stampa). Per i riservati con ContaReiscritti = S sono esclusi i già premiati.
        private static DataTable _08_CalcolaPremi(int anno, int gara, int gruppoPremio, bool priorita)
        {
            try
            {
                // Only the first premi row of the group is used.
                DataTable premi = _opQ("select * from gestgaredb.premi where Anno = @p0 and Gara = @p1 and Gruppo = @p2", anno, gara, gruppoPremio);
                DataTable dt = new DataTable();
                // [5] lordo, [6] reintegro, [7] netto: le ricevute premi (Premi.xaml.cs) li leggono per posizione
                foreach (string colonna in new[] { "Posizione", "Nominativo", "Pettorale", "Categoria", "Qualifica", "Importo Lordo", "Reintegro", "Importo Netto", "Risultato",
                    "Progressivo", "Reiscrizione", "Gruppo", "Descrizione", "Cognome", "Nome", "DataNascita", "CodiceFiscale", "Specialita", "DesGruppo",
                    "N_Componenti", "Flag_Inferiore", "SoloCategorie", "TotMinimoQua", "AccettaNumeroInferiore" }) dt.Columns.Add(colonna);
                // Without a premi row, the empty table with its columns is returned.
                if (premi.Rows.Count == 0) return dt;
                DataRow premio = premi.Rows[0];
                DataTable programma = _opQ("select * from gestgaredb.programma where Anno = @p0 and Gara = @p1", anno, gara);
                // The last series is Piattelli_Ind divided by PiattelliSerie in integer
                // arithmetic: 200 / 25 gives "8" and 160 / 25 gives "6". Without programma or with
                // PiattelliSerie 0, "8" is used.
                string serieA = programma.Rows.Count > 0 && _opI(programma.Rows[0]["PiattelliSerie"]) > 0
                    ? (_opI(programma.Rows[0]["Piattelli_Ind"]) / _opI(programma.Rows[0]["PiattelliSerie"])).ToString() : "8";
                string claSpe = premio["ClaSpe"].ToString().Trim();
                // A final counts unless TipoFinale is empty or "N".
                bool finale = premio["TipoFinale"].ToString().Trim() != "" && premio["TipoFinale"].ToString().Trim() != "N";
                // serie scelte per il premio (premi_serie); nessuna = tutte
                List<int> serie = new List<int>();
                DataTable premiSerie = _opQ("select * from gestgaredb.premi_serie where IdPremio = @p0", premio["id"]);
                for (int i = 0; i < premiSerie.Rows.Count; i++) serie.Add(_opI(premiSerie.Rows[i]["Serie"]));
                // Uses the prize's day and series choices, with gruppo 0, so only finals with
                // battery GRUPPO 0 count.
                DataTable classifica = _05_CalcolaClassifica(anno, gara, 0, claSpe, "", "1", serieA, 0, "", finale, priorita, premio["Giorno"].ToString().Trim(), serie);
                List<string[]> catqua = _08_CatQuaPremio(premio["id"]);
                List<decimal> importi = new List<decimal>();
                // Each row expands into NumeroPremi copies in Progressivo order: (3, 100) and (2,
                // 50) give [100, 100, 100, 50, 50].
                foreach (DataRow importo in _opQ("select NumeroPremi, ImportoPremio from gestgaredb.premi_importi where IdPremi = @p0 order by Progressivo", premio["id"]).Rows)
                    for (int i = 0; i < _opI(importo["NumeroPremi"]); i++) importi.Add(_05_Dec(importo["ImportoPremio"]));
                int numero = _opI(premio["Numero_Premi"]);
                HashSet<string> premiati = new HashSet<string>();
                // For a reserved prize with ContaReiscritti S, the winners of every non-reserved
                // prize are computed first and skipped. Non-reserved prizes never take this
                // branch, so the recursion stops after one level.
                if (premio["Riservato"].ToString().Trim() == "S" && premio["ContaReiscritti"].ToString().Trim() == "S")
                    foreach (DataRow altroPremio in _opQ("select Gruppo from gestgaredb.premi where Anno = @p0 and Gara = @p1 and (Riservato is null or Riservato <> 'S')", anno, gara).Rows)
                        foreach (DataRow premiato in _08_CalcolaPremi(anno, gara, _opI(altroPremio["Gruppo"]), priorita).Rows) premiati.Add(premiato["Progressivo"] + "-" + premiato["Reiscrizione"]);
                decimal ritenuta = _05_Dec(premio["Ritenuta_Acconto"]);
                decimal reintegro = _05_Dec(premio["Reintegro"]);
                // Prizes beyond the importi list share Importo_Lordo equally: 600 over 4 prizes
                // gives 150 each.
                decimal lordoUnico = numero > 0 ? _05_Dec(premio["Importo_Lordo"]) / numero : 0;
                int posizione = 0;
                foreach (DataRow classificato in classifica.Rows)
                {
                    // posizione counts every ranked row, including skipped ones, so it is the
                    // ranking place, not the prize order.
                    posizione++;
                    // The loop stops once Numero_Premi prizes are given; a value of 0 gives none.
                    if (dt.Rows.Count >= numero) break;
                    string categoria = classificato["Categoria"].ToString();
                    string qualifica = classificato["Qualifica"].ToString();
                    if (catqua.Count > 0 && !_05_CatQuaAmmessa(catqua, categoria, qualifica)) continue;
                    if (premiati.Contains(classificato["Progressivo"] + "-" + classificato["Reiscrizione"])) continue;
                    // The nth prize awarded takes the nth amount.
                    decimal lordo = dt.Rows.Count < importi.Count ? importi[dt.Rows.Count] : lordoUnico;
                    // With gross 100, withholding 20 and reintegro 5: 100 − 20 = 80.00, then 85.00
                    // net.
                    decimal netto = Math.Round(lordo - lordo * ritenuta / 100, 2) + reintegro;
                    string nominativo = classificato["Tiratore"].ToString();
                    DataRow riga = dt.NewRow();
                    riga["Posizione"] = posizione.ToString();
                    riga["Nominativo"] = nominativo;
                    riga["Pettorale"] = classificato["Pettorale"];
                    riga["Categoria"] = categoria;
                    riga["Qualifica"] = qualifica;
                    riga["Risultato"] = classificato["TotaleFinale"];
                    riga["Importo Lordo"] = lordo.ToString("0.00");
                    riga["Reintegro"] = reintegro.ToString("0.00");
                    riga["Importo Netto"] = netto.ToString("0.00");
                    riga["Progressivo"] = classificato["Progressivo"];
                    riga["Reiscrizione"] = classificato["Reiscrizione"];
                    riga["Gruppo"] = gruppoPremio.ToString();
                    riga["Descrizione"] = premio["Descrizione"].ToString().Trim();
                    riga["DesGruppo"] = premio["Descrizione"].ToString().Trim();
                    // The name splits at the last space: "A B C" gives Cognome "A B" and Nome "C".
                    // A name without a space fills only Cognome.
                    int spazio = nominativo.LastIndexOf(' ');
                    riga["Cognome"] = spazio > 0 ? nominativo.Substring(0, spazio) : nominativo;
                    riga["Nome"] = spazio > 0 ? nominativo.Substring(spazio + 1) : "";
                    riga["Specialita"] = programma.Rows.Count > 0 ? programma.Rows[0]["Specialita"].ToString().Trim() : "";
                    dt.Rows.Add(riga);
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public DataTable _08_premi(int anno, int gara, int gruppoPremio) { return _08_premi_VS(anno, gara, gruppoPremio); }
        /// <summary>
        /// Priority prizes rank by fields; any ContaReiscritti exclusions are also computed on the
        /// priority ranking.
        /// </summary>
        public DataTable _08_premiPriorita(int anno, int gara, int gruppoPremio) { return _08_CalcolaPremi(anno, gara, gruppoPremio, true); }
        public static DataTable _08_premi_VS(int anno, int gara, int gruppoPremio) { return _08_CalcolaPremi(anno, gara, gruppoPremio, false); }

        // Ripartisce numPremiRiservati tra le righe riservate del gruppo in proporzione agli iscritti con le loro cat/qual.
        // Colonne: id premio, Gruppo, Iscritti, Percentuale, Premi, NumeroPremi, Selezioni (la pagina tiene le ultime 5).
        public DataTable _01_CalcolaPremiRiservati(int numPremiRiservati, string gruppoPremioRiservato, int anno, int gara)
        {
            try
            {
                // Only reserved prizes tied to the given reserved group, ordered by Gruppo; the
                // last row absorbs rounding.
                DataTable premi = _opQ("select id, Gruppo from gestgaredb.premi where Anno = @p0 and Gara = @p1 and Riservato = 'S' and GruppoPremioRiservato = @p2 order by Gruppo",
                    anno, gara, _opI(gruppoPremioRiservato));
                DataTable iscritti = _opQ("select Categoria, Qualifica from gestgaredb.iscrizioni where Anno = @p0 and Gara = @p1", anno, gara);
                DataTable dt = new DataTable();
                foreach (string colonna in new[] { "ID", "Gruppo", "Iscritti", "Percentuale", "Premi", "NumeroPremi", "Selezioni" }) dt.Columns.Add(colonna);
                int totale = 0;
                foreach (DataRow premio in premi.Rows)
                {
                    List<string[]> catqua = _08_CatQuaPremio(premio["id"]);
                    int ammessi = 0;
                    for (int i = 0; i < iscritti.Rows.Count; i++)
                        if (_05_CatQuaAmmessa(catqua, iscritti.Rows[i]["Categoria"].ToString().Trim(), iscritti.Rows[i]["Qualifica"].ToString().Trim())) ammessi++;
                    string selezioni = "";
                    // Builds "Cat;Qua|Cat;Qua" with no trailing separator.
                    for (int i = 0; i < catqua.Count; i++) selezioni += (i == 0 ? "" : "|") + catqua[i][0] + ";" + catqua[i][1];
                    dt.Rows.Add(premio["id"].ToString(), premio["Gruppo"].ToString(), ammessi.ToString(), "", "", "", selezioni);
                    totale += ammessi;
                }
                int assegnati = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    decimal percentuale = totale > 0 ? Math.Round(100m * _opI(dt.Rows[i]["Iscritti"]) / totale, 3) : 0;
                    decimal quota = Math.Round(numPremiRiservati * percentuale / 100, 3);
                    // Rounds half up: a share of 3.5 gives 4 and 3.49 gives 3.
                    int numeroPremi = (int)Math.Floor(quota + 0.5m);
                    // With 10 prizes and 7, 7, 6 entries: the shares are 35, 35 and 30 percent, or
                    // 3.5, 3.5 and 3.0. The first two rows get 4 each and the last gets 10 − 8 =
                    // 2.
                    if (i == dt.Rows.Count - 1 && totale > 0) numeroPremi = numPremiRiservati - assegnati;   // l'ultima riga chiude la somma
                    // A negative remainder on the last row is raised to 0.
                    numeroPremi = Math.Max(0, numeroPremi);
                    assegnati += numeroPremi;
                    dt.Rows[i]["Percentuale"] = percentuale.ToString();
                    dt.Rows[i]["Premi"] = quota.ToString();
                    dt.Rows[i]["NumeroPremi"] = numeroPremi.ToString();
                }
                return dt;
            }
            catch (Exception ex)
            {
                // The error goes to _99_ScriviErrore with the current competition id, and the
                // caller gets null.
                _99_ScriviErrore(glo.idgara, "Premi", "_01_CalcolaPremiRiservati", ex.Message);
                return null;
            }
        }

        // Scrive (o aggiorna, per Anno/Gara/Gruppo) ogni riga di premi.
        public bool _01C_ScriviPremi(DataTable dt)
        {
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Looks up an existing prize by Anno, Gara and Gruppo, so _opUpsert receives
                    // its id, or null when none exists.
                    DataTable esiste = _opQ("select id from gestgaredb.premi where Anno = @p0 and Gara = @p1 and Gruppo = @p2", dt.Rows[i]["Anno"], dt.Rows[i]["Gara"], dt.Rows[i]["Gruppo"]);
                    _opUpsert("gestgaredb.premi", dt, i, "id", esiste.Rows.Count > 0 ? esiste.Rows[0]["id"] : null);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "Premi", "_01C_ScriviPremi", ex.Message);
                return false;
            }
        }

        // Selezioni = "Cat;Qua|Cat;Qua|": sostituisce le righe premi_catqua del premio.
        public bool _01C_ScriviCatQuaPremio(DataTable dt)
        {
            try
            {
                foreach (DataRow riga in dt.Rows)
                {
                    // Pairs are deleted before the inserts; if an exception stops the loop, the
                    // prize keeps only the pairs inserted so far, and false is returned.
                    _opX("delete from gestgaredb.premi_catqua where IdPremi = @p0", riga["IDPremi"]);
                    foreach (string selezione in riga["Selezioni"].ToString().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] catQua = selezione.Split(';');
                        // A selection without ';' stores its text as the category and an empty
                        // qualification.
                        _opX("insert into gestgaredb.premi_catqua (IdPremi, Categoria, Qualifica) values (@p0, @p1, @p2)", riga["IDPremi"], catQua[0].Trim(), catQua.Length > 1 ? catQua[1].Trim() : "");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "Premi", "_01C_ScriviCatQuaPremio", ex.Message);
                return false;
            }
        }

        // Premi = "NumeroPremi|Importo[|...]": una riga premi_importi per riga, Progressivo nell'ordine dato.
        public bool _01C_ScriviImportiPremio(DataTable dt)
        {
            try
            {
                // prima si tolgono le righe di ogni premio dato, poi si scrivono le nuove
                for (int i = 0; i < dt.Rows.Count; i++)
                    _opX("delete from gestgaredb.premi_importi where IdPremi = @p0", dt.Rows[i]["IDPremi"].ToString());
                // progressivo runs across all rows rather than restarting for each prize. Amounts
                // still read back in order, because _08_CalcolaPremi sorts by Progressivo within
                // one IdPremi.
                int progressivo = 0;
                foreach (DataRow riga in dt.Rows)
                {
                    string[] numeroImporto = riga["Premi"].ToString().Split('|');
                    // "3|100" stores 3 prizes of 100; without the "|Importo" part the amount is 0.
                    _opX("insert into gestgaredb.premi_importi (IdPremi, Progressivo, NumeroPremi, ImportoPremio) values (@p0, @p1, @p2, @p3)",
                        riga["IDPremi"], ++progressivo, _opI(numeroImporto[0]), numeroImporto.Length > 1 ? _05_Dec(numeroImporto[1]) : 0);
                }
                return true;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "Premi", "_01C_ScriviImportiPremio", ex.Message);
                return false;
            }
        }
        #endregion
    }
}
