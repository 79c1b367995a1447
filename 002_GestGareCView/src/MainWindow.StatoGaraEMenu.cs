/*
 * Reads the interface settings to show and optionally start the control unit in use, fills two
 * tracking grids with one column per competition day, and colours grid columns from progress
 * flags. It also builds the navigation tree of competitions, copies it into a separate menu, and
 * runs file cleanup and database dumps in the background. Shared state lives on glo and on the
 * fields annoselezionato, garaselezionata and garaAperta. _01_crea_albero calls statoCentralina,
 * builds the tree, navigates to the dashboard page and only then calls DoppiaGareNelMenu, which
 * reads the finished tree. statoGara creates the column headers that
 * dgAvanzamento_AutoGeneratedColumns later matches by text to apply cell styles.
 */
using System;
using System.Diagnostics;
using System.IO;
    using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Data.Odbc ;
using System.Timers;
using System.Data;


using System.Linq;
using GestGareC_Model;
using GestGareC_Controller;
using GestGareC_View;
using MimeKit;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using System.ServiceProcess;


namespace GestGareC_View
{
    public partial class MainWindow : System.Windows.Window, Interface1
    {
        /// <summary>
        /// Loads the first row of Impostazioni_interfacce into glo, makes sure AbilitazioneCampi
        /// has rows for fields 1 to 16, and shows the unit's name in pieCentralina. When
        /// AvvioAutomaticoInterfaccia is 1, it also starts the unit. Only IOException is caught
        /// here, so other exceptions reach the caller; _01_crea_albero catches all of them.
        /// </summary>
        public void statoCentralina()
        {
            try
            {
                string risposta = "";
                // Defaults are set before the read, so an empty settings table leaves automatic
                // start off and the serial port at COM1.
                glo.AvvioAutomaticoInterfaccia = 0;
                glo.elfipaSeriale = "COM1";

                string ctrl;

                string sC = "select *  from Impostazioni_interfacce";
                DataTable daC = _controller.EseguiQuery(sC);

                if (daC.Rows.Count > 0)
                {
                    glo.centralinaInUso = daC.Rows[0]["CentralinaInUso"].ToString();
                    // TryParse sets the out value to 0 on failure, so a non-numeric setting turns
                    // automatic start off. The success flag is not used.
                    bool success = int.TryParse(daC.Rows[0]["AvvioAutomaticoInterfaccia"].ToString(), out glo.AvvioAutomaticoInterfaccia);
                    glo.serverEP = daC.Rows[0]["ServerEP"].ToString();
                    // The same settings table is read again to get TotaleCampi from its first row.
                    DataTable daCampi = _controller.EseguiQuery("select * from impostazioni_interfacce");
                    if (daCampi.Rows.Count > 0)
                    {
                        glo.campiImpianto = Convert.ToInt32(daCampi.Rows[0]["TotaleCampi"]);
                    }
                }

                // i runs from 0 to 15, so campoint is checked for 1 to 16. Only missing numbers
                // are inserted, disabled (abilitato 0), with campo set to the same number as text.
                // For example, if rows 1 to 10 exist, six inserts add 11 to 16, and existing rows
                // are never changed.
                for (int i = 0; i < 16; i++)
                {

                    sC = "select *  from AbilitazioneCampi where campoint=" + (i + 1).ToString();
                    DataTable daC2 = _controller.EseguiQuery(sC);

                    if (daC2.Rows.Count == 0)
                        _controller.EseguiQueryGenerica("INSERT INTO AbilitazioneCampi (campo, abilitato, campoint) values ('" + (i + 1).ToString() + "', 0, " + (i + 1).ToString() + ")");
                }

                // Any code other than EL, BA or EP, including an empty string, shows "Nessuna".
                switch (glo.centralinaInUso)
                {
                    case ("EL"):
                        pieCentralina.Content = "ELFIPA";
                        break;
                    case ("BA"):
                        pieCentralina.Content = "BALLERINI";
                        break;
                    case ("EP"):
                        pieCentralina.Content = "EL.PROG.";
                        break;
                    default:  // nessuna centralina
                        pieCentralina.Content = "Nessuna";
                        break;
                }

                // The unit is started only when the setting is exactly 1. Otherwise only the label
                // above is set.
                if (glo.AvvioAutomaticoInterfaccia == 1)
                {
                    switch (glo.centralinaInUso)
                    {
                        case ("EL"):
                            glo.centralinaAttiva = true;
                            // The watchdog value is read through the controller. "1" colours
                            // bCentralina green and any other value colours it red.
                            ctrl = _controller.ReadWatchDog(ref statoCentraline);

                            if (ctrl == "1")
                            {
                                bCentralina.Background = Brushes.Green;
                            }
                            else
                            {
                                bCentralina.Background = Brushes.Red;
                            }

                            // The serial port is read from the settings row only in this branch.
                            // For other units it stays at the COM1 default set above.
                            glo.elfipaSeriale = daC.Rows[0]["ElfipaPortaSeriale"].ToString();

                            // "0" is written only after the read, so the colour above reflects the
                            // value as it was before this write.
                            _controller.WriteWatchDog("0");

                            break;
                        // Selecting BA starts nothing and leaves glo.centralinaAttiva unchanged.
                        case ("BA"):
                            break;
                        case ("EP"):
                            risposta = "";
                            // startMultipull reports errors through the ref string. An empty
                            // string counts as a successful connection and makes the unit active.
                            multipull.startMultipull(ref risposta);
                            if (risposta != "")
                            {
                                MessageBox.Show("Errore collegamento con MULTIPULL: " + risposta);
                                glo.centralinaAttiva = false;
                            }
                            else
                            {
                                glo.centralinaAttiva = true;
                            }

                            break;

                        default:  // nessuna centralina
                            break;
                    }
                }
            }
            catch (IOException s)
            {
                MessageBox.Show("StatoCentralina: " + s.Message);
            }
        }

