/*
 * Builds entry-list printouts for the circuit chosen in a combo box and hands them to an external
 * print program. On load, the combo box is filled with distinct event codes from the programme
 * table. Each print button calls inviastampa with a mode. Each mode queries the database, reshapes
 * the rows, writes them to a print header table and a print row table as pipe-separated records,
 * and then starts the external executable. The executable receives a Base64 argument naming the
 * new header id. The standings mode only runs the per-group standings calculation.
 */
using GestGareC_Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per StampeGiochi.xaml
    /// </summary>
    /// 


        public partial class StampeGiochi : Page
    {
        UserController _controller;
            public StampeGiochi()
        {
            InitializeComponent();
            


        }

        /// <summary>
        /// Stores the controller passed in by the host; the query and print methods below call
        /// MainWindow._controller directly.
        /// </summary>
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Backslashes are doubled first and quotes escaped second, so a backslash added before a
        /// quote is not doubled again. For example, a'b\c becomes a\'b\\c, which MySQL-style string
        /// literals read back as the original text.
        /// </summary>
        static string escapeSql(string valore)
        {
            return valore.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Index 0 holds a placeholder prompt, so each real event code sits at its query row index
        /// plus one. Rows with an empty CodiceEvento are excluded, and GROUP BY yields each code
        /// once.
        /// </summary>
        void popolaCircuiti()
        {
            string query = "SELECT CodiceEvento FROM gestgaredb.programma a where a.CodiceEvento <> '' group by CodiceEvento";
            System.Data.DataTable dt = MainWindow._controller.EseguiQuery(query);

            cbCodiceCircuito.Items.Add("Seleziona un Circuito");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cbCodiceCircuito.Items.Add(dt.Rows[i][0].ToString().Trim());
            }

            // Selecting the placeholder leaves inviastampa inert until the user picks a real
            // circuit.
            cbCodiceCircuito.SelectedIndex = 0;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            popolaCircuiti();
        }

        private void bByEvent_Click(object sender, RoutedEventArgs e)
        {
            inviastampa("event");
        }

        private void bByNOC_Click(object sender, RoutedEventArgs e)
        {
            inviastampa("noc");
        }

        private void bByNumber_Click(object sender, RoutedEventArgs e)
        {
            inviastampa("number");
        }
        private void bByName_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Dispatches on the mode string ("standings", "event", "noc", "number"). The circuit
        /// filter is taken from the combo box's displayed text. The print type comes from the
        /// global MainWindow.glo settings and is forwarded unchanged to the external program.
        /// </summary>
        private void inviastampa(string tipo)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;

            // Index 0 is the placeholder and -1 means nothing is selected, so in both cases no
            // query runs and no print starts.
            if (cbCodiceCircuito.SelectedIndex > 0)
            {
                switch (tipo)
                {
                    case "standings":
                        // Fetches every group of every race whose programme entry belongs to the
                        // selected circuit, with that race's MixedTeam flag attached. Rows are
                        // ordered by year, race and group.
                        string query = @"SELECT *,
                            (select MixedTeam from gestgaredb.programma d where d.anno = a.anno and d.gara = a.gara) 'MixedTeam'
                        FROM gestgaredb.gruppi a where 
                        exists (select * from gestgaredb.programma b where a.anno = b.anno and a.gara = b.gara and b.CodiceEvento = '" + escapeSql(cbCodiceCircuito.Text) + @"')
                        order by Anno, Gara, Gruppo";

                        System.Data.DataTable dt0 = MainWindow._controller.EseguiQuery(query);

                        Dictionary<string, int> mixedteam = new Dictionary<string, int>();

                        for (int i = 0; i < dt0.Rows.Count; i++)
                        {
                            // Only races whose MixedTeam flag is "0" get the per-group standings
                            // calculation, using that row's year, race and group numbers. Rows
                            // flagged "1" and any other value fall through without action.
                            switch (dt0.Rows[i]["MixedTeam"].ToString().Trim())
                            {
                                case "0":
                                    System.Data.DataTable dtClassifica = MainWindow._controller._05_Classifica(Convert.ToInt32(dt0.Rows[i]["Anno"].ToString().Trim()), Convert.ToInt32(dt0.Rows[i]["Gara"].ToString().Trim()), (Convert.ToInt32(dt0.Rows[i]["Gruppo"].ToString().Trim())), "1", "8", 3, "", false, "T", true, -1);
                                    break;
                                case "1":
                                    break;
                            }



                        }
                        break;
                    // The event and noc modes share the same data and storage path; only the title
                    // passed to the print program differs.
                    case "event":
                    case "noc":
                        // Selects the entries for the circuit's races with nation description,
                        // status short name, the race's MixedTeam flag and Specialita. It also
                        // adds an empty Team column that is filled in below. Column order matters:
                        // positions 0 and 1 are read as year and race, and every column is
                        // serialized in this order.
                        string queryIscritti = @"SELECT Anno, Gara, Categoria, Cognome_Nome, Nazione, 
                            (select Descrizione from gestgaredb.tabnazioni b where b.Codice = a.Nazione) 'Naz',BibNumber,Data_Nascita,
                            (SELECT DesBreve FROM gestgaredb.tabstatus d where d.Codice = a.Status) 'Status',Squadra,
                            (select MixedTeam from gestgaredb.programma d where d.anno = a.anno and d.gara = a.gara) 'MixedTeam', '' as Team
                            , (select Specialita from gestgaredb.programma c where a.anno = c.anno and a.gara = c.gara) 'Specialita'
                            FROM gestgaredb.iscrizioni a where 
                            exists (select * from gestgaredb.programma b where a.anno = b.anno and a.gara = b.gara and b.CodiceEvento = '" + escapeSql(cbCodiceCircuito.Text) + @"')
                            order by Anno, Gara, Nazione,Cognome_Nome";

                        System.Data.DataTable dt = MainWindow._controller.EseguiQuery(queryIscritti);

                        // conta le squadre
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // For mixed-team races, numbers the team of each entry within its
                            // nation. The distinct Squadra values for that year, race and nation
                            // are fetched in sorted order, and Team gets the 1-based position of
                            // the entry's own Squadra. For example, squads A and B give B the
                            // value "2". When the nation has one squad or none, Team stays empty.
                            // This runs one query per mixed-team row.
                            if (dt.Rows[i]["MixedTeam"].ToString().Trim() == "1")
                            {
                                queryIscritti = "select Squadra from gestgaredb.iscrizioni where anno = " + dt.Rows[i][0].ToString().Trim() + " and Gara = " + dt.Rows[i][1].ToString().Trim() + " and Nazione = '" + escapeSql(dt.Rows[i]["Nazione"].ToString().Trim()) + @"'
                                    group by squadra order by Squadra";
                                System.Data.DataTable dtSquadre = MainWindow._controller.EseguiQuery(queryIscritti);

                                if (dtSquadre.Rows.Count > 1)
                                {
                                    for (int j = 0; j < dtSquadre.Rows.Count; j++)
                                    {
                                        if (dtSquadre.Rows[j][0].ToString().Trim() == dt.Rows[i]["Squadra"].ToString().Trim())
                                        {
                                            dt.Rows[i]["Team"] = (j + 1).ToString().Trim();
                                        }
                                    }
                                }

                            }

                        }

                        // A header row is created first, so that its id can tag every data row
                        // written next.
                        queryIscritti = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Iscritti Servizio','iscrittiservizio')";

                        bool risu = MainWindow._controller.EseguiQueryGenerica(queryIscritti);

                        // The highest id in the header table is read back and taken as the header
                        // just inserted. Every stamperiga row and the print program's argument use
                        // this value.
                        System.Data.DataTable dtID = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");


                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each row becomes one string with a "|" after every column, trailing
                            // one included. Any "|" inside a value is turned into a space so the
                            // separators stay unambiguous. For example, values X, Y|Z, and an
                            // empty value give "X|Y Z||".
                            string recordDati = "";

                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                recordDati += dt.Rows[i][j].ToString().Trim().Replace("|", " ") + "|";
                            }

                            // With no column list, the values go in table column order: header id,
                            // row index, then the escaped record. The row index keeps the query's
                            // sort order available to the reader of the table.
                            queryIscritti = " insert into gestgaredb.stamperiga values (" + dtID.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + escapeSql(recordDati) + "')";

                            risu = MainWindow._controller.EseguiQueryGenerica(queryIscritti);

                        }

                        


                        // crea il file della stampa
                        System.Diagnostics.Process stampa = new System.Diagnostics.Process();
                        // The executable path and logo come from the Generale section of
                        // gestgarecstampe.ini, read through the controller.
                        string exec = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                        string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                        string titolo = tipo == "event" ? "entrylistevent" : "entrylistnoc";

                        stampa.StartInfo.FileName = exec;
                        // The argument is UTF-8 text "id|title|logo||printType", Base64-encoded so
                        // it passes as a single token with no quoting issues. For header 42 in
                        // event mode it encodes "42|entrylistevent|<logo>||<type>". The empty
                        // field between the double pipes is part of the layout the print program
                        // receives.
                        byte[] ba = System.Text.Encoding.UTF8.GetBytes(dtID.Rows[0][0].ToString().Trim() + "|" + titolo + "|" + logo + "||" + tipoStampa);
                        stampa.StartInfo.Arguments = Convert.ToBase64String(ba);
                        // The process is started without waiting, so the page returns while the
                        // print program runs.
                        stampa.Start();

                        break;

                    case "number":
                        // Counts entries per year, race, nation and category, each carrying the
                        // race's Specialita and MixedTeam flag. By position: 2 is Nazione, 3
                        // Categoria, 4 Specialita, 5 MixedTeam and 6 the count. The switches below
                        // rely on these indexes.
                        string queryNazioni = @"SELECT Anno, Gara, Nazione,Categoria, (select Specialita from gestgaredb.programma c where a.anno = c.anno and a.gara = c.gara) 'Specialita', 
                        (select MixedTeam from gestgaredb.programma d where d.anno = a.anno and d.gara = a.gara) 'MixedTeam',
                        count(*) FROM gestgaredb.iscrizioni a where 
                        exists (select * from gestgaredb.programma b where a.anno = b.anno and a.gara = b.gara and b.CodiceEvento = '" + escapeSql(cbCodiceCircuito.Text) + @"')
                        group by Anno, Gara, Nazione,Categoria";

                        System.Data.DataTable dt1 = MainWindow._controller.EseguiQuery(queryNazioni);
                        // One row per nation with five integer counters. By index: 1 SKM, 2 SKW, 3
                        // TRM, 4 TRMT, 5 TRW.
                        System.Data.DataTable dt2 = new System.Data.DataTable();
                        dt2.Columns.Add("Nazione");
                        dt2.Columns.Add("SKM", typeof(int));
                        dt2.Columns.Add("SKW", typeof(int));
                        dt2.Columns.Add("TRM", typeof(int));
                        dt2.Columns.Add("TRMT", typeof(int));
                        dt2.Columns.Add("TRW", typeof(int));

                        for (int i = 0; i < dt1.Rows.Count; i++)
                        {
                            bool trov = false;
                            // A linear search looks for the nation's existing row; when it is
                            // found, the count is added to the counter chosen by the flags below.
                            for (int j = 0; j < dt2.Rows.Count; j++)
                            {
                                if (dt2.Rows[j][0].ToString().Trim() == dt1.Rows[i][2].ToString().Trim())
                                {
                                    trov = true;
                                    // When MixedTeam is "1", the count goes to column 4 whatever
                                    // the speciality or category. When it is "0", Specialita "FO"
                                    // with category M/W goes to columns 3/5, and "SK" with M/W
                                    // goes to columns 1/2. Any other combination is not counted.
                                    // For example, an SK/M count of 3 and an FO/W count of 2 for
                                    // one nation give that row 3,0,0,0,2.
                                    switch (dt1.Rows[i][5].ToString().Trim())
                                    {
                                        case "0": // NON MIXED
                                            switch (dt1.Rows[i][4].ToString().Trim())
                                            {
                                                case "FO":
                                                    switch (dt1.Rows[i][3].ToString().Trim())
                                                    {
                                                        case "M":
                                                            dt2.Rows[j][3] = Convert.ToInt32(dt2.Rows[j][3].ToString().Trim()) + Convert.ToInt32(dt1.Rows[i][6].ToString().Trim());
                                                            break;
                                                        case "W":
                                                            dt2.Rows[j][5] = Convert.ToInt32(dt2.Rows[j][5].ToString().Trim()) + Convert.ToInt32(dt1.Rows[i][6].ToString().Trim());
                                                            break;
                                                    }
                                                    break;

                                                case "SK":
                                                    switch (dt1.Rows[i][3].ToString().Trim())
                                                    {
                                                        case "M":
                                                            dt2.Rows[j][1] = Convert.ToInt32(dt2.Rows[j][1].ToString().Trim()) + Convert.ToInt32(dt1.Rows[i][6].ToString().Trim());
                                                            break;
                                                        case "W":
                                                            dt2.Rows[j][2] = Convert.ToInt32(dt2.Rows[j][2].ToString().Trim()) + Convert.ToInt32(dt1.Rows[i][6].ToString().Trim());
                                                            break;
                                                    }
                                                    break;
                                            }
                                            break;

                                        case "1": //MIXED
                                            dt2.Rows[j][4] = Convert.ToInt32(dt2.Rows[j][4].ToString().Trim()) + Convert.ToInt32(dt1.Rows[i][6].ToString().Trim());
                                            break;
                                    }
                                }
                            }

                            // The first time a nation appears, a new row is created. All five
                            // counters start at 0 before the current count is placed, so later
                            // additions through Convert.ToInt32 never read an empty cell.
                            if (!trov)
                            {
                                var myrow = dt2.NewRow();
                                myrow[0] = dt1.Rows[i][2].ToString().Trim();
                                for (int j = 1; j < 6; j++)
                                {
                                    myrow[j] = 0;
                                }

                                switch (dt1.Rows[i][5].ToString().Trim())
                                {
                                    case "0": // NON MIXED
                                        switch (dt1.Rows[i][4].ToString().Trim())
                                        {
                                            case "FO":
                                                switch (dt1.Rows[i][3].ToString().Trim())
                                                {
                                                    case "M":
                                                        myrow[3] = Convert.ToInt32(dt1.Rows[i][6].ToString().Trim()); ;
                                                        break;
                                                    case "W":
                                                        myrow[5] = Convert.ToInt32(dt1.Rows[i][6].ToString().Trim()); ;
                                                        break;
                                                }
                                                break;

                                            case "SK":
                                                switch (dt1.Rows[i][3].ToString().Trim())
                                                {
                                                    case "M":
                                                        myrow[1] = Convert.ToInt32(dt1.Rows[i][6].ToString().Trim()); ;
                                                        break;
                                                    case "W":
                                                        myrow[2] = Convert.ToInt32(dt1.Rows[i][6].ToString().Trim()); ;
                                                        break;
                                                }
                                                break;
                                        }
                                        break;

                                    case "1": //MIXED
                                        myrow[4] = Convert.ToInt32(dt1.Rows[i][6].ToString().Trim());
                                        break;
                                }
                                dt2.Rows.Add(myrow);
                            }
                        }

                        // createTotali
                        int[] totali = new int[5] { 0, 0, 0, 0, 0};
                        var totalrow = dt2.NewRow();
                        totalrow[0]= "Totali";

                        for (int i = 0; i < dt2.Rows.Count; i++)
                        {
                            for (int j = 1; j < dt2.Columns.Count;  j++)
                            {
                                // Cells are converted through their string form; this works
                                // because every counter was set to an integer when its row was
                                // created.
                                totali[j-1] += Convert.ToInt32(dt2.Rows[i][j].ToString().Trim());
                            }
                        }
                        // inserisce i totali nelle righe
                        for(int i = 0; i < 5; i++)
                        {
                            totalrow[i+1] = totali[i];
                        }

                        // The totals row goes last, labelled "Totali", so it becomes the final
                        // record written to the print rows.
                        dt2.Rows.Add(totalrow);

                        
                            // The same header description and function are used as in the
                            // entry-list modes. Only the title sent to the print program tells the
                            // number report apart.
                            queryNazioni = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Iscritti Servizio','iscrittiservizio')";

                            bool risunaz = MainWindow._controller.EseguiQueryGenerica(queryNazioni);

                            System.Data.DataTable dtIDn = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");


                            // The records are serialized and stored exactly as in the event and
                            // noc modes, with columns Nazione, SKM, SKW, TRM, TRMT and TRW, and
                            // the totals row included.
                            for (int i = 0; i < dt2.Rows.Count; i++)
                            {
                                string recordDati = "";

                                for (int j = 0; j < dt2.Columns.Count; j++)
                                {
                                    recordDati += dt2.Rows[i][j].ToString().Trim().Replace("|", " ") + "|";
                                }

                                queryNazioni = " insert into gestgaredb.stamperiga values (" + dtIDn.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + escapeSql(recordDati) + "')";

                                risunaz = MainWindow._controller.EseguiQueryGenerica(queryNazioni);

                            }


                            // crea il file della stampa
                            System.Diagnostics.Process stampa1 = new System.Diagnostics.Process();
                            string exec1 = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                            string logo1 = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                            string titolo1 = "entrylistnumber";

                            stampa1.StartInfo.FileName = exec1;
                            // The argument keeps the same "id|title|logo||printType" layout, with
                            // the fixed title entrylistnumber, and is Base64-encoded before the
                            // program is launched.
                            byte[] ba1 = System.Text.Encoding.UTF8.GetBytes(dtIDn.Rows[0][0].ToString().Trim() + "|" + titolo1 + "|" + logo1 + "||" + tipoStampa);
                            stampa1.StartInfo.Arguments = Convert.ToBase64String(ba1);
                            stampa1.Start();

                        break;

                }
            }
        }

        /// <summary>
        /// Starts the standings mode. In inviastampa that mode computes per-group standings for the
        /// circuit's non-mixed races, and it writes no print rows and launches no program.
        /// </summary>
        private void bMedalStandings_Click(object sender, RoutedEventArgs e)
        {
            inviastampa("standings");
        }

        private void bMedalByName_Click(object sender, RoutedEventArgs e)
        {

        }

        private void bMedalByEvent_Click(object sender, RoutedEventArgs e)
        {

        }

        private void bMedalByStandingsIT_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
