using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MySql.Data.MySqlClient;

namespace GestGareC_Controller
{
    // Impostazioni della classifica su più gare (MainWindow.piugare). "-" o "" = nessun filtro.
    public class PiuGareImpostazioni
    {
        public string[] gare = new string[0];   // "Anno-Gara"
        public string categorie = "-", qualifiche = "-", classifichespeciali = "-", categoriesquadra = "-", fucili = "", cartucce = "";
        public string numerogare = "1", serie = "1";
        public bool? escludifuoriregione, esclusigareinferiore, primaiscrizione, risultatoprimaiscrizione, rotturacatqua, stessadata;
        public int fucilicartucce, tipoclassifica, modalitaclassifica;
    }

    // Classifiche e premi. Le righe tornano già in ordine di classifica (posizione = indice + 1).
    public partial class UserController
    {
        #region conversioni
        private static decimal _05_Dec(object o)
        {
            decimal d; string s = Convert.ToString(o).Trim().Replace(',', '.');
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
        #endregion

        #region classifica individuale
        private class RigaTiratore
        {
            public DataRow Iscr;
            public int Progressivo, Reiscrizione, Totale, SerieF, SerieT;
            public Dictionary<int, int> Serie = new Dictionary<int, int>();      // serie di qualifica (o campo) -> buoni
            public List<int> ShootIn = new List<int>(), ShootOff = new List<int>(), Issf = new List<int>(), TrofeoSp = new List<int>();
            public bool HaFinale, HaTrofeo;
            public string Pettorale = "";
        }

        private static string _05_Unisci(List<int> v) { return string.Join(" ", v.Select(x => x.ToString())); }

        // Confronta due liste di colpi di spareggio, colpo per colpo: vince il primo valore più alto.
        private static int _05_ConfrontaLista(List<int> a, List<int> b)
        {
            for (int i = 0; i < Math.Max(a.Count, b.Count); i++)
            {
                int x = i < a.Count ? a[i] : -1, y = i < b.Count ? b[i] : -1;
                if (x != y) return y.CompareTo(x);
            }
            return 0;
        }

        // Legge iscritti e risultati della gara e calcola la classifica.
        // gruppo > 0: solo le categorie/qualifiche del gruppo (gruppi_catqua); claSpe: solo gli iscritti a quella classifica
        // speciale; trofeo: solo chi ha tirato le batterie T/L% con quella descrizione; priorita: colonne Campo<n>.
        private static DataTable _05_CalcolaClassifica(int anno, int gara, int gruppo, string claSpe, string trofeo, string serieDa, string serieA,
            int limite, string squadra, bool finale, bool priorita, string giorno = "T", List<int> soloSerie = null, int togli = 0)
        {
            try
            {
                int da = _opI(serieDa), a = _opI(serieA);
                if (da < 1) da = 1;
                DataTable iscr = _opQ("select * from gestgaredb.iscrizioni where Anno = @p0 and Gara = @p1 order by Progressivo, Reiscrizione", anno, gara);
                DataTable ris = _opQ("select b.ID, b.Serie, b.Descrizione, b.Campo, b.giorno, ifnull(b.GRUPPO, 0) GRUPPO, bp.Progressivo, bp.reiscrizione, bp.buoni, bp.pettorale " +
                    "from gestgaredb.batterie b, gestgaredb.batterie_posizione bp where bp.idBatteria = b.ID and b.Anno = @p0 and b.Gara = @p1 " +
                    "and bp.Progressivo > 0 order by b.ID, bp.Posizione", anno, gara);

                List<string[]> catqua = null;
                if (gruppo > 0)
                {
                    catqua = new List<string[]>();
                    foreach (DataRow r in _opQ("select c.* from gestgaredb.gruppi_catqua c, gestgaredb.gruppi g where c.idgruppi = g.id and g.Anno = @p0 and g.Gara = @p1 and g.Gruppo = @p2", anno, gara, gruppo).Rows)
                        catqua.Add(new[] { r[1].ToString().Trim(), r[2].ToString().Trim() });
                }
                HashSet<string> speciali = null;
                if (!string.IsNullOrEmpty(claSpe))
                {
                    speciali = new HashSet<string>();
                    foreach (DataRow r in _opQ("select idIscrizioni from gestgaredb.iscrizioni_classifichespeciali where classifica_speciale = @p0", claSpe).Rows)
                        speciali.Add(r[0].ToString().Trim());
                }

                // Campi in ordine di sequenza per la classifica a priorità
                List<int> campi = new List<int>();
                if (priorita)
                    foreach (DataRow r in _opQ("select c.Campo from gestgaredb.programma_campi c, gestgaredb.programma p where c.idprogramma = p.id and p.Anno = @p0 and p.Gara = @p1 order by c.Sequenza", anno, gara).Rows)
                        if (!campi.Contains(_opI(r[0]))) campi.Add(_opI(r[0]));

                Dictionary<string, RigaTiratore> tiratori = new Dictionary<string, RigaTiratore>();
                List<RigaTiratore> elenco = new List<RigaTiratore>();
                foreach (DataRow r in iscr.Rows)
                {
                    string cat = r["Categoria"].ToString().Trim(), qua = r["Qualifica"].ToString().Trim();
                    if (catqua != null && catqua.Count > 0 && !catqua.Any(c => (c[0] == "" || c[0] == cat) && (c[1] == "" || c[1] == qua))) continue;
                    if (speciali != null && !speciali.Contains(r["id"].ToString().Trim())) continue;
                    if (!string.IsNullOrEmpty(squadra))
                    {
                        string sq = r["Squadra"].ToString().Trim();
                        if (squadra.Trim() != sq && squadra.Trim() != (sq + " - " + r["Cat_Squadra"].ToString().Trim() + " - " + r["Criteri_Squadra"].ToString().Trim()).Trim()) continue;
                    }
                    RigaTiratore t = new RigaTiratore { Iscr = r, Progressivo = _opI(r["Progressivo"]), Reiscrizione = _opI(r["Reiscrizione"]) };
                    tiratori[t.Progressivo + "-" + t.Reiscrizione] = t;
                    elenco.Add(t);
                }

                // Risultati per tiratore: serie numeriche (o per campo), A shoot-in, B shoot-off, F finale, I..M passi ISSF
                // (cumulati), T/L.. e U trofeo e suo spareggio
                foreach (DataRow r in ris.Rows)
                {
                    RigaTiratore t;
                    if (!tiratori.TryGetValue(_opI(r["Progressivo"]) + "-" + _opI(r["reiscrizione"]), out t)) continue;
                    string serie = r["Serie"].ToString().Trim().ToUpper();
                    int buoni = _opI(r["buoni"]);
                    if (_opI(r["pettorale"]) > 0) t.Pettorale = r["pettorale"].ToString().Trim();
                    int ns;
                    if (int.TryParse(serie, out ns))
                    {
                        if (ns < da || ns > a || (soloSerie != null && soloSerie.Count > 0 && !soloSerie.Contains(ns))) continue;
                        if (giorno != "T" && giorno != "" && r["giorno"].ToString().Trim() != giorno) continue;
                        int chiave = priorita ? _opI(r["Campo"]) : ns;
                        t.Serie[chiave] = (t.Serie.ContainsKey(chiave) ? t.Serie[chiave] : 0) + buoni;
                        t.Totale += buoni;
                    }
                    else if (serie == "A") t.ShootIn.Add(buoni);
                    else if (serie == "B") t.ShootOff.Add(buoni);
                    else if ((serie == "F" || ("IJKLM".Contains(serie) && serie.Length == 1)) && _opI(r["GRUPPO"]) != gruppo) continue;   // la finale è del suo gruppo
                    else if (serie == "F") { t.SerieF += buoni; t.HaFinale = true; }
                    else if ("IJKLM".Contains(serie) && serie.Length == 1) { t.Issf.Add((t.Issf.Count > 0 ? t.Issf[t.Issf.Count - 1] : 0) + buoni); t.HaFinale = true; }
                    else if ((serie == "T" || serie.StartsWith("L")) && trofeo != "" && r["Descrizione"].ToString().Trim() == trofeo) { t.SerieT += buoni; t.HaTrofeo = true; }
                    else if (serie == "U" && trofeo != "" && r["Descrizione"].ToString().Trim() == trofeo) t.TrofeoSp.Add(buoni);
                }
                if (!string.IsNullOrEmpty(trofeo)) elenco = elenco.Where(t => t.HaTrofeo).ToList();

                // Ordine: (classifica con finale) i finalisti prima, per passi ISSF superati e punteggio finale;
                // poi totale, shoot-in, shoot-off e, a parità, le serie dall'ultima alla prima.
                List<int> colonne = priorita ? campi.Union(elenco.SelectMany(t => t.Serie.Keys).Distinct().OrderBy(x => x)).ToList() : Enumerable.Range(1, Math.Max(a, 0)).ToList();
                // a parità: campi a priorità nell'ordine di sequenza, serie dall'ultima alla prima
                List<int> spareggio = priorita ? colonne : Enumerable.Reverse(colonne).ToList();
                Comparison<RigaTiratore> confronto = (x, y) =>
                {
                    int c;
                    if (!string.IsNullOrEmpty(trofeo))
                    {
                        if ((c = y.SerieT.CompareTo(x.SerieT)) != 0) return c;
                        if ((c = _05_ConfrontaLista(x.TrofeoSp, y.TrofeoSp)) != 0) return c;
                    }
                    if (finale)
                    {
                        if ((c = y.HaFinale.CompareTo(x.HaFinale)) != 0) return c;
                        if (x.HaFinale)
                        {
                            if ((c = y.Issf.Count.CompareTo(x.Issf.Count)) != 0) return c;
                            int fx = x.Issf.Count > 0 ? x.Issf.Last() : x.Totale + x.SerieF, fy = y.Issf.Count > 0 ? y.Issf.Last() : y.Totale + y.SerieF;
                            if ((c = fy.CompareTo(fx)) != 0) return c;
                            if ((c = _05_ConfrontaLista(x.ShootOff, y.ShootOff)) != 0) return c;
                        }
                    }
                    if ((c = y.Totale.CompareTo(x.Totale)) != 0) return c;
                    if ((c = _05_ConfrontaLista(x.ShootIn, y.ShootIn)) != 0) return c;
                    if ((c = _05_ConfrontaLista(x.ShootOff, y.ShootOff)) != 0) return c;
                    foreach (int k in spareggio)
                    {
                        int sx = x.Serie.ContainsKey(k) ? x.Serie[k] : 0, sy = y.Serie.ContainsKey(k) ? y.Serie[k] : 0;
                        if ((c = sy.CompareTo(sx)) != 0) return c;
                    }
                    return x.Progressivo != y.Progressivo ? x.Progressivo.CompareTo(y.Progressivo) : x.Reiscrizione.CompareTo(y.Reiscrizione);
                };
                elenco.Sort(confronto);
                // "Reiscritti con più posizioni in classifica" (programma.FlagReiClass = S); altrimenti solo la migliore iscrizione
                DataTable prog = _opQ("select FlagReiClass from gestgaredb.programma where Anno = @p0 and Gara = @p1", anno, gara);
                if (prog.Rows.Count == 0 || prog.Rows[0][0].ToString().Trim() != "S")
                    elenco = elenco.GroupBy(t => t.Progressivo).Select(g => g.First()).ToList();
                if (limite > 0) elenco = elenco.Take(limite).ToList();

                DataTable dt = new DataTable();
                foreach (string c in new[] { "Progressivo", "Reiscrizione", "Tiratore", "Categoria", "Qualifica" }) dt.Columns.Add(c);
                foreach (int c in colonne) dt.Columns.Add((priorita ? "Campo" : "Serie") + c);
                // togli: colonne finali lasciate fuori, come le leggono le stampe (classifica 1, a priorità 2, speciale 3)
                foreach (string c in new[] { "SerieA", "TotaleQualifica", "SerieF", "TotaleFinale", "ISSF Step 1", "ISSF Step 2", "ISSF Step 3", "ISSF Step 4", "ISSF Step 5",
                    "SerieB", "Pettorale", "Squadra", "Cat_Squadra", "Tessera", "Criteri_Squadra", "Nazione", "Fucile", "Cartucce" }.Take(18 - togli)) dt.Columns.Add(c);
                if (!string.IsNullOrEmpty(trofeo)) { dt.Columns.Add("SerieT"); dt.Columns.Add("SerieU"); }
                foreach (RigaTiratore t in elenco)
                {
                    DataRow r = dt.NewRow();
                    r["Progressivo"] = t.Progressivo.ToString();
                    r["Reiscrizione"] = t.Reiscrizione.ToString();
                    r["Tiratore"] = t.Iscr["Cognome_Nome"].ToString().Trim();
                    foreach (string c in new[] { "Categoria", "Qualifica", "Squadra", "Cat_Squadra", "Tessera", "Criteri_Squadra", "Nazione", "Fucile", "Cartucce" })
                        if (dt.Columns.Contains(c)) r[c] = t.Iscr[c].ToString().Trim();
                    foreach (int c in colonne) r[(priorita ? "Campo" : "Serie") + c] = t.Serie.ContainsKey(c) ? t.Serie[c].ToString() : "";
                    r["SerieA"] = _05_Unisci(t.ShootIn);
                    r["TotaleQualifica"] = t.Totale.ToString();
                    r["SerieB"] = _05_Unisci(t.ShootOff);
                    r["Pettorale"] = t.Pettorale;
                    r["TotaleFinale"] = t.Totale.ToString();
                    if (finale)
                    {
                        if (t.SerieF > 0 || (t.HaFinale && t.Issf.Count == 0)) { r["SerieF"] = t.SerieF.ToString(); r["TotaleFinale"] = (t.Totale + t.SerieF).ToString(); }
                        for (int i = 0; i < t.Issf.Count && i < 5; i++) r["ISSF Step " + (i + 1)] = t.Issf[i].ToString();
                        if (t.Issf.Count > 0) r["TotaleFinale"] = t.Issf.Last().ToString();
                    }
                    if (!string.IsNullOrEmpty(trofeo)) { r["SerieT"] = t.SerieT.ToString(); r["SerieU"] = _05_Unisci(t.TrofeoSp); }
                    dt.Rows.Add(r);
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DataTable _05_Classifica(int anno, int gara, int gruppo, string serieDa, string serieA, int limite = 0, string squadra = "", bool b8 = false, string s9 = "T", bool finale = true, int i11 = -1)
        {
            return _05_Classifica_VS(anno, gara, gruppo, serieDa, serieA, limite, squadra, b8, s9, finale, i11);
        }
        public static DataTable _05_Classifica_VS(int anno, int gara, int gruppo, string serieDa, string serieA, int limite = 0, string squadra = "", bool b8 = false, string s9 = "T", bool finale = true, int i11 = -1)
        {
            return _05_CalcolaClassifica(anno, gara, gruppo, "", "", serieDa, serieA, limite, squadra, finale, false, togli: 1);
        }
        public DataTable _05_ClassificaPriorita(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, bool b8)
        {
            return _05_ClassificaPriorita_VS(anno, gara, gruppo, serieDa, serieA, limite, squadra, b8);
        }
        public static DataTable _05_ClassificaPriorita_VS(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, bool b8)
        {
            // la classifica a priorità non riceve la scelta "finale": solo qualificazione, parità decise dai campi
            return _05_CalcolaClassifica(anno, gara, gruppo, "", "", serieDa, serieA, limite, squadra, false, true, togli: 2);
        }
        public DataTable _05_ClassificaSpeciale(int anno, int gara, string codiceClaSpe, string serieDa, string serieA, int limite)
        {
            return _05_ClassificaSpeciale_VS(anno, gara, codiceClaSpe, serieDa, serieA, limite);
        }
        public static DataTable _05_ClassificaSpeciale_VS(int anno, int gara, string codiceClaSpe, string serieDa, string serieA, int limite)
        {
            return _05_CalcolaClassifica(anno, gara, 0, codiceClaSpe, "", serieDa, serieA, limite, "", true, false, togli: 3);
        }
        public DataTable _05_Classifica_trofei(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, string trofeo, bool finale)
        {
            return _05_Classifica_trofei_VS(anno, gara, gruppo, serieDa, serieA, limite, squadra, trofeo, finale);
        }
        public static DataTable _05_Classifica_trofei_VS(int anno, int gara, int gruppo, string serieDa, string serieA, int limite, string squadra, string trofeo, bool finale)
        {
            return _05_CalcolaClassifica(anno, gara, gruppo, "", trofeo ?? "", serieDa, serieA, limite, squadra, finale, false, togli: 1);
        }
        #endregion

        #region classifiche a squadre
        // Righe dei componenti, poi una riga riepilogo per squadra (Posizione valorizzata solo lì).
        private static DataTable _05_CalcolaSquadre(int anno, int gara, string serieDa, string serieA, string catSquadra, bool priorita, bool mixed, bool finale)
        {
            DataTable ind = _05_CalcolaClassifica(anno, gara, 0, "", "", serieDa, serieA, 0, "", mixed && finale, priorita);
            if (ind == null) return null;
            try
            {
                Dictionary<int, int> componenti = new Dictionary<int, int>();
                HashSet<int> accettaInferiore = new HashSet<int>();   // criteri con AccettaNumeroInferiore: in classifica anche le squadre incomplete
                foreach (DataRow r in _opQ("select id, N_Componenti, ifnull(AccettaNumeroInferiore, 0) + 0 from gestgaredb.criterisquadre where Anno = @p0 and Gara = @p1", anno, gara).Rows)
                {
                    componenti[_opI(r[0])] = _opI(r[1]);
                    if (_opI(r[2]) != 0) accettaInferiore.Add(_opI(r[0]));
                }
                // Passi della finale a squadre miste (batterie X), per squadra e per tiratore (Progressivo-Reiscrizione)
                Dictionary<string, List<int>> passiX = new Dictionary<string, List<int>>();
                if (mixed && finale)
                {
                    DataTable x = _opQ("select b.ID, bp.Progressivo, bp.reiscrizione, bp.buoni from gestgaredb.batterie b, gestgaredb.batterie_posizione bp " +
                        "where bp.idBatteria = b.ID and b.Anno = @p0 and b.Gara = @p1 and b.Serie = 'X' order by b.ID", anno, gara);
                    List<int> batterieX = x.Rows.Cast<DataRow>().Select(r => _opI(r["ID"])).Distinct().ToList();
                    foreach (DataRow r in x.Rows)
                    {
                        DataRow m = ind.Rows.Cast<DataRow>().FirstOrDefault(i => i["Progressivo"].ToString() == r["Progressivo"].ToString().Trim() && i["Reiscrizione"].ToString() == r["reiscrizione"].ToString().Trim());
                        if (m == null) continue;
                        foreach (string k in new[] { m["Squadra"] + "|" + m["Cat_Squadra"], m["Progressivo"] + "-" + m["Reiscrizione"] })
                        {
                            if (!passiX.ContainsKey(k)) passiX[k] = new List<int>();
                            int passo = batterieX.IndexOf(_opI(r["ID"]));
                            while (passiX[k].Count <= passo) passiX[k].Add(0);
                            passiX[k][passo] += _opI(r["buoni"]);
                        }
                    }
                }
                List<string> serie = ind.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c.StartsWith(priorita ? "Campo" : "Serie") && c.Length > 5 && char.IsDigit(c[5])).ToList();

                var squadre = ind.Rows.Cast<DataRow>()
                    .Where(r => r["Squadra"].ToString() != "" && (string.IsNullOrEmpty(catSquadra) || r["Cat_Squadra"].ToString() == catSquadra.Trim()))
                    .GroupBy(r => r["Squadra"] + "|" + r["Cat_Squadra"])
                    .Where(g => { int cr = _opI(g.First()["Criteri_Squadra"]), n; return !componenti.TryGetValue(cr, out n) || g.Count() >= n || accettaInferiore.Contains(cr); })
                    .Select(g =>
                    {
                        List<DataRow> membri = g.ToList();   // già in ordine di classifica individuale
                        int n = 0;
                        componenti.TryGetValue(_opI(membri[0]["Criteri_Squadra"]), out n);
                        List<DataRow> contano = n > 0 ? membri.Take(n).ToList() : membri;
                        List<int> passi = passiX.ContainsKey(g.Key) ? passiX[g.Key] : new List<int>();
                        for (int i = 1; i < passi.Count; i++) passi[i] += passi[i - 1];
                        return new
                        {
                            Membri = membri,
                            Contano = contano,
                            Totale = contano.Sum(r => _opI(r["TotaleQualifica"])),
                            ShootIn = membri.Sum(r => r["SerieA"].ToString().Split(' ').Sum(v => _opI(v))),
                            ShootOff = membri.Sum(r => r["SerieB"].ToString().Split(' ').Sum(v => _opI(v))),
                            Passi = passi
                        };
                    }).ToList();
                squadre.Sort((x, y) =>
                {
                    int c;
                    if (mixed && finale)
                    {
                        if ((c = y.Passi.Count.CompareTo(x.Passi.Count)) != 0) return c;
                        if (x.Passi.Count > 0 && (c = y.Passi.Last().CompareTo(x.Passi.Last())) != 0) return c;
                    }
                    if ((c = y.Totale.CompareTo(x.Totale)) != 0) return c;
                    return y.ShootOff.CompareTo(x.ShootOff);
                });

                DataTable dt = new DataTable();
                foreach (string c in new[] { "Posizione", "Squadra", "Categoria_Squadra", "Nominativo", "Categoria", "Qualifica" }) dt.Columns.Add(c);
                foreach (string c in serie) dt.Columns.Add(priorita ? "C" + c.Substring(5) : c);
                foreach (string c in new[] { "Totale", "Sp", "Tessera", "Pettorale", "Nazione", "Progressivo", "Reiscrizione" }) dt.Columns.Add(c);
                if (mixed)
                    foreach (string c in new[] { "SerieA", "SerieB", "TotaleQualifica", "TotaleFinale", "ISSF Step 1", "ISSF Step 2", "ISSF Step 3", "ISSF Step 4", "ISSF Step 5",
                        "Shoot IN", "Step1", "Step2", "Step3", "Totale Finale", "Shoot OFF" }) dt.Columns.Add(c);
                int pos = 0;
                foreach (var s in squadre)
                {
                    pos++;
                    foreach (DataRow m in s.Membri)
                    {
                        DataRow r = dt.NewRow();
                        r["Nominativo"] = m["Tiratore"];
                        foreach (string c in new[] { "Categoria", "Qualifica", "Tessera", "Pettorale", "Nazione", "Progressivo", "Reiscrizione" }) r[c] = m[c];
                        foreach (string c in serie) r[priorita ? "C" + c.Substring(5) : c] = m[c];
                        r["Totale"] = m["TotaleQualifica"];
                        r["Sp"] = m["SerieB"];
                        if (mixed)
                        {
                            foreach (string c in new[] { "SerieA", "SerieB", "TotaleQualifica", "TotaleFinale", "ISSF Step 1", "ISSF Step 2", "ISSF Step 3", "ISSF Step 4", "ISSF Step 5" }) r[c] = m[c];
                            // anche il tiratore ha i suoi valori di finale (le classifiche statiche li scrivono come numeri)
                            List<int> pm = passiX.ContainsKey(m["Progressivo"] + "-" + m["Reiscrizione"]) ? passiX[m["Progressivo"] + "-" + m["Reiscrizione"]] : new List<int>();
                            for (int i = 1; i < pm.Count; i++) pm[i] += pm[i - 1];
                            r["Shoot IN"] = m["SerieA"].ToString().Split(' ').Sum(v => _opI(v)).ToString();
                            for (int i = 0; i < 3; i++) r["Step" + (i + 1)] = i < pm.Count ? pm[i].ToString() : "";
                            r["Totale Finale"] = pm.Count > 0 ? pm.Last().ToString() : m["TotaleQualifica"].ToString();
                            r["Shoot OFF"] = m["SerieB"].ToString().Split(' ').Sum(v => _opI(v)).ToString();
                        }
                        dt.Rows.Add(r);
                    }
                    DataRow t = dt.NewRow();
                    t["Posizione"] = pos.ToString();
                    t["Squadra"] = s.Membri[0]["Squadra"];
                    t["Categoria_Squadra"] = s.Membri[0]["Cat_Squadra"];
                    t["Nominativo"] = "";
                    foreach (string c in serie) t[priorita ? "C" + c.Substring(5) : c] = s.Contano.Sum(m => _opI(m[c])).ToString();
                    t["Totale"] = s.Totale.ToString();
                    t["Sp"] = s.ShootOff.ToString();
                    if (mixed)
                    {
                        t["Shoot IN"] = s.ShootIn.ToString();
                        for (int i = 0; i < 3; i++) t["Step" + (i + 1)] = i < s.Passi.Count ? s.Passi[i].ToString() : "";
                        t["Totale Finale"] = s.Passi.Count > 0 ? s.Passi.Last().ToString() : s.Totale.ToString();
                        t["Shoot OFF"] = s.ShootOff.ToString();
                    }
                    dt.Rows.Add(t);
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
        public static DataTable _05_ClassificheSquadra_VS(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_CalcolaSquadre(anno, gara, serieDa, serieA, catSquadra, false, false, false);
        }
        public DataTable _05_ClassificheSquadraPrioritaNew(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_ClassificheSquadraPrioritaNew_VS(anno, gara, b3, serieDa, serieA, catSquadra);
        }
        public static DataTable _05_ClassificheSquadraPrioritaNew_VS(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra)
        {
            return _05_CalcolaSquadre(anno, gara, serieDa, serieA, catSquadra, true, false, false);
        }
        public DataTable _05_ClassificheSquadraMixedTeam(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra, bool finale)
        {
            return _05_ClassificheSquadraMixedTeam_VS(anno, gara, b3, serieDa, serieA, catSquadra, finale);
        }
        public static DataTable _05_ClassificheSquadraMixedTeam_VS(int anno, int gara, bool b3, string serieDa, string serieA, string catSquadra, bool finale)
        {
            return _05_CalcolaSquadre(anno, gara, serieDa, serieA, catSquadra, false, true, finale);
        }
        #endregion

        #region classifica su più gare
        // Somma per tiratore (tessera) o squadra i migliori "numerogare" risultati delle gare scelte.
        // Colonne individuali (come le stampa PiuGare): Posizione, Tiratore, Tessera, Categoria, Qualifica, Fucile, Cartucce, Totale, una colonna per gara
        // (negativa = non conteggiata), Punti. A squadre: Posizione, Squadra, Cat_Squadra, Totale, una colonna per gara, Punti.
        public DataTable _10_ClassificaPiùGare(PiuGareImpostazioni s)
        {
            try
            {
                bool squadre = s.tipoclassifica >= 1;   // 1 squadre, 2 squadre prefissate
                int numero = Math.Max(1, _opI(s.numerogare));
                Func<string, bool> tutti = v => string.IsNullOrEmpty(v) || v == "-";
                var punti = new Dictionary<string, Dictionary<string, int>>();
                var info = new Dictionary<string, string[]>();
                var data = new Dictionary<string, string>();   // gara -> data di inizio (stessadata)
                foreach (string g in s.gare)
                {
                    string[] ag = g.Split('-');
                    int anno = _opI(ag[0]), gara = _opI(ag[1]);
                    data[g] = _opQ("select Data_Inizio from gestgaredb.programma where Anno = @p0 and Gara = @p1", anno, gara).Rows.Cast<DataRow>().Select(r => r[0].ToString()).FirstOrDefault(d => d != "") ?? g;
                    if (squadre)
                    {
                        DataTable t = _05_ClassificheSquadra_VS(anno, gara, true, "1", s.serie, tutti(s.categoriesquadra) ? "" : s.categoriesquadra);
                        foreach (DataRow r in t.Rows)
                        {
                            if (r["Posizione"].ToString() == "") continue;
                            string k = r["Squadra"].ToString();
                            info[k] = new[] { k, r["Categoria_Squadra"].ToString() };
                            if (!punti.ContainsKey(k)) punti[k] = new Dictionary<string, int>();
                            punti[k][g] = _opI(r["Totale"]);
                        }
                        continue;
                    }
                    // tabella completa (con Fucile e Cartucce), generale o della classifica speciale scelta
                    DataTable c = _05_CalcolaClassifica(anno, gara, 0, tutti(s.classifichespeciali) ? "" : s.classifichespeciali, "", "1", s.serie, 0, "", false, false);
                    foreach (DataRow r in c.Rows)
                    {
                        if (!tutti(s.categorie) && r["Categoria"].ToString() != s.categorie) continue;
                        if (!tutti(s.qualifiche) && r["Qualifica"].ToString() != s.qualifiche) continue;
                        if (!tutti(s.fucili) && r["Fucile"].ToString() != s.fucili) continue;
                        if (!tutti(s.cartucce) && r["Cartucce"].ToString() != s.cartucce) continue;
                        if (s.primaiscrizione == true && r["Reiscrizione"].ToString() != "0") continue;   // "Prende risultato prima iscrizione"
                        string k = r["Tessera"].ToString() != "" ? r["Tessera"].ToString() : r["Tiratore"].ToString();
                        info[k] = new[] { r["Tiratore"].ToString(), r["Tessera"].ToString(), r["Categoria"].ToString(), r["Qualifica"].ToString(), r["Fucile"].ToString(), r["Cartucce"].ToString() };
                        if (!punti.ContainsKey(k)) punti[k] = new Dictionary<string, int>();
                        int v = _opI(r["TotaleQualifica"]);
                        if (!punti[k].ContainsKey(g) || punti[k][g] < v) punti[k][g] = v;
                    }
                }
                DataTable dt = new DataTable();
                foreach (string c in squadre ? new[] { "Posizione", "Squadra", "Cat_Squadra", "Totale" } : new[] { "Posizione", "Tiratore", "Tessera", "Categoria", "Qualifica", "Fucile", "Cartucce", "Totale" })
                    dt.Columns.Add(c);
                foreach (string g in s.gare) dt.Columns.Add(g);
                dt.Columns.Add("Punti", typeof(int));
                var righe = punti.Select(p =>
                {
                    // "Stessa data -> risultato migliore": delle gare dello stesso giorno conta solo la migliore
                    var valide = p.Value.Where(v => s.stessadata != true || !p.Value.Any(w => data[w.Key] == data[v.Key] && (w.Value > v.Value || (w.Value == v.Value && string.CompareOrdinal(w.Key, v.Key) < 0)))).ToList();
                    List<string> migliori = valide.OrderByDescending(v => v.Value).Take(numero).Select(v => v.Key).ToList();
                    return new { Chiave = p.Key, Punti = p.Value, Migliori = migliori, Totale = migliori.Sum(m => p.Value[m]), Gare = valide.Count };
                })
                    .Where(r => s.esclusigareinferiore != true || r.Gare >= numero)          // escludi chi ha meno gare del numero richiesto
                    .OrderBy(r => s.rotturacatqua == true && !squadre ? info[r.Chiave][2] + "|" + info[r.Chiave][3] : "")  // classifica per categoria/qualifica
                    .ThenByDescending(r => r.Totale).ThenBy(r => r.Chiave).ToList();
                int pos = 0;
                string gruppo = null;
                foreach (var r in righe)
                {
                    DataRow d = dt.NewRow();
                    string[] i = info[r.Chiave];
                    if (s.rotturacatqua == true && !squadre && i[2] + "|" + i[3] != gruppo) { gruppo = i[2] + "|" + i[3]; pos = 0; }
                    d["Posizione"] = (++pos).ToString();
                    for (int k = 0; k < i.Length; k++) d[k + 1] = i[k];
                    d["Totale"] = r.Totale.ToString();
                    foreach (var p in r.Punti) d[p.Key] = (r.Migliori.Contains(p.Key) ? p.Value : -p.Value).ToString();
                    d["Punti"] = r.Totale;
                    dt.Rows.Add(d);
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
        // Assegna i premi del gruppo premio scorrendo la classifica (generale o speciale ClaSpe), solo agli iscritti con
        // categoria/qualifica ammesse (premi_catqua); importi da premi_importi (NumeroPremi a ImportoPremio), netto =
        // lordo - ritenuta % + reintegro (importi nella cultura corrente, come li rilegge la stampa). Per i riservati con ContaReiscritti = S sono esclusi i già premiati.
        private static DataTable _08_CalcolaPremi(int anno, int gara, int gruppoPremio, bool priorita)
        {
            try
            {
                DataTable premio = _opQ("select * from gestgaredb.premi where Anno = @p0 and Gara = @p1 and Gruppo = @p2", anno, gara, gruppoPremio);
                DataTable dt = new DataTable();
                // [5] lordo, [6] reintegro, [7] netto: le ricevute premi (Premi.xaml.cs) li leggono per posizione
                foreach (string c in new[] { "Posizione", "Nominativo", "Pettorale", "Categoria", "Qualifica", "Importo Lordo", "Reintegro", "Importo Netto", "Risultato",
                    "Progressivo", "Reiscrizione", "Gruppo", "Descrizione", "Cognome", "Nome", "DataNascita", "CodiceFiscale", "Specialita", "DesGruppo",
                    "N_Componenti", "Flag_Inferiore", "SoloCategorie", "TotMinimoQua", "AccettaNumeroInferiore" }) dt.Columns.Add(c);
                if (premio.Rows.Count == 0) return dt;
                DataRow p = premio.Rows[0];
                DataTable prog = _opQ("select * from gestgaredb.programma where Anno = @p0 and Gara = @p1", anno, gara);
                string serieA = prog.Rows.Count > 0 && _opI(prog.Rows[0]["PiattelliSerie"]) > 0
                    ? (_opI(prog.Rows[0]["Piattelli_Ind"]) / _opI(prog.Rows[0]["PiattelliSerie"])).ToString() : "8";
                string claSpe = p["ClaSpe"].ToString().Trim();
                bool finale = p["TipoFinale"].ToString().Trim() != "" && p["TipoFinale"].ToString().Trim() != "N";
                // serie scelte per il premio (premi_serie); nessuna = tutte
                List<int> serie = _opQ("select * from gestgaredb.premi_serie where IdPremio = @p0", p["id"]).Rows.Cast<DataRow>().Select(r => _opI(r[1])).ToList();
                DataTable cla = _05_CalcolaClassifica(anno, gara, 0, claSpe, "", "1", serieA, 0, "", finale, priorita, p["Giorno"].ToString().Trim(), serie);
                List<string[]> catqua = _opQ("select Categoria, Qualifica from gestgaredb.premi_catqua where IdPremi = @p0", p["id"]).Rows.Cast<DataRow>()
                    .Select(r => new[] { r[0].ToString().Trim(), r[1].ToString().Trim() }).ToList();
                List<decimal> importi = new List<decimal>();
                foreach (DataRow r in _opQ("select NumeroPremi, ImportoPremio from gestgaredb.premi_importi where IdPremi = @p0 order by Progressivo", p["id"]).Rows)
                    for (int i = 0; i < _opI(r[0]); i++) importi.Add(_05_Dec(r[1]));
                int numero = _opI(p["Numero_Premi"]);
                HashSet<string> premiati = new HashSet<string>();
                if (p["Riservato"].ToString().Trim() == "S" && p["ContaReiscritti"].ToString().Trim() == "S")
                    foreach (DataRow g in _opQ("select Gruppo from gestgaredb.premi where Anno = @p0 and Gara = @p1 and (Riservato is null or Riservato <> 'S')", anno, gara).Rows)
                        foreach (DataRow r in _08_CalcolaPremi(anno, gara, _opI(g[0]), priorita).Rows) premiati.Add(r["Progressivo"] + "-" + r["Reiscrizione"]);
                decimal ritenuta = _05_Dec(p["Ritenuta_Acconto"]), reintegro = _05_Dec(p["Reintegro"]);
                decimal lordoUnico = numero > 0 ? _05_Dec(p["Importo_Lordo"]) / numero : 0;
                int pos = 0;
                foreach (DataRow r in cla.Rows)
                {
                    pos++;
                    if (dt.Rows.Count >= numero) break;
                    string cat = r["Categoria"].ToString(), qua = r["Qualifica"].ToString();
                    if (catqua.Count > 0 && !catqua.Any(c => (c[0] == "" || c[0] == cat) && (c[1] == "" || c[1] == qua))) continue;
                    if (premiati.Contains(r["Progressivo"] + "-" + r["Reiscrizione"])) continue;
                    decimal lordo = dt.Rows.Count < importi.Count ? importi[dt.Rows.Count] : lordoUnico;
                    decimal netto = Math.Round(lordo - lordo * ritenuta / 100, 2) + reintegro;
                    string nominativo = r["Tiratore"].ToString();
                    DataRow d = dt.NewRow();
                    d["Posizione"] = pos.ToString();
                    d["Nominativo"] = nominativo;
                    d["Pettorale"] = r["Pettorale"];
                    d["Categoria"] = cat;
                    d["Qualifica"] = qua;
                    d["Risultato"] = r["TotaleFinale"];
                    d["Importo Lordo"] = lordo.ToString("0.00");
                    d["Reintegro"] = reintegro.ToString("0.00");
                    d["Importo Netto"] = netto.ToString("0.00");
                    d["Progressivo"] = r["Progressivo"];
                    d["Reiscrizione"] = r["Reiscrizione"];
                    d["Gruppo"] = gruppoPremio.ToString();
                    d["Descrizione"] = p["Descrizione"].ToString().Trim();
                    d["DesGruppo"] = p["Descrizione"].ToString().Trim();
                    int sp = nominativo.LastIndexOf(' ');
                    d["Cognome"] = sp > 0 ? nominativo.Substring(0, sp) : nominativo;
                    d["Nome"] = sp > 0 ? nominativo.Substring(sp + 1) : "";
                    d["Specialita"] = prog.Rows.Count > 0 ? prog.Rows[0]["Specialita"].ToString().Trim() : "";
                    dt.Rows.Add(d);
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public DataTable _08_premi(int anno, int gara, int gruppoPremio) { return _08_premi_VS(anno, gara, gruppoPremio); }
        public DataTable _08_premiPriorita(int anno, int gara, int gruppoPremio) { return _08_CalcolaPremi(anno, gara, gruppoPremio, true); }
        public static DataTable _08_premi_VS(int anno, int gara, int gruppoPremio) { return _08_CalcolaPremi(anno, gara, gruppoPremio, false); }

        // Ripartisce numPremiRiservati tra le righe riservate del gruppo in proporzione agli iscritti con le loro cat/qual.
        // Colonne: id premio, Gruppo, Iscritti, Percentuale, Premi, NumeroPremi, Selezioni (la pagina tiene le ultime 5).
        public DataTable _01_CalcolaPremiRiservati(int numPremiRiservati, string gruppoPremioRiservato, int anno, int gara)
        {
            try
            {
                DataTable premi = _opQ("select id, Gruppo from gestgaredb.premi where Anno = @p0 and Gara = @p1 and Riservato = 'S' and GruppoPremioRiservato = @p2 order by Gruppo",
                    anno, gara, _opI(gruppoPremioRiservato));
                DataTable iscr = _opQ("select Categoria, Qualifica from gestgaredb.iscrizioni where Anno = @p0 and Gara = @p1", anno, gara);
                DataTable dt = new DataTable();
                foreach (string c in new[] { "ID", "Gruppo", "Iscritti", "Percentuale", "Premi", "NumeroPremi", "Selezioni" }) dt.Columns.Add(c);
                foreach (DataRow p in premi.Rows)
                {
                    List<string[]> catqua = _opQ("select Categoria, Qualifica from gestgaredb.premi_catqua where IdPremi = @p0", p[0]).Rows.Cast<DataRow>()
                        .Select(r => new[] { r[0].ToString().Trim(), r[1].ToString().Trim() }).ToList();
                    int n = iscr.Rows.Cast<DataRow>().Count(r => catqua.Any(c => (c[0] == "" || c[0] == r[0].ToString().Trim()) && (c[1] == "" || c[1] == r[1].ToString().Trim())));
                    dt.Rows.Add(p[0].ToString(), p[1].ToString(), n.ToString(), "", "", "", string.Join("|", catqua.Select(c => c[0] + ";" + c[1])));
                }
                int totale = dt.Rows.Cast<DataRow>().Sum(r => _opI(r["Iscritti"]));
                int assegnati = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    decimal perc = totale > 0 ? Math.Round(100m * _opI(dt.Rows[i]["Iscritti"]) / totale, 3) : 0;
                    decimal quota = Math.Round(numPremiRiservati * perc / 100, 3);
                    int np = (int)Math.Floor(quota + 0.5m);
                    if (i == dt.Rows.Count - 1 && totale > 0) np = numPremiRiservati - assegnati;   // l'ultima riga chiude la somma
                    np = Math.Max(0, np);
                    assegnati += np;
                    dt.Rows[i]["Percentuale"] = perc.ToString();
                    dt.Rows[i]["Premi"] = quota.ToString();
                    dt.Rows[i]["NumeroPremi"] = np.ToString();
                }
                return dt;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(glo.idgara, "Premi", "_01_CalcolaPremiRiservati", ex.Message);
                return null;
            }
        }

        // Scrive (o aggiorna, per Anno/Gara/Gruppo) ogni riga di premi.
        public bool _01C_ScriviPremi(DataTable dt)
        {
            try
            {
                string[] campi = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c.ToUpper() != "IDGARA").ToList().ToArray();
                foreach (DataRow r in dt.Rows)
                {
                    List<object> v = new List<object> { r["Anno"], r["Gara"], r["Gruppo"] };
                    DataTable esiste = _opQ("select id from gestgaredb.premi where Anno = @p0 and Gara = @p1 and Gruppo = @p2", v.ToArray());
                    v = campi.Select(c => r[c] == DBNull.Value ? null : r[c]).ToList();
                    v.Add(r["IDGara"]);
                    if (esiste.Rows.Count == 0)
                        _opX("insert into gestgaredb.premi (" + string.Join(",", campi) + ",IdGara) values (" + string.Join(",", v.Select((x, i) => "@p" + i)) + ")", v.ToArray());
                    else
                    {
                        v.Add(esiste.Rows[0][0]);
                        _opX("update gestgaredb.premi set " + string.Join(",", campi.Select((c, i) => c + " = @p" + i)) + ", IdGara = @p" + campi.Length + " where id = @p" + (campi.Length + 1), v.ToArray());
                    }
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
                foreach (DataRow r in dt.Rows)
                {
                    _opX("delete from gestgaredb.premi_catqua where IdPremi = @p0", r["IDPremi"]);
                    foreach (string s in r["Selezioni"].ToString().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] cq = s.Split(';');
                        _opX("insert into gestgaredb.premi_catqua (IdPremi, Categoria, Qualifica) values (@p0, @p1, @p2)", r["IDPremi"], cq[0].Trim(), cq.Length > 1 ? cq[1].Trim() : "");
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
                foreach (string id in dt.Rows.Cast<DataRow>().Select(r => r["IDPremi"].ToString()).Distinct())
                    _opX("delete from gestgaredb.premi_importi where IdPremi = @p0", id);
                int progressivo = 0;
                foreach (DataRow r in dt.Rows)
                {
                    string[] p = r["Premi"].ToString().Split('|');
                    _opX("insert into gestgaredb.premi_importi (IdPremi, Progressivo, NumeroPremi, ImportoPremio) values (@p0, @p1, @p2, @p3)",
                        r["IDPremi"], ++progressivo, _opI(p[0]), p.Length > 1 ? _05_Dec(p[1]) : 0);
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