        /// <summary>
        /// Returns at once for id 0. Otherwise it fills dgTracking with one column per day, marking
        /// OK in the draw and shooting-order rows, then binds a header-only grid to dgAvanzamento
        /// and writes the competition mode to pieModo. The day count is kk.Days + 1. For example,
        /// if dataInizio is day 10 and dataFine is day 12, kk.Days is 2 and columns 1, 2 and 3 are
        /// created.
        /// </summary>
        public void statoGara(int idGara)
        {
            if (idGara == 0) return;

            int risultato = 0;
            DataTable dt = new DataTable();
 
            // FORMATO GIORNO  \\

            //   Carico le intestazioni della grid
            //   sfrutto la variabile glo.dataInizio e data fine
            TimeSpan kk = glo.dataFine - glo.dataInizio;
         
            // Column G holds the row labels, and the day columns that follow are named "1", "2"
            // and so on. Later cells are addressed by these names.
            dt.Columns.Add("G", typeof(string));

            int cc;
            for (cc = 1; cc <= kk.Days+1; cc++)
            {
                dt.Columns.Add(cc.ToString(), typeof(string));
            }
      

            dt.Rows.Add();
            // Row 0 repeats the day numbers as visible headers, row 1 holds the draw flags and row
            // 2 holds the shooting-order flags.
            dt.Rows[0]["G"] = "Giorno";

            for (cc = 1; cc <= kk.Days+1; cc++)
            {
                dt.Rows[0][cc] = cc.ToString();
            }

            dt.Rows.Add();
            dt.Rows[1]["G"] = "Sorteg.";

            dt.Rows.Add();
            dt.Rows[2]["G"] = "O.Tiro";
      
            //  carico il tracking delle fasi

            string sql = "select *  from Tracking where idgara=" + idGara.ToString() + " ORDER BY GIORNO";
            DataTable tracking = _controller.EseguiQuery(sql);
            if (tracking.Rows.Count > 0)
            {
                for (int conta = 0; conta < tracking.Rows.Count; conta++)
                {
                    int giorno = Convert.ToInt32(tracking.Rows[conta]["giorno"]);
                    // Tracking days beyond the last day column are skipped, because no column with
                    // that name exists.
                    if (giorno > kk.Days+1) continue;
                    // Only a flag of 1 writes "OK". Any other value leaves the cell empty. Each
                    // tracking row writes only into its own day's column.
                    risultato = Convert.ToInt32(tracking.Rows[conta]["sorteggio"]) ;
                    if (risultato == 1)
                        dt.Rows[1][giorno.ToString()] = "OK";
                    risultato = Convert.ToInt32(tracking.Rows[conta]["ordine_tiro"]);
                    if (risultato == 1)
                        dt.Rows[2][giorno.ToString()] = "OK";
                }
            }

            dgTracking.ItemsSource = dt.DefaultView  ;

            dgTracking.Items.Refresh();
            // TimerColora is started only after the tracking grid has been bound and refreshed.
            TimerColora.Start();



            // A second table is built for the progress grid. It has five fixed phase columns, then
            // a Sort-n and OrdTir-n pair for each day, then four closing columns. With two days
            // the middle part is Sort-1, OrdTir-1, Sort-2, OrdTir-2. These names must match the
            // headers checked in dgAvanzamento_AutoGeneratedColumns.
            dt = new DataTable();

       

            // FORMATO GIORNO     \\
            dt.Columns.Add("Programma" );
            dt.Columns.Add("Gruppi");
            dt.Columns.Add("Premi");
            dt.Columns.Add("Iscriz");
            dt.Columns.Add("Comp-Squ");
            int ff;
            for (ff = 1; ff <=kk.Days+1; ff++)
            {
                dt.Columns.Add("Sort-" + ff.ToString());
                dt.Columns.Add("OrdTir-" + ff.ToString());
            }

            dt.Columns.Add("Statini"); 
            dt.Columns.Add("Risultati");
            dt.Columns.Add("Classifiche");
            dt.Columns.Add("FineGara");

            // The only row copies each column name as its text. No progress data is written into
            // the cells.
            dt.Rows.Add();
            dt.Rows[0]["Programma"] = "Programma";
            dt.Rows[0]["Gruppi"] = "Gruppi";
            dt.Rows[0]["Premi"] = "Premi";
            dt.Rows[0]["Iscriz"] = "Iscriz";
            dt.Rows[0]["Comp-Squ"] = "Comp-Squ";

            for (ff = 1; ff <= kk.Days+1; ff++)
            {
                dt.Rows[0]["Sort-" + ff.ToString()] = "Sort-" + ff.ToString();
                dt.Rows[0]["OrdTir-" + ff.ToString()] = "OrdTir-" + ff.ToString();         
            }
   
            dt.Rows[0]["Statini"] = "Statini";
            dt.Rows[0]["Risultati"] = "Risultati";
            dt.Rows[0]["Classifiche"] = "Classifiche";
            dt.Rows[0]["FineGara"] = "FineGara";

            // Per il momento carico solo le intestazioni  

            dgAvanzamento.ItemsSource = dt.DefaultView;

            // The label starts with Internazionale when tipoCompetizione is "I" and Nazionale for
            // any other value. Each set flag then appends ", label" in this fixed order. For
            // example, a national competition with individuale and sorteggio set to 1 gives
            // "Nazionale, Individuale, a Sorteggio".
            string pie = "";

            if (glo.tipoCompetizione == "I")
                pie = pie + "Internazionale";
            else
                pie = pie + "Nazionale";
            if (glo.individuale == 1)
                pie = pie + ", Individuale";
            if (glo.squadreNonPrefissate == 1)
                pie = pie + ", a Squadre Non Prefissate";
            if (glo.squadrePrefissate == 1)
                pie = pie + ", a Squadre Prefissate";
            if (glo.mixedTeam == 1)
                pie = pie + ", Mixed Team";
            if (glo.scorrere == 1)
                pie = pie + ", a Scorrere";
            if (glo.sorteggio == 1)
                pie = pie + ", a Sorteggio";

            if (glo.MatPom == true)
                pie = pie + ", Mat/Pom";

            if (glo.Isc_2Giorno == true)
                pie = pie + ", Iscritti 2° giorno";

            if (glo.PartGio == true)
                pie = pie + ", Partecip.Giorn.";
            if (glo.ShootingData == true)
                pie = pie + ", Shooting Data";
            if (glo.Fitasc == true)
                pie = pie + ", Fitasc";
            if (glo.TriplettoPC == true)
                pie = pie + ", Tripletto PC";
            if (glo.DoppiettoPC == true)
                pie = pie + ", Doppietto PC";
            if (glo.MakeaBreak == true)
                pie = pie + ", Make A Break";

            pieModo.Content = pie;

        }

