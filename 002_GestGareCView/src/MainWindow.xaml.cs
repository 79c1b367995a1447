/*
 * Runs the main window's background work on three DispatcherTimers, started in the constructor: a
 * five-minute one that calls FidisInvioRisultati, and two one-second ones whose errors go to the
 * controller's WriteToFileMicro log. Each tick handler follows the same pattern: it returns at
 * once if its busy flag is still set, stops its own timer if its stop flag is set, and otherwise
 * sets the busy flag, awaits its work, logs any exception message and clears the flag. The
 * classifiche timer drives MicroClassificheAsync. For every competition flagged 'N' in
 * log_consuntivazione, it deletes and rewrites the static individual and team ranking tables from
 * the controller's ranking queries. It then marks that competition 'S'.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window,
        GestGareC_Controller.Interface1
    {
        #region "Loader"
        /// <summary>
        /// Static, so every MainWindow instance and any other class in the program read and write
        /// the same selected competition and year.
        /// </summary>
        public static int garaselezionata;
        public static int annoselezionato;

        /// <summary>
        /// Instance DispatcherTimers tick on the window's dispatcher thread, so their handlers can
        /// touch UI elements directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        private System.Windows.Threading.DispatcherTimer timerCentraline;
        /// <summary>
        /// Public and static, so this timer and timerStato below belong to the class rather than to
        /// a window and can be reached from other classes.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer timerPremiRiservati;
        public static System.Windows.Threading.DispatcherTimer timerStato;
        /// <summary>
        /// Both device objects are created as field initializers, so they exist before the
        /// constructor body runs.
        /// </summary>
        private CentralinaElfipa elfipa = new CentralinaElfipa();
        private Multipull multipull = new Multipull();
        private System.Timers.Timer timerLive;
        private System.Windows.Threading.DispatcherTimer TimerColora = new System.Windows.Threading.DispatcherTimer();
        bool xBool = false;
        /// <summary>
        /// Standard Win32 values: GWL_STYLE is the GetWindowLong/SetWindowLong index of the window
        /// style, and WS_SYSMENU is the system-menu bit within that style.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;
        private System.Windows.Threading.DispatcherTimer timerLampeggio;
        private int seconds;
        /// <summary>
        /// Reentrancy guards, one per timer; all ticks run on the dispatcher thread, so plain bools
        /// are enough and no locking is used.
        /// </summary>
        private bool _busy;
        private bool _busy_micro;
        private bool _busy_micro_classifiche;
        /// <summary>
        /// Static controller shared by all instances; the tick handlers use it for every query and
        /// log write, so it must be assigned before the first tick fires.
        /// </summary>
        public static GestGareC_Controller.UserController _controller;
        private bool _inEsecuzione = false;
        /// <summary>
        /// Starts with no tree node recorded as open.
        /// </summary>
        private System.Windows.Controls.TreeViewItem garaAperta = null;

        /// <summary>
        /// SetLastError = true lets callers read the Win32 error code through
        /// Marshal.GetLastWin32Error after a failed GetWindowLong.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        /// <summary>
        /// Builds the window, shows the entry assembly's version, then configures and starts the
        /// three polling timers, so background work begins as soon as the window is constructed.
        /// </summary>
        public MainWindow()
        {
            // Must run first, because tbVersione and pagine are created by the XAML loading that
            // this call performs.
            InitializeComponent();
            InitializeTimer();

            pagine.Navigated += Pagine_Navigated;
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetEntryAssembly();
            Version assemblyVersion = executingAssembly.GetName().Version;
            tbVersione.Text = "Versione: " + assemblyVersion.ToString();

            // Handlers are attached before Start, so no tick can fire without a handler; the Fitav
            // job runs every 5 minutes, the two Micro jobs every second.
            _timer.Interval = TimeSpan.FromMinutes(5);
            _timer.Tick += Timer_Tick_Fitav;
            _timer_microplus.Interval = TimeSpan.FromSeconds(1);
            _timer_microplus.Tick += timer_tick_Micro;
            _timer_microplus_classifiche.Interval = TimeSpan.FromSeconds(1); 
            _timer_microplus_classifiche.Tick += timer_tick_Micro_Classifiche;
            // DispatcherTimer waits one full Interval before the first Tick, so the Fitav send
            // first runs about 5 minutes after start-up.
            Start();
            Start_Micro();
            Start_Micro_Classifiche();
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these timers are already non-null
        /// when the constructor sets their intervals, even though they are declared after it.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private DispatcherTimer _timer_microplus = new DispatcherTimer();
        private DispatcherTimer _timer_microplus_classifiche = new DispatcherTimer();

        /// <summary>
        /// Thin wrappers; a stopped DispatcherTimer stays stopped until Start is called again, and
        /// nothing here restarts it after a stop flag halts it.
        /// </summary>
        void Start()
        {
            _timer.Start();
        }
        void Stop()
        {
            _timer.Stop();
        }
        void Start_Micro()
        {
            _timer_microplus.Start();
        }
        void Stop_Micro()
        {
            _timer_microplus.Stop();
        }
        void Start_Micro_Classifiche()
        {
            _timer_microplus_classifiche.Start();
        }
        void Stop_Micro_Classifiche()
        {
            _timer_microplus_classifiche.Stop();
        }
        /// <summary>
        /// async void is needed for an event handler; the await yields to the dispatcher, so later
        /// ticks can arrive while the send is still running and are dropped by the busy check.
        /// </summary>
        private async void Timer_Tick_Fitav(object sender, EventArgs e)
        {
            if (_busy) return;
            // The stop flag is checked only when no run is in progress, so a send that is already
            // running finishes before the timer is stopped on a later tick.
            if (_stoppa_Fitav)
            {
                Stop();
                return;
            }
            _busy = true;
            try
            {
                await FidisInvioRisultati();
            }
            catch (Exception ex)
            {
                // Exceptions are logged by message only and are not rethrown; an exception
                // escaping an async void handler would reach the dispatcher instead.
                _controller.WriteToFile(ex.Message);
            }
            finally
            {
                // Cleared in finally so a failed run never leaves the flag set, which would make
                // every later tick return early.
                _busy = false;
            }
        }
        /// <summary>
        /// Same guard-and-stop pattern as the Fitav tick, using its own busy flag and stop flag and
        /// the Micro log file.
        /// </summary>
        private async void timer_tick_Micro(object sender, EventArgs e)
        {
            if (_busy_micro) return;
            if (_stoppa_Micro)
            {
                Stop_Micro();
                return;
            }
            _busy_micro = true;
            try
            {
            }
            catch (Exception ex)
            {
                _controller.WriteToFileMicro(ex.Message);
            }
            finally
            {
                _busy_micro = false;
            }
        }
        /// <summary>
        /// Runs MicroClassificheAsync at most once at a time. That method contains no await, so it
        /// completes synchronously on the dispatcher thread inside this tick.
        /// </summary>
        private async void timer_tick_Micro_Classifiche(object sender, EventArgs e)
        {
            if (_busy_micro_classifiche) return;
            if (_stoppa_Micro_Classifiche)
            {
                Stop_Micro_Classifiche();
                return;
            }
            _busy_micro_classifiche = true;
            try
            {
                // If this throws partway, the rows already written stay in the database and
                // log_consuntivazione keeps 'N', because its update is the last step; the next
                // tick, one second later, deletes and rebuilds the same competition.
                await MicroClassificheAsync();
            }
            catch (Exception ex)
            {
                // Errors go to the Micro log with message only; the timer keeps running.
                _controller.WriteToFileMicro(ex.Message);
            }
            finally
            {
                _busy_micro_classifiche = false;
            }
        }
        /// <summary>
        /// For each pending (anno, gara) pair, rebuilds the static rankings of every programma row
        /// active today. Individual rows go to classifichestatiche and
        /// classifichestatichedettaglio. Team rows go to the three classifichestatichesquadra
        /// tables. The pair is then marked done. Each ranking is written twice, once from a
        /// controller call with true and once with false, and each row carries that flag as its
        /// last value.
        /// </summary>
        private async Task MicroClassificheAsync()
        {
            // The whole job is off unless glo.GiochiMediterraneo is true; in that case the tick
            // does nothing, and log entries stay 'N'.
            if (!glo.GiochiMediterraneo) return;
            // The group by yields one row per (anno, gara) pair, however many 'N' log rows that
            // pair has.
            string sql = "select anno, gara from gestgaredb.log_consuntivazione where fatto = 'N' group by Anno, Gara";
            System.Data.DataTable tConsuntivato = _controller.EseguiQuery(sql);
            for (int s = 0; s < tConsuntivato.Rows.Count; s++)
            {
                // Only programma rows whose Data_Inizio..Data_Fine range contains today's date are
                // rebuilt; the anno and gara values are inserted as plain text into the query.
                sql = "select * from gestgaredb.programma a where DAta_INizio <= DATE(NOW()) and Data_Fine >= DATE(NOW()) and Anno = " + tConsuntivato.Rows[s]["anno"].ToString().Trim() + " and Gara = " + tConsuntivato.Rows[s]["gara"].ToString().Trim();
                System.Data.DataTable tProgramma = _controller.EseguiQuery(sql);
                for (int i = 0; i < tProgramma.Rows.Count; i++)
                {
                    // Old rows for this idgara are deleted first, so rerunning the job for the
                    // same competition replaces its ranking instead of duplicating it.
                    sql = "delete from gestgaredb.classifichestatiche where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim();
                    _controller.EseguiQueryGenerica(sql);
                    sql = "delete from gestgaredb.classifichestatichedettaglio where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim();
                    _controller.EseguiQueryGenerica(sql);
                    decimal tt;
                    bool ok = decimal.TryParse(tProgramma.Rows[i]["Piattelli_Ind"].ToString().Trim(), out tt);
                    decimal pi;
                    ok = decimal.TryParse(tProgramma.Rows[i]["PiattelliSerie"].ToString().Trim(), out pi);
                    // This is the number of series. A failed parse leaves 0, and a zero divisor
                    // gives 0 series. For example, 125 / 25 = 5 series. A fractional result
                    // such as 5.2 is cast to 5 for the ranking call, and the f <= totalepiattelli
                    // loops below also stop at 5.
                    decimal totalepiattelli = pi != 0 ? tt / pi : 0;
                    // One ranking per gruppo of this competition; if the competition has no
                    // groups, no individual rows are written, but its old rows have still been
                    // deleted above.
                    sql = "select * from gestgaredb.gruppi where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim();
                    System.Data.DataTable tGruppo = _controller.EseguiQuery(sql);
                    for (int j = 0; j < tGruppo.Rows.Count; j++)
                    {
                        // The series count is passed truncated to int as a string, and the true
                        // argument before -1 selects the ranking whose rows are stored with flag
                        // true.
                        System.Data.DataTable t1 = _controller._05_Classifica(
                            Convert.ToInt32(tProgramma.Rows[i]["Anno"].ToString().Trim()),
                            Convert.ToInt32(tProgramma.Rows[i]["Gara"].ToString().Trim()),
                            Convert.ToInt32(tGruppo.Rows[j]["Gruppo"].ToString().Trim()),
                            "1",
                            ((int)totalepiattelli).ToString().Trim(),
                            0,
                           "", false, "T", true, -1);
                        // Rank position is the row's order in the returned table: row k is stored
                        // as position k + 1.
                        for (int k = 0; k < t1.Rows.Count; k++)
                        {
                            // The insert lists no columns, so its values must match
                            // classifichestatiche's column order: idgara, gruppo, position,
                            // Progressivo, Reiscrizione, TotaleQualifica, SerieA, five ISSF steps,
                            // TotaleFinale, SerieB and the flag.
                            sql = "insert into gestgaredb.classifichestatiche values (" +
                                tProgramma.Rows[i]["id"].ToString().Trim() + " , " +
                                tGruppo.Rows[j]["Gruppo"].ToString().Trim() + " , " +
                                (k + 1).ToString() +
                                " , ";
                            // The numeric fields are written unquoted as returned; only the SerieA
                            // and SerieB text fields are quoted and passed through
                            // _controller.Safe.
                            sql +=
                                " " + t1.Rows[k]["Progressivo"]?.ToString() + ", " +
                                t1.Rows[k]["Reiscrizione"]?.ToString() + ", " +
                                t1.Rows[k]["TotaleQualifica"]?.ToString() + " , " +
                                " '" + _controller.Safe(t1.Rows[k]["SerieA"]?.ToString()) + "', ";
                            // A blank ISSF step becomes SQL null, so a shooter with only 3 steps
                            // filled gets values for steps 1 to 3 and null for steps 4 and 5.
                            for (int h = 1; h <= 5; h++)
                            {
                                sql += (t1.Rows[k]["ISSF Step " + h.ToString()].ToString().Trim() == "" ? "null" : t1.Rows[k]["ISSF Step " + h.ToString()].ToString().Trim()) + ", ";
                            }
                            sql += " " + t1.Rows[k]["TotaleFinale"]?.ToString() + ",'" + _controller.Safe(t1.Rows[k]["SerieB"]?.ToString()) + "', true)";
                            _controller.EseguiQueryGenerica(sql);
                            // One detail row per series that has a value; with 5 series and Serie3
                            // blank, series 1, 2, 4 and 5 are inserted and 3 is skipped.
                            for (int f = 1; f <= totalepiattelli; f++)
                            {
                                if (t1.Rows[k]["Serie" + f.ToString()].ToString().Trim() == "") continue;
                                sql = "insert into gestgaredb.classifichestatichedettaglio values (";
                                sql += tProgramma.Rows[i]["id"].ToString().Trim() + " , " +
                                tGruppo.Rows[j]["Gruppo"].ToString().Trim() + ", " +
                                (k + 1).ToString() + "," +
                                f.ToString() + " , " + t1.Rows[k]["Serie" + f.ToString()].ToString().Trim() + ", true)";
                                _controller.EseguiQueryGenerica(sql);
                            }
                        }



                        // Same ranking for the same group with false in place of true; its rows
                        // are written with flag false and use the same position numbering from 1.
                        t1 = _controller._05_Classifica(
                            Convert.ToInt32(tProgramma.Rows[i]["Anno"].ToString().Trim()),
                            Convert.ToInt32(tProgramma.Rows[i]["Gara"].ToString().Trim()),
                            Convert.ToInt32(tGruppo.Rows[j]["Gruppo"].ToString().Trim()),
                            "1",
                            ((int)totalepiattelli).ToString().Trim(),
                            0,
                           "", false, "T", false, -1);
                        // Identical layout to the true pass above; only the trailing flag in the
                        // main and detail inserts differs.
                        for (int k = 0; k < t1.Rows.Count; k++)
                        {
                            sql = "insert into gestgaredb.classifichestatiche values (" +
                                tProgramma.Rows[i]["id"].ToString().Trim() + " , " +
                                tGruppo.Rows[j]["Gruppo"].ToString().Trim() + " , " +
                                (k + 1).ToString() +
                                " , ";
                            sql +=
                                " " + t1.Rows[k]["Progressivo"]?.ToString() + ", " +
                                t1.Rows[k]["Reiscrizione"]?.ToString() + ", " +
                                t1.Rows[k]["TotaleQualifica"]?.ToString() + " , " +
                                " '" + _controller.Safe(t1.Rows[k]["SerieA"]?.ToString()) + "', ";
                            for (int h = 1; h <= 5; h++)
                            {
                                sql += (t1.Rows[k]["ISSF Step " + h.ToString()].ToString().Trim() == "" ? "null" : t1.Rows[k]["ISSF Step " + h.ToString()].ToString().Trim()) + ", ";
                            }
                            sql += " " + t1.Rows[k]["TotaleFinale"]?.ToString() + ",'" + _controller.Safe(t1.Rows[k]["SerieB"]?.ToString()) + "', false)";
                            _controller.EseguiQueryGenerica(sql);
                            for (int f = 1; f <= totalepiattelli; f++)
                            {
                                if (t1.Rows[k]["Serie" + f.ToString()].ToString().Trim() == "") continue;
                                sql = "insert into gestgaredb.classifichestatichedettaglio values (";
                                sql += tProgramma.Rows[i]["id"].ToString().Trim() + " , " +
                                tGruppo.Rows[j]["Gruppo"].ToString().Trim() + ", " +
                                (k + 1).ToString() + "," +
                                f.ToString() + " , " + t1.Rows[k]["Serie" + f.ToString()].ToString().Trim() + ", false)";
                                _controller.EseguiQueryGenerica(sql);
                            }
                        }



                    }
                    // Distinct non-empty team categories of this competition, sorted by name.
                    sql = "Select Cat_Squadra from gestgaredb.iscrizioni where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim() + " and Cat_Squadra <> '' and Cat_Squadra is not null group by Cat_Squadra order by Cat_Squadra ";
                    System.Data.DataTable tCategorie = _controller.EseguiQuery(sql);
                    // Team tables are cleared and rebuilt only when at least one category exists;
                    // with none, any earlier team rows for this idgara stay as they were.
                    if (tCategorie.Rows.Count > 0)
                    {
                        sql = "delete from gestgaredb.classifichestatichesquadra where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim();
                        _controller.EseguiQueryGenerica(sql);
                        sql = "delete from gestgaredb.classifichestatichesquadratiratori where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim();
                        _controller.EseguiQueryGenerica(sql);
                        sql = "delete from gestgaredb.classifichestatichesquadratiratoridettaglio where idgara = " + tProgramma.Rows[i]["id"].ToString().Trim();
                        _controller.EseguiQueryGenerica(sql);
                        // Team ranking pass with the true flag, one controller call per category.
                        for (int k = 0; k < tCategorie.Rows.Count; k++)
                        {
                            // The returned table mixes member rows and team rows: a row with a
                            // non-blank Posizione is a team, and the rows before it (back to the
                            // previous team) are that team's members.
                            System.Data.DataTable t1 = _controller._05_ClassificheSquadraMixedTeam(
                            Convert.ToInt32(tProgramma.Rows[i]["Anno"].ToString().Trim()),
                            Convert.ToInt32(tProgramma.Rows[i]["Gara"].ToString().Trim()),
                            true,
                            "1",
                            ((int)totalepiattelli).ToString().Trim(),
                            tCategorie.Rows[k][0].ToString().Trim(),
                            true);
                            // prec is the index of the first member row of the current team;
                            // attuale is the index of the team row itself.
                            int prec = 0;
                            int attuale = 0;
                            for (int f = 0; f < t1.Rows.Count; f++)
                            {
                                // Example: rows 0 and 1 have blank Posizione and row 2 has
                                // Posizione 1, so the team from row 2 is written with members at
                                // rows 0 and 1.
                                if (t1.Rows[f]["Posizione"].ToString().Trim() != "")
                                {
                                    attuale = f;
                                    sql = "insert into gestgaredb.classifichestatichesquadra values (";
                                    sql = sql + tProgramma.Rows[i]["id"].ToString().Trim() + ",'" + _controller.Safe(tCategorie.Rows[k][0].ToString().Trim()) + "',";
                                    // Column 1 of the team row is read by position, not by name;
                                    // it is quoted and passed through _controller.Safe like the
                                    // category.
                                    sql = sql + "'" + _controller.Safe(t1.Rows[f][1].ToString().Trim()) + "',";
                                    sql = sql + t1.Rows[f]["Posizione"].ToString().Trim() + ", ";
                                    sql = sql + t1.Rows[f]["Totale"].ToString().Trim() + ", ";
                                    sql = sql + t1.Rows[f]["Shoot IN"].ToString().Trim() + ", ";
                                    for (int h = 1; h <= 3; h++)
                                    {
                                        sql = sql + (t1.Rows[f]["Step" + h.ToString()].ToString().Trim() == "" ? "null" : t1.Rows[f]["Step" + h.ToString()].ToString().Trim()) + ", ";
                                    }
                                    sql = sql + t1.Rows[f]["Totale Finale"].ToString().Trim() + ", ";
                                    sql = sql + t1.Rows[f]["Shoot OFF"].ToString().Trim() + ", true)";
                                    _controller.EseguiQueryGenerica(sql);

                                    // Members are rows prec to attuale - 1. Each member row
                                    // repeats the team's category, column-1 value and Posizione so
                                    // it can be matched to its team row.
                                    for (int h = prec; h < attuale; h++)
                                    {
                                        sql = "insert into gestgaredb.classifichestatichesquadratiratori values (";
                                        sql = sql + tProgramma.Rows[i]["id"].ToString().Trim() + ",'" + _controller.Safe(tCategorie.Rows[k][0].ToString().Trim()) + "',";
                                        sql = sql + "'" + _controller.Safe(t1.Rows[f][1].ToString().Trim()) + "',";
                                        sql = sql + t1.Rows[f]["Posizione"].ToString().Trim() + ", ";
                                        // Member number restarts at 1 for each team. In the
                                        // example above, rows 0 and 1 become members 1 and 2, and
                                        // after prec moves to 3 a team at row 5 has rows 3 and 4
                                        // as members 1 and 2.
                                        sql = sql + (h-prec+1).ToString() + ", ";
                                        sql = sql + t1.Rows[h]["Progressivo"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Reiscrizione"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Totale"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Shoot IN"].ToString().Trim() + ", ";
                                        for (int h1 = 1; h1 <= 3; h1++)
                                        {
                                            sql = sql + (t1.Rows[h]["Step" + h1.ToString()].ToString().Trim() == "" ? "null" : t1.Rows[h]["Step" + h1.ToString()].ToString().Trim())+", ";
                                        }
                                        sql = sql + t1.Rows[h]["Totale Finale"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Shoot OFF"].ToString().Trim() + ", true)";
                                        _controller.EseguiQueryGenerica(sql);
                                        // Per-member series detail, skipping blank series as in
                                        // the individual detail; the series number is written
                                        // quoted as text, unlike the individual detail.
                                        for (int h1 = 1; h1 <= totalepiattelli; h1++)
                                        {
                                            if (t1.Rows[h]["Serie" + h1.ToString()].ToString().Trim() == "") continue;
                                            sql = "insert into gestgaredb.classifichestatichesquadratiratoridettaglio values (";
                                            sql = sql + tProgramma.Rows[i]["id"].ToString().Trim() + ",'" + _controller.Safe(tCategorie.Rows[k][0].ToString().Trim()) + "',";
                                            sql = sql + "'" + _controller.Safe(t1.Rows[f][1].ToString().Trim()) + "',";
                                            sql = sql + t1.Rows[f]["Posizione"].ToString().Trim() + ", ";
                                            sql = sql + (h - prec + 1).ToString() + ", ";
                                            sql = sql + t1.Rows[h]["Progressivo"].ToString().Trim() + ", ";
                                            sql = sql + t1.Rows[h]["Reiscrizione"].ToString().Trim() + ", ";
                                            sql = sql + " '"+h1.ToString() +"', ";
                                            sql = sql + t1.Rows[h]["Serie" + h1.ToString()].ToString().Trim() + ", true)";
                                            _controller.EseguiQueryGenerica(sql);
                                        }
                                    }
                                    // The next team's members start right after this team row; if
                                    // a team row directly follows another, prec equals attuale and
                                    // the member loop inserts nothing.
                                    prec = attuale + 1;
                                }
                            }
                        }

                        // Same team pass repeated with false, writing flag false into all three
                        // team tables.
                        for (int k = 0; k < tCategorie.Rows.Count; k++)
                        {
                            System.Data.DataTable t1 = _controller._05_ClassificheSquadraMixedTeam(
                            Convert.ToInt32(tProgramma.Rows[i]["Anno"].ToString().Trim()),
                            Convert.ToInt32(tProgramma.Rows[i]["Gara"].ToString().Trim()),
                            true,
                            "1",
                            ((int)totalepiattelli).ToString().Trim(),
                            tCategorie.Rows[k][0].ToString().Trim(),
                            false);

                            // Counters restart for each category, because each controller call
                            // returns its own table starting at row 0.
                            int prec = 0;
                            int attuale = 0;
                            for (int f = 0; f < t1.Rows.Count; f++)
                            {
                                if (t1.Rows[f]["Posizione"].ToString().Trim() != "")
                                {
                                    attuale = f;
                                    sql = "insert into gestgaredb.classifichestatichesquadra values (";
                                    sql = sql + tProgramma.Rows[i]["id"].ToString().Trim() + ",'" + _controller.Safe(tCategorie.Rows[k][0].ToString().Trim()) + "',";
                                    sql = sql + "'" + _controller.Safe(t1.Rows[f][1].ToString().Trim()) + "',";
                                    sql = sql + t1.Rows[f]["Posizione"].ToString().Trim() + ", ";
                                    sql = sql + t1.Rows[f]["Totale"].ToString().Trim() + ", ";
                                    sql = sql + t1.Rows[f]["Shoot IN"].ToString().Trim() + ", ";
                                    for (int h = 1; h <= 3; h++)
                                    {
                                        sql = sql + (t1.Rows[f]["Step" + h.ToString()].ToString().Trim() == "" ? "null" : t1.Rows[f]["Step" + h.ToString()].ToString().Trim()) + ", ";
                                    }
                                    sql = sql + t1.Rows[f]["Totale Finale"].ToString().Trim() + ", ";
                                    sql = sql + t1.Rows[f]["Shoot OFF"].ToString().Trim() + ", false)";
                                    _controller.EseguiQueryGenerica(sql);
                                    // Same member grouping as the true pass: rows between the
                                    // previous team row and this one.
                                    for (int h = prec; h < attuale; h++)
                                    {
                                        sql = "insert into gestgaredb.classifichestatichesquadratiratori values (";
                                        sql = sql + tProgramma.Rows[i]["id"].ToString().Trim() + ",'" + _controller.Safe(tCategorie.Rows[k][0].ToString().Trim()) + "',";
                                        sql = sql + "'" + _controller.Safe(t1.Rows[f][1].ToString().Trim()) + "',";
                                        sql = sql + t1.Rows[f]["Posizione"].ToString().Trim() + ", ";
                                        sql = sql + (h - prec + 1).ToString() + ", ";
                                        sql = sql + t1.Rows[h]["Progressivo"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Reiscrizione"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Totale"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Shoot IN"].ToString().Trim() + ", ";
                                        for (int h1 = 1; h1 <= 3; h1++)
                                        {
                                            sql = sql + (t1.Rows[h]["Step" + h1.ToString()].ToString().Trim() == "" ? "null" : t1.Rows[h]["Step" + h1.ToString()].ToString().Trim()) + ", ";
                                        }
                                        sql = sql + t1.Rows[h]["Totale Finale"].ToString().Trim() + ", ";
                                        sql = sql + t1.Rows[h]["Shoot OFF"].ToString().Trim() + ", false)";
                                        _controller.EseguiQueryGenerica(sql);
                                        for (int h1 = 1; h1 <= totalepiattelli; h1++)
                                        {
                                            if (t1.Rows[h]["Serie" + h1.ToString()].ToString().Trim() == "") continue;
                                            sql = "insert into gestgaredb.classifichestatichesquadratiratoridettaglio values (";
                                            sql = sql + tProgramma.Rows[i]["id"].ToString().Trim() + ",'" + _controller.Safe(tCategorie.Rows[k][0].ToString().Trim()) + "',";
                                            sql = sql + "'" + _controller.Safe(t1.Rows[f][1].ToString().Trim()) + "',";
                                            sql = sql + t1.Rows[f]["Posizione"].ToString().Trim() + ", ";
                                            sql = sql + (h - prec + 1).ToString() + ", ";
                                            sql = sql + t1.Rows[h]["Progressivo"].ToString().Trim() + ", ";
                                            sql = sql + t1.Rows[h]["Reiscrizione"].ToString().Trim() + ", ";
                                            sql = sql + " '" + h1.ToString() + "', ";
                                            sql = sql + t1.Rows[h]["Serie" + h1.ToString()].ToString().Trim() + ", false)";
                                            _controller.EseguiQueryGenerica(sql);
                                        }
                                    }
                                    prec = attuale + 1;
                                }
                            }
                        }


                    }
                }
                // Reads anno and gara by column index 0 and 1, matching the select order above.
                // This runs once per pair whether or not any programma row matched today's date,
                // so the pair is marked 'S' even when nothing was rebuilt.
                sql = "update gestgaredb.log_consuntivazione set fatto = 'S' where Anno = " + tConsuntivato.Rows[s][0].ToString().Trim() + " and Gara = " + tConsuntivato.Rows[s][1].ToString().Trim();
                _controller.EseguiQueryGenerica(sql);
            }
        }

    }
}