        /// <summary>
        /// Colours the progress grid's columns from the Tracking rows of glo.idgara, matching
        /// columns by header text. The five phase flags come from the first row, which is the
        /// earliest day in the ORDER BY, and the draw and shooting-order flags come from each day's
        /// row. A column gets a style only when its flag is exactly 1. FindResource throws if a
        /// style key is not found.
        /// </summary>
        private void dgAvanzamento_AutoGeneratedColumns(object sender, EventArgs e)
        {
            TimeSpan kk = glo.dataFine - glo.dataInizio;
            int giorni = kk.Days + 1;
            int programma = 0;
            int gruppi = 0;
            int premi = 0;
            int iscrizioni = 0;
            int cqs = 0;
            // Indexed by day number, so size giorni + 1 lets days 1 to giorni be used directly.
            // Index 0 in the second dimension is the draw flag and index 1 is the shooting-order
            // flag.
            int[,] info = new int[giorni + 1, 2];

            string sql = "select *  from Tracking where idgara=" + glo.idgara.ToString() + " ORDER BY GIORNO";
            DataTable tracking = _controller.EseguiQuery(sql);
            if (tracking.Rows.Count > 0)
            {
                programma =Convert.ToInt32(tracking.Rows[0]["Programma"]);
                gruppi = Convert.ToInt32(tracking.Rows[0]["Gruppi"]);
                premi = Convert.ToInt32(tracking.Rows[0]["Premi"]);
                iscrizioni =  Convert.ToInt32(tracking.Rows[0]["iscrizioni"]);
                cqs = Convert.ToInt32(tracking.Rows[0]["Composizione_Squadre"]);
                for (int conta = 0; conta < tracking.Rows.Count; conta++)
                {
                    int giorno = Convert.ToInt32(tracking.Rows[conta]["giorno"]);
                    // Days past the competition span are skipped so the array index stays in
                    // range.
                    if (giorno > giorni)
                        continue;
                    info[giorno, 0] = Convert.ToInt32(tracking.Rows[conta]["sorteggio"]);
                    info[giorno, 1] = Convert.ToInt32(tracking.Rows[conta]["ordine_tiro"]);
                }
            }

            // meglio fare un ciclo sulle colonne della dgcche sul datatable
            foreach (DataGridColumn colonna in dgAvanzamento.Columns)
            {
                // Header?.ToString() yields null for a column with no header, so the comparison is
                // false and the column is left as it is. Programma and Comp-Squ turn green, Gruppi
                // and Premi light blue, and Iscriz orange.
                if (colonna.Header?.ToString() == "Programma" && programma == 1) colonna.CellStyle = (Style)FindResource("StyleVerde");
                if (colonna.Header?.ToString() == "Gruppi" && gruppi == 1) colonna.CellStyle = (Style)FindResource("StyleCeleste");
                if (colonna.Header?.ToString() == "Premi" && premi == 1) colonna.CellStyle = (Style)FindResource("StyleCeleste");
                if (colonna.Header?.ToString() == "Iscriz" && iscrizioni == 1) colonna.CellStyle = (Style)FindResource("StyleArancio");
                if (colonna.Header?.ToString() == "Comp-Squ" && cqs == 1) colonna.CellStyle = (Style)FindResource("StyleVerde");
                // For each day, Sort-n columns turn green and OrdTir-n columns turn light blue
                // when that day's flag is 1.
                for (int i = 1; i <= giorni; i++)
                {
                    if (colonna.Header?.ToString() == "Sort-" + i.ToString())
                    {
                        if (info[i, 0] == 1) colonna.CellStyle = (Style)FindResource("StyleVerde");
                    }
                    if (colonna.Header?.ToString() == "OrdTir-" + i.ToString())
                    {
                        if (info[i, 1] == 1) colonna.CellStyle = (Style)FindResource("StyleCeleste");
                    }
                }
            }
        }
         /// <summary>
         /// Clears and rebuilds menu_tree in this order: fixed entries, then the competitions
         /// running today, then the selected competition if it is not among them, then tools,
         /// settings and Esci. Each competition node gets eleven sub-entries, all passed the "Anno
         /// Gara" string. Afterwards it navigates pagine to the dashboard and rebuilds menuGare.
         /// </summary>
         private void _01_crea_albero()
        {
            menu_tree.Items.Clear( );
            crea_tree(menu_tree, "Home Page", "");
            crea_tree(menu_tree, "Nuova Gara", "");
            crea_tree(menu_tree, "Duplica Gara", "");
            crea_tree(menu_tree, "Cerca Gara", "");
            crea_tree(menu_tree, "------------------", "");
            DateTime adesso = DateTime.Now.AddMonths(-2);

            try
            {
                // Any exception from statoCentralina is swallowed so that the menu is still built.
                statoCentralina();
            }
            catch (Exception e)
            {

            }
            // Columns are read by position: 0 ID, 1 Anno, 2 Gara, 3 Specialita, 4 start as
            // day/month, 5 end as day/month/year. The query keeps competitions that cover today
            // and are not cancelled, with the latest start first.
            string sql = "Select ID,Anno,Gara,Specialita,DATE_FORMAT(Data_Inizio,'%d/%m'),DATE_FORMAT(Data_Fine,'%d/%m/%Y') from Programma ";
            sql += " where data_inizio <= DATE(NOW()) and data_fine >= DATE(NOW()) and Annullata = 0";
            sql += " order by data_inizio desc, Gara desc";

            DataTable IdGariInCorso;
            IdGariInCorso = _controller.EseguiQuery(sql);
            int garagiacreata = 0;
            if (IdGariInCorso == null)
            {
                MessageBox.Show("Errore per ingresso null");
            }
            for (int conta = 0; conta < IdGariInCorso.Rows.Count; conta++)
            {

                // The match compares trimmed strings, so it only tells whether glo.anno and
                // glo.gara are already in the list of current competitions.
                if (IdGariInCorso.Rows[conta][1].ToString().Trim() == glo.anno.ToString().Trim() && IdGariInCorso.Rows[conta][2].ToString().Trim() == glo.gara.ToString().Trim())
                {
                    garagiacreata = 1;
                }
                // The visible text has the form "Specialita - Anno Gara - start -end". The second
                // argument, "Anno Gara" separated by one space, is the string that
                // DoppiaGareNelMenu later splits.
                TreeViewItem ex = crea_tree(menu_tree, IdGariInCorso.Rows[conta][3].ToString().Trim() + " - " + IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim()
                                               + " - " + IdGariInCorso.Rows[conta][4].ToString().Trim() + " -" + IdGariInCorso.Rows[conta][5].ToString().Trim()  , IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );

                // Each competition node collapses whichever other competition node was expanded
                // before it.
                ex.Expanded += ChiudiAltraGara;
                crea_sub_tree(ex, "Programma", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
                crea_sub_tree(ex, "Iscrizioni", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
                crea_sub_tree(ex, "Composizione Squadre", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim());
                // sottostato squadre pref e non cn livello sover
                crea_sub_tree(ex, "Situazione Squadre", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim());
                crea_sub_tree(ex, "Risultati", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
                crea_sub_tree(ex, "Classifiche", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
                crea_sub_tree(ex, "Consuntiva Premi", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim());
                crea_sub_tree(ex, "Premi", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
                crea_sub_tree(ex, "Fine Gara", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
                crea_sub_tree(ex, "Stampe", IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );
            }
            // When the current selection is not running today, it is looked up by annoselezionato
            // and garaselezionata. Only the first row found is added, and its sub-entries are
            // passed those two values rather than the row's own fields.
            if (garagiacreata == 0)
            {
                sql = "Select ID,Anno,Gara,Specialita,DATE_FORMAT(Data_Inizio,'%d/%m'),DATE_FORMAT(Data_Fine,'%d/%m/%Y') from Programma ";
                sql = sql + " where Anno = " + annoselezionato.ToString() + " and Gara = " + garaselezionata.ToString();
                sql +=" order by data_inizio desc, specialita";
                IdGariInCorso = _controller.EseguiQuery(sql);
                if (IdGariInCorso.Rows.Count != 0)
                {
                    int conta = 0;
                                TreeViewItem ex = crea_tree(menu_tree, IdGariInCorso.Rows[conta][3].ToString().Trim() + " - " + IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim()
           + " - " + IdGariInCorso.Rows[conta][4].ToString().Trim() + " -" + IdGariInCorso.Rows[conta][5].ToString().Trim(), IdGariInCorso.Rows[conta][1].ToString().Trim() + " " + IdGariInCorso.Rows[conta][2].ToString().Trim() );  
                    ex.Expanded += ChiudiAltraGara;
                    crea_sub_tree(ex, "Programma", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Iscrizioni", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Composizione Squadre", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    // sottostato squadre pref e non cn livello sover
                    crea_sub_tree(ex, "Situazione Squadre", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Risultati", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Classifiche", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Consuntiva Premi", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Premi", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Fine Gara", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                    crea_sub_tree(ex, "Stampe", annoselezionato.ToString().Trim() + " " + garaselezionata.ToString().Trim());
                }
            }

            crea_tree(menu_tree, "------------------", "");
            crea_tree(menu_tree, "Gestione Centraline", "");
            crea_tree(menu_tree, "Log Elfipa", "");
            crea_tree(menu_tree, "Log Batterie", "");
            crea_tree(menu_tree, "Monitor Campi", "");
            crea_tree(menu_tree, "Gestione Live", "");
            crea_tree(menu_tree, "VS25 - Vis. Classifiche", "");
            crea_tree(menu_tree, "GestGare VS", "");
            crea_tree(menu_tree, "GestPremi", "");
            crea_tree(menu_tree, "IOL", "");
            crea_tree(menu_tree, "Utilità", "");
            crea_tree(menu_tree, "Allinea Quariza", "");
            crea_tree(menu_tree, "Classifica su più gare", "");

            // This entry appears only when the GiochiMediterraneo flag is true.
            if (glo.GiochiMediterraneo == true)
            {
                crea_tree(menu_tree, "Stampe Giochi del Mediterraneo", "");
            }
     

                crea_tree(menu_tree, "------------------", "");

            crea_tree(menu_tree, "Impostazioni", "");
            crea_tree(menu_tree, "Tabelle", "");
            crea_tree(menu_tree, "Schemi", "");
            crea_tree(menu_tree, "Diagnostica", "");
            crea_tree(menu_tree, "Assistenza", "");
            crea_tree(menu_tree, "Moduli Installati", "");
            crea_tree(menu_tree, "Manuale", "");
            crea_tree_esci(menu_tree, "Esci", "");

            // If the frame already shows the dashboard, the most recent back-journal entry is
            // removed before navigating to it again. Only IOException is caught.
            Uri myUri = new Uri("/GestGareC_View;component/Cruscotto.xaml", UriKind.Relative);
       
            try
            {
                if (myUri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == myUri)
                    {
                        pagine.NavigationService.RemoveBackEntry();
                    }
                    pagine.Navigate(myUri);
                }
            }
            catch (IOException ss)
            {
                MessageBox.Show("01_CreaAlbero (2): " + ss.Message);
            }

            // Called last because it copies the tree items that were just created.
            DoppiaGareNelMenu();
        }

        /// <summary>
        /// Rebuilds menuGare from the top-level tree items and does nothing if menuGare is null.
        /// Items whose Tag is null or empty are skipped. The fixed entries were created with an
        /// empty string, so only competition nodes can produce menu items. Each click parses the
        /// "Anno Gara" tag, for example "2026 20000001" into 2026 and 20000001, stores both in glo
        /// and in the selection fields, and then calls MenuItem_Click_1 with null arguments.
        /// Convert.ToInt32 throws if either part is not a number.
        /// </summary>
        private void DoppiaGareNelMenu()
        {
            if (menuGare == null) return;

            menuGare.Items.Clear();

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvItem = item as TreeViewItem;
                if (tvItem != null)
                {
                    // L'informazione che ti serve è dentro il Tag
                    string partiTag = tvItem.Tag?.ToString();
                    string testoVisibile = tvItem.Header?.ToString();

                    // Se il tag è vuoto o è un elemento di sistema, salta
                    if (string.IsNullOrEmpty(partiTag)) continue;

                    MenuItem mi = new MenuItem() { Header = testoVisibile, Tag = partiTag };

                    // QUI IL CUORE: Passiamo l'anno e la gara specifici del Tag all'evento
                    mi.Click += (s, e) => {
                        // Dividiamo la stringa "2026 20000001" in due parti
                        string[] parti = (s as MenuItem).Tag.ToString().Split(' ');
                        int annoScelto = Convert.ToInt32(parti[0]);
                        int garaScelta = Convert.ToInt32(parti[1]);

                        glo.anno = annoScelto;
                        glo.gara = garaScelta;
                        annoselezionato = annoScelto;
                        garaselezionata = garaScelta;
               
                        // LANCIAMO IL MENU
                        MenuItem_Click_1(null, null);
                    };

                    menuGare.Items.Add(mi);
                }
            }
        }
        /// <summary>
        /// Sets the chosen competition in glo and in the selection fields, then rebuilds the tree.
        /// garaAperta is cleared first because the tree items it could point to are removed by the
        /// rebuild.
        /// </summary>
        private void AggiornaTreeViewPerGara(int anno, int gara)
        {
            // Aggiorna i dati globali
            glo.anno = anno;
            glo.gara = gara;
            annoselezionato = anno;
            garaselezionata = gara;

            garaAperta = null;

            // RICHIAMA IL METODO ORIGINALE
            _01_crea_albero();
        }
        /// <summary>
        /// Keeps at most one competition node expanded. Expanding a different node collapses the
        /// one stored in garaAperta, while expanding the same node again collapses nothing. The
        /// sender is then remembered for the next call.
        /// </summary>
        private void ChiudiAltraGara(object sender, RoutedEventArgs e)
        {
            TreeViewItem tviClicked = sender as TreeViewItem;

            // Se l'elemento cliccato non è quello aperto prima
            if (garaAperta != null && garaAperta != tviClicked)
            {
                garaAperta.IsExpanded = false; // Chiudi il precedente
            }

            // Ricorda questo come l'ultimo aperto
            garaAperta = tviClicked;
        }
        /// <summary>
        /// The button state is checked because DragMove needs the left mouse button to be down.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove(); // Permette di spostare la finestra cliccandoci sopra
            }
        }

        /// <summary>
        /// Runs the command line returned by chiamata_backup and saves its standard output as a
        /// .sql file in C:/GestGare25/Backup, creating the folder first if needed. The file name
        /// uses the pattern yyyy-MM-dd HH.mm.ss_database.sql, with dots instead of colons because
        /// Windows does not allow colons in file names. Any exception is swallowed, so a failed
        /// dump leaves no message.
        /// </summary>
        private void creabk(string database, string mysqlpath)
        {
            // parte il backup 

            try
            {
                Process p = new Process();

                if (!Directory.Exists("C:/GestGare25/Backup"))
                {
                    Directory.CreateDirectory("C:/GestGare25/Backup");
                }

                ProcessStartInfo s = new ProcessStartInfo();
                s.FileName = _controller.chiamata_backup(database, mysqlpath);
                s.CreateNoWindow = false;
                s.UseShellExecute = false;
                // Redirecting standard output needs UseShellExecute false. The repeated settings
                // below leave the process with no window, because CreateNoWindow ends up true.
                s.RedirectStandardOutput = true;

                s.WindowStyle = ProcessWindowStyle.Hidden;
                s.UseShellExecute = false;
                s.CreateNoWindow = true; // Run without interface
                s.WindowStyle = ProcessWindowStyle.Hidden;

                p.StartInfo = s;
                p.Start();
                // All output is read before WaitForExit, so the child process cannot block on a
                // full output pipe while this method waits for it to exit.
                string result = p.StandardOutput.ReadToEnd();
                File.WriteAllText("c:\\GestGare25\\Backup\\" + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + "_" + database + ".sql", result);
                p.WaitForExit();
             }
            catch (Exception s0)
            {
            }
        }
        /// <summary>
        /// Deletes files directly inside the folder, not in subfolders, whose last write time is
        /// older than now minus giorniLimite days. For example, a limit of 15 removes files last
        /// written more than 15 days ago. A failed delete is logged and the loop continues. The
        /// method contains no await, so it runs to completion on the calling thread.
        /// </summary>
        static async void EliminaFileVecchi(string percorsoCartella, int giorniLimite)
        {
            // 1. Controlla se la cartella esiste
            if (!Directory.Exists(percorsoCartella))
            {
                Console.WriteLine("Cartella non trovata: " + percorsoCartella);
                return;
            }

            // 2. Definisce la data limite (giorniLimite giorni fa rispetto ad adesso)
            DateTime dataLimite = DateTime.Now.AddDays(-giorniLimite);

            // 3. Ottiene la lista dei file nella cartella
            DirectoryInfo dirInfo = new DirectoryInfo(percorsoCartella);
            FileInfo[] files = dirInfo.GetFiles();

            // 4. Filtra solo i file più vecchi del limite
            var fileDaEliminare = files.Where(f => f.LastWriteTime < dataLimite);

            foreach (var file in fileDaEliminare)
            {
                try
                {
                    // Stampa a schermo cosa sta cancellando
                    Console.WriteLine($"Elimino: {file.FullName} (ultima modifica: {file.LastWriteTime})");

                    // Esegue l'eliminazione
                    file.Delete();
                }
                catch (Exception ex)
                {
                    // Se il file è aperto da un altro programma o non ci sono permessi, stampa l'errore
                    Console.WriteLine($"Errore eliminando {file.FullName}: {ex.Message}");
                }
            }

            Console.WriteLine("Pulizia completata.");
        }

        /// <summary>
        /// Runs the whole maintenance sequence on a thread-pool thread. It prunes three folders to
        /// 15 days, dumps four databases when a mysqldump path is configured, and then chooses
        /// between the two quariza routines. Pruning happens before the dumps, so the new dump
        /// files are never candidates for deletion.
        /// </summary>
        private async Task AvvioInBackground()
        {
            await Task.Run(() =>
            {
                // Questo codice viene eseguito in un thread separato,
                // quindi non andrà in "non risponde".
                EliminaFileVecchi(@"C:\GestGare25\Backup", 15);
                EliminaFileVecchi(@"C:\GestGare25\LogLive", 15);
                EliminaFileVecchi(@"C:\GestGare25\quariza", 15);
                // The executable path is read from the MySQLDump key in the Generale section. An
                // empty value skips all four dumps.
                string MYSQLdumpexepath = _controller.leggi_ini_File_no_cry("GestGareCMySQLdump.ini", "Generale", "MySQLDump");
                if (MYSQLdumpexepath != "")
                {
                    creabk("gestgaredb", MYSQLdumpexepath);
                    creabk("visgare", MYSQLdumpexepath);
                    creabk("vs25", MYSQLdumpexepath);
                    creabk("gestpremi", MYSQLdumpexepath);
                }
                // The table is addressed with the quariza schema prefix, so it is read from that
                // database whatever database the controller's connection uses by default.
                string sql = "Select * from quariza.fitavapi ";

                DataTable fitav1 = _controller.EseguiQuery(sql);
                // An empty fitavapi table means a full download; otherwise quariza_fitav is called
                // instead.
                if (fitav1.Rows.Count == 0)
                {
                    scarica_quariza();
                }
                else
                {
                    quariza_fitav();
                }
            });
        }
    }

    
}
