/*
 * Saves the competition setup edited on the Programma page and fills its day selector, with every
 * database read and write going through MainWindow._controller. The team-criterion save first
 * inserts or updates the criterisquadre row to get its id. It then uses that id, with a heading
 * number, as the key for the criteri_catqua heading, group and line tables. The race save copies
 * the controls into a single-row DataTable whose columns are named after the fields and hands it
 * to the controller in one call. It then rewrites the entry fees, can shift the dates stored in
 * BATTERIE and writes priorities. Both save methods return false when they stop early: the
 * criterion save on a validation message, the race save on any exception, which it logs.
 */
using System;
using System.Linq;
using GestGareC_Controller;
using GestGareC_Model;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MimeKit;
using MailKit.Net.Smtp;
using Microsoft.Win32;
using System.Xml.Serialization;
using GestGare25Utility;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Programma.xaml
    /// </summary>
    public partial class Programma : System.Windows.Controls.Page, Interface1
    {
        /// <summary>
        /// Validates the criterion form and the dtgruppicriteri grid, then writes a team criterion.
        /// An empty tGruppoCriterio means a new heading is added; a filled one means that heading
        /// is rewritten. Returns false after showing a message when a check fails, and true after
        /// saving and clearing the form through _01_PulisciGruppoCriteri.
        /// </summary>
        private bool _01_ScriviGruppoSquadra(string Anno, string Gara)
        {
            // Only the description is checked for blank content here; most other fields may be
            // empty and get defaults further down.
            if (tDescrizioneGruppoCriterio.Text.Trim() == "")
            {
                System.Windows.MessageBox.Show("Descrizione obbligatoria!");
                return false;
            }
            // The numbers typed for the criterion and its groups go to the SQL as the ints their columns take: one that is not a whole number stops the save
            bool numeriErrati = (tIdCriterio.Text != "" && !int.TryParse(tIdCriterio.Text, out _)) || (tGruppoCriterio.Text != "" && (!int.TryParse(tGruppoCriterio.Text, out _) || !int.TryParse(tNumeroComponenti.Text, out _))) ||
                (tNumeroMinimoQualifiche.Text != "" && !int.TryParse(tNumeroMinimoQualifiche.Text, out _)) || (tMinimoCriteri.Text != "" && !int.TryParse(tMinimoCriteri.Text, out _)) || (tMassimoCriteri.Text != "" && !int.TryParse(tMassimoCriteri.Text, out _));
            // Grid columns 2 and 3 hold each group's minimum and maximum; blanks are allowed
            // because they are written as 0 and as the member count.
            for (int t = 0; t < dtgruppicriteri.Rows.Count; t++)
            {
                if ((dtgruppicriteri.Rows[t][2].ToString() != "" && !int.TryParse(dtgruppicriteri.Rows[t][2].ToString(), out _)) || (dtgruppicriteri.Rows[t][3].ToString() != "" && !int.TryParse(dtgruppicriteri.Rows[t][3].ToString(), out _))) numeriErrati = true;
            }
            if (numeriErrati)
            {
                System.Windows.MessageBox.Show("Valore numerico errato!");
                return false;
            }
            // No heading number yet: the member count is mandatory in this branch, since it also
            // serves as the default maximum for the heading and its groups.
            if (tGruppoCriterio.Text == "")
            {
                int numero;
                bool xBool = int.TryParse(tNumeroComponenti.Text, out numero);
                if (xBool)
                {
                    string idCriterio = "";
                    string sql = "";
                    // A filled tIdCriterio means the criterion row exists and is updated in place;
                    // otherwise a new row is inserted and its id is read back.
                    if (tIdCriterio.Text != "")
                    {
                        idCriterio = tIdCriterio.Text;
                        // Writing 0 back into the box leaves the user seeing the value that is
                        // stored.
                        if (tNumeroMinimoQualifiche.Text == "") tNumeroMinimoQualifiche.Text = "0";
                        // The checkbox states go into the SQL as the text of IsChecked, such as
                        // True or False. SoloCategorie is 'S' when the qualification combo is
                        // blank or 'Si', and 'N' for any other choice.
                        sql = "update gestgaredb.criterisquadre set N_Componenti = @p0 , Flag_Inferiore =  " + cbAccettaCategorieInferiori.IsChecked.ToString() + " , SoloCategorie = '" + (cbConsideraQualifica.Text == "" || cbConsideraQualifica.Text == "Si" ? "S" : "N") + "', TotMinimoQua = @p1, N_Jolly = 0, AccettaNumeroInferiore =  " + cbAccettaNumeroInferiore.IsChecked.ToString() + ", SoloQualifiche = " + cbAccettaQualificheInferiori.IsChecked.ToString() + ", Descrizione = @p2 where Anno = @p3 and Gara = @p4 and id = @p5 ";
                        MainWindow._controller.Seleziona(sql, numero, Convert.ToInt32(tNumeroMinimoQualifiche.Text == "" ? "0" : tNumeroMinimoQualifiche.Text), tDescrizioneGruppoCriterio.Text, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterio.Text));
                        sql = "select ID from gestgaredb.criterisquadre where Anno = @p0 and Gara = @p1 and id = @p2";
                        // idCriterio is taken from the stored row found by the same Anno, Gara and
                        // id keys used by the update.
                        idCriterio = MainWindow._controller.Seleziona(sql, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tIdCriterio.Text)).Rows[0]["ID"].ToString().Trim();
                    }
                    else
                    {
                        sql = "insert into gestgaredb.criterisquadre (Anno, Gara, N_Componenti, Flag_Inferiore, SoloCategorie, TotMinimoQua, N_Jolly, AccettaNumeroInferiore, SoloQualifiche, Descrizione) values (@p0 , @p1 , @p2 , " + cbAccettaCategorieInferiori.IsChecked.ToString() + " , '" + (cbConsideraQualifica.Text == "" || cbConsideraQualifica.Text == "Si" ? "S" : "N") + "' , @p3, 0," + cbAccettaNumeroInferiore.IsChecked.ToString() + ", " + cbAccettaQualificheInferiori.IsChecked.ToString() + ", @p4)";
                        MainWindow._controller.Seleziona(sql, Convert.ToInt32(Anno), Convert.ToInt32(Gara), numero, Convert.ToInt32(tNumeroMinimoQualifiche.Text == "" ? "0" : tNumeroMinimoQualifiche.Text), tDescrizioneGruppoCriterio.Text);
                        // The new id is taken as the highest id in criterisquadre and copied into
                        // tIdCriterio, so a later save updates this row instead of inserting
                        // another.
                        DataTable dt = MainWindow._controller.EseguiQuery("select id from gestgaredb.criterisquadre order by id desc limit 0,1;");
                        idCriterio = dt.Rows[0][0].ToString().Trim();
                        tIdCriterio.Text = idCriterio;
                    }
                    // Headings, groups and lines are written only when a heading description is
                    // given; otherwise only the criterion row is saved.
                    if (tDescrizioneCriterioSquadra.Text.Trim() != "")
                    {
                        int cont = 0;
                        // Finds the highest heading number already stored for this criterion so
                        // the new heading gets the next one.
                        sql = "select * from gestgaredb.criteri_catqua_testata where IdCriterio = @p0 order by IdCriterioTestata DESC limit 0,1";
                        DataTable dt = MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio));
                        string CriterioTestata = "0";
                        if (dt.Rows.Count != 0)
                        {
                            // Example: with headings 0, 1 and 2 stored, the new one is 3; with
                            // none stored it stays 0.
                            CriterioTestata = (System.Convert.ToInt32(dt.Rows[0]["IdCriterioTestata"].ToString().Trim()) + 1).ToString().Trim();
                        }
                        sql = "insert into gestgaredb.criteri_catqua_testata values (@p0 , @p1 , @p2 , @p3 , @p4)";
                        // A blank minimum becomes 0 and a blank maximum becomes the member count;
                        // with 4 members and both boxes empty, the heading stores 0 and 4.
                        MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(CriterioTestata), Convert.ToInt32(tMinimoCriteri.Text == "" ? "0" : tMinimoCriteri.Text), Convert.ToInt32(tMassimoCriteri.Text == "" ? tNumeroComponenti.Text : tMassimoCriteri.Text), tDescrizioneCriterioSquadra.Text);
                        for (int t = 0; t < dtgruppicriteri.Rows.Count; t++)
                        {
                            sql = "insert into gestgaredb.criteri_catqua_gruppi values (@p0 , @p1 ,@p2, @p3, @p4)";
                            // Column 0 of each grid row is the group number, reused below as the
                            // key of its lines; columns 2 and 3 fall back the same way as the
                            // heading's minimum and maximum.
                            MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(CriterioTestata), Convert.ToInt32(dtgruppicriteri.Rows[t][0].ToString()), Convert.ToInt32(dtgruppicriteri.Rows[t][2].ToString() == "" ? "0" : dtgruppicriteri.Rows[t][2].ToString()), Convert.ToInt32(dtgruppicriteri.Rows[t][3].ToString() == "" ? tNumeroComponenti.Text : dtgruppicriteri.Rows[t][3].ToString()));
                            // Column 1 packs the group's lines as pairs split by ';' and each
                            // ended by '|'. The split therefore leaves an empty last piece, which
                            // the bound s.Length - 1 skips, so "X;Y|Z;W|" gives two lines.
                            string[] s = dtgruppicriteri.Rows[t][1].ToString().Split('|');
                            for (int cont1 = 0; cont1 < s.Length - 1; cont1++)
                            {
                                string[] z = s[cont1].Split(';');
                                sql = "insert into gestgaredb.criteri_catqua_righe values (@p0 , @p1 , @p2, @p3, @p4)";
                                // The two halves of each pair go in as text, followed by the group
                                // number from column 0.
                                MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(CriterioTestata), z[0], z[1], Convert.ToInt32(dtgruppicriteri.Rows[t][0].ToString()));
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the member count is blank or not a whole number.
                    System.Windows.MessageBox.Show("Numero componenti obbligatorio!");
                    return false;
                }
            }
            else
            {
                // A heading number is present: the criterion row is saved as in the other branch,
                // then that heading is rewritten in place instead of being numbered anew.
                string idCriterio = "";
                string sql = "";
                if (tIdCriterio.Text != "")
                {
                    idCriterio = tIdCriterio.Text;
                    if (tNumeroMinimoQualifiche.Text == "") tNumeroMinimoQualifiche.Text = "0";
                    sql = "update gestgaredb.criterisquadre set N_Componenti = @p0 , Flag_Inferiore =  " + cbAccettaCategorieInferiori.IsChecked.ToString() + " , SoloCategorie = '" + (cbConsideraQualifica.Text == "" || cbConsideraQualifica.Text == "Si" ? "S" : "N") + "', TotMinimoQua = @p1, N_Jolly = 0, AccettaNumeroInferiore =  " + cbAccettaNumeroInferiore.IsChecked.ToString() + ", Descrizione = @p2 where Anno = @p3 and Gara = @p4 and ID = @p5";
                    // Convert.ToInt32 on tNumeroComponenti and tGruppoCriterio is safe to reach
                    // here because the validation above checks both as whole numbers whenever a
                    // heading number is filled.
                    MainWindow._controller.Seleziona(sql, Convert.ToInt32(tNumeroComponenti.Text), Convert.ToInt32(tNumeroMinimoQualifiche.Text == "" ? "0" : tNumeroMinimoQualifiche.Text), tDescrizioneGruppoCriterio.Text, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(idCriterio));
                }
                else
                {
                    sql = "insert into gestgaredb.criterisquadre (Anno, Gara, N_Componenti, Flag_Inferiore, SoloCategorie, TotMinimoQua, N_Jolly, AccettaNumeroInferiore) values (@p0 , @p1 , @p2 , " + cbAccettaCategorieInferiori.IsChecked.ToString() + " , '" + (cbConsideraQualifica.Text == "" || cbConsideraQualifica.Text == "Si" ? "S" : "N") + "' , @p3, 0," + cbAccettaNumeroInferiore.IsChecked.ToString() + ")";
                    MainWindow._controller.Seleziona(sql, Convert.ToInt32(Anno), Convert.ToInt32(Gara), Convert.ToInt32(tNumeroComponenti.Text), Convert.ToInt32(tNumeroMinimoQualifiche.Text == "" ? "0" : tNumeroMinimoQualifiche.Text));
                    // As in the other branch, the highest id is taken as the new row's id and
                    // shown in tIdCriterio.
                    DataTable dt = MainWindow._controller.EseguiQuery("select id from gestgaredb.criterisquadre order by id desc limit 0,1;");
                    idCriterio = dt.Rows[0][0].ToString().Trim();
                    tIdCriterio.Text = idCriterio;
                }
                if (tGruppoCriterio.Text != "")
                {
                    // Updates the existing heading with the same defaults as a new one: minimum 0
                    // when blank, maximum the member count when blank.
                    sql = "update gestgaredb.criteri_catqua_testata set " +
                        " Minimo =  @p0 , " +
                        " Massimo = @p1 , " +
                        " Descrizione = @p2" +
                        " where " +
                        " IdCriterio  =@p3 and IdCriterioTestata = @p4";
                    MainWindow._controller.Seleziona(sql, Convert.ToInt32(tMinimoCriteri.Text == "" ? "0" : tMinimoCriteri.Text), Convert.ToInt32(tMassimoCriteri.Text == "" ? tNumeroComponenti.Text : tMassimoCriteri.Text), tDescrizioneCriterioSquadra.Text, Convert.ToInt32(tIdCriterio.Text), Convert.ToInt32(tGruppoCriterio.Text));
                    // Groups and lines of this heading are deleted before the grid is written
                    // again, so rows removed from the grid disappear and kept rows are not stored
                    // twice.
                    sql = "delete from gestgaredb.criteri_catqua_gruppi where IdCriterio = @p0 and IDCriterioTestata =  @p1";
                    MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(tGruppoCriterio.Text));
                    sql = "delete from gestgaredb.criteri_catqua_righe where IdCriterio = @p0 and IDCriterioTestata =  @p1";
                    MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(tGruppoCriterio.Text));




                    // inserisci tipoqualifica tipocategoria
                    for (int i = 0; i < dtgruppicriteri.Rows.Count; i++)
                    {

                        sql = "insert into gestgaredb.criteri_catqua_gruppi values (@p0 , @p1 ,@p2, @p3, @p4)";

                        MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(tGruppoCriterio.Text), Convert.ToInt32(dtgruppicriteri.Rows[i][0].ToString()), Convert.ToInt32(dtgruppicriteri.Rows[i][2].ToString() == "" ? "0" : dtgruppicriteri.Rows[i][2].ToString()), Convert.ToInt32(dtgruppicriteri.Rows[i][3].ToString() == "" ? tNumeroComponenti.Text : dtgruppicriteri.Rows[i][3].ToString()));
                        // Same packed format as for a new heading: "a;b|" pairs, with the empty
                        // piece after the last '|' skipped by the loop bound.
                        string[] s = dtgruppicriteri.Rows[i][1].ToString().Split('|');
                        for (int c = 0; c < s.Length - 1; c++)
                        {
                            string[] q;
                            q = s[c].Split(';');
                            sql = "insert into gestgaredb.criteri_catqua_righe values (@p0 , @p1 , @p2, @p3, @p4)";
                            MainWindow._controller.Seleziona(sql, Convert.ToInt32(idCriterio), Convert.ToInt32(tGruppoCriterio.Text), q[0], q[1], Convert.ToInt32(dtgruppicriteri.Rows[i][0].ToString()));
                        }
                    }
                }
            }
            // Clearing runs only after a full save; every early return leaves the form as typed.
            _01_PulisciGruppoCriteri();
            return true;
        }
        /// <summary>
        /// Copies the race settings from the page into a one-row table and passes it to
        /// _01C_ScriviGara. It then writes the online timetable flag and the entry fees per
        /// category and qualification, shifts BATTERIE dates when asked, and writes priorities. Any
        /// exception is logged through _99_ScriviErrore and gives false.
        /// </summary>
        private bool _01_ScriviGara(string Anno, string Gara)
        {
            try
            {
                // Blank amounts are filled with 0.00 in the boxes themselves, so the
                // Convert.ToDecimal calls below get a number and the user sees what is stored.
                if (tImportoIscrizioni.Text == "") tImportoIscrizioni.Text = "0.00";
                if (tImportoAbbonamento.Text == "") tImportoAbbonamento.Text = "0.00";
                if (tImportoCauzione.Text == "") tImportoCauzione.Text = "0.00";
                if (tImportoRifReintegro.Text == "") tImportoRifReintegro.Text = "0.00";
                if (tServizioCampo.Text == "") tServizioCampo.Text = "0.00";
                if (tImportoReiscrizione.Text == "") tImportoReiscrizione.Text = "0.00";
                if (tQuotaPremio.Text == "") tQuotaPremio.Text = "0.00";
                if (tScontoSoci.Text == "") tScontoSoci.Text = "0.00";
                string str;
                int numero = 0;

                DataTable dg = new DataTable();

                // The row is added before any column exists; each column added later starts as
                // DBNull in that row and is then set.
                dg.Rows.Add();
                dg.Columns.Add("Anno", typeof(System.Int32));
                // Anno and Gara arrive as strings and are converted by the DataTable to the Int32
                // column type, so a non-numeric value throws and ends in the catch.
                dg.Rows[0]["Anno"] = Anno;
                dg.Columns.Add("Gara", typeof(System.Int32));
                dg.Rows[0]["Gara"] = Gara;
                dg.Columns.Add("Specialita", typeof(string));
                // Combo texts are read as code, '-', description, and only the trimmed part before
                // the first '-' is stored, e.g. "EL - x" gives EL.
                string Specialita = cSpecialita.Text.Split('-')[0].Trim();
                dg.Rows[0]["Specialita"] = Specialita;
                dg.Columns.Add("Denominazione1", typeof(string));
                dg.Rows[0]["Denominazione1"] = tDenominazione1.Text;
                dg.Columns.Add("Denominazione2", typeof(string));
                dg.Rows[0]["Denominazione2"] = tDenominazione2.Text;
                dg.Columns.Add("Codice_Societa", typeof(string));
                dg.Rows[0]["Codice_Societa"] = tCodice_Societa.Text;
                dg.Columns.Add("Nome_Societa", typeof(string));
                dg.Rows[0]["Nome_Societa"] = tNome_Societa.Text;
                dg.Columns.Add("CAP", typeof(string));
                dg.Rows[0]["CAP"] = tCAP.Text;
                dg.Columns.Add("Localita", typeof(string));
                dg.Rows[0]["Localita"] = tLocalita.Text;
                dg.Columns.Add("Provincia", typeof(string));
                dg.Rows[0]["Provincia"] = tProvincia.Text;
                dg.Columns.Add("CodiceFiscale", typeof(string));
                dg.Rows[0]["CodiceFiscale"] = tCodiceFiscale.Text;
                dg.Columns.Add("Logo", typeof(string));
                dg.Rows[0]["Logo"] = tLogo.Text;
                dg.Columns.Add("CodiceEvento", typeof(string));
                dg.Rows[0]["CodiceEvento"] = tCodiceEvento.Text;
                dg.Columns.Add("Data_Inizio", typeof(string));
                // Casting SelectedDate throws when no date is picked, which ends in the catch and
                // returns false; the date is stored as yyyy-MM-dd text.
                dg.Rows[0]["Data_Inizio"] = ((DateTime)tData_Inizio.SelectedDate).ToString("yyyy-MM-dd");
                dg.Columns.Add("Data_Fine", typeof(string));
                dg.Rows[0]["Data_Fine"] = ((DateTime)tData_Fine.SelectedDate).ToString("yyyy-MM-dd");
                dg.Columns.Add("Reiscrizione", typeof(string));
                dg.Rows[0]["Reiscrizione"] = (chReiscrizione.IsChecked == true) ? "S" : "N";

                numero = 0;
                // TryParse sets numero to 0 when the text is not a whole number, so blank or bad
                // counts are stored as 0.
                xBool = Int32.TryParse(tPiattelli_Ind.Text.ToString().Trim(), out numero);
                dg.Columns.Add("Piattelli_Ind", typeof(Int32));
                dg.Rows[0]["Piattelli_Ind"] = numero;
                numero = 0;
                xBool = Int32.TryParse(tPiattelli_Squ.Text.ToString().Trim(), out numero);
                dg.Columns.Add("Piattelli_Squ", typeof(Int32));
                dg.Rows[0]["Piattelli_Squ"] = numero;
                numero = 0;
                xBool = Int32.TryParse(tPiattelliSerie.Text.ToString().Trim(), out numero);
                dg.Columns.Add("PiattelliSerie", typeof(Int32));
                dg.Rows[0]["PiattelliSerie"] = numero;

                dg.Columns.Add("ElicaSingola", typeof(System.String));
                dg.Columns.Add("ElicaDoppietto", typeof(System.String));
                dg.Columns.Add("ElicaTripletto", typeof(System.String));
                dg.Columns.Add("FlagZeriElica", typeof(System.String));
                dg.Columns.Add("ZeriElica", typeof(System.Int32));
                dg.Columns.Add("numeroEliche", typeof(System.Int32));
                dg.Columns.Add("numeroTurni", typeof(System.Int32));

                // These seven columns start at N or 0 for every specialty; only numeroEliche is
                // changed below, and only for EL.
                dg.Rows[0]["ElicaSingola"] = "N";
                dg.Rows[0]["ElicaDoppietto"] = "N";
                dg.Rows[0]["ElicaTripletto"] = "N";
                dg.Rows[0]["FlagZeriElica"] = "N";
                dg.Rows[0]["ZeriElica"] = 0;
                dg.Rows[0]["numeroEliche"] = 0;
                dg.Rows[0]["numeroTurni"] = 0;
                // rileggo i dati da reperire dalle prec. scelte
                if (Specialita == "EL")
                {
                    // For EL the value of tNEliche fills numeroEliche and also replaces the
                    // PiattelliSerie value read from tPiattelliSerie.
                    xBool = Int32.TryParse(tNEliche.Text.ToString().Trim(), out numero);
                    dg.Rows[0]["numeroEliche"] = numero;
                    dg.Rows[0]["PiattelliSerie"] = numero;
                }
                dg.Columns.Add("Modalita", typeof(System.String));
                dg.Rows[0]["Modalita"] = cModalita.Text.Split('-')[0].Trim();
                // Each option list becomes one column per item, numbered by position (Opzioni0,
                // Opzioni1 and so on, holding S or N), so the item order fixes which column holds
                // which option.
                for (int i = 0; i < cOpzioni.Items.Count; i++)
                {
                    MyItem myitem = (MyItem)cOpzioni.Items[i];
                    dg.Columns.Add("Opzioni" + i.ToString(), typeof(System.String));
                    if (myitem.IsSelected)
                        dg.Rows[0]["Opzioni" + i.ToString()] = "S";
                    else
                        dg.Rows[0]["Opzioni" + i.ToString()] = "N";
                }

                dg.Columns.Add("ModoGara", typeof(System.String));
                dg.Rows[0]["ModoGara"] = cModogara.Text.Split('-')[0].Trim();

                dg.Columns.Add("ClassificazioneGara", typeof(System.String));
                dg.Rows[0]["ClassificazioneGara"] = cClassificazionegara.Text.Split('-')[0].Trim();

                for (int i = 0; i < cFitasc.Items.Count; i++)
                {
                    MyItem myitem = (MyItem)cFitasc.Items[i];
                    // Fitasc items are stored as 1 or 0 in columns Fitasc0 onward, by position.
                    dg.Columns.Add("Fitasc" + i.ToString(), typeof(System.Int32));
                    if (myitem.IsSelected)
                        dg.Rows[0]["Fitasc" + i.ToString()] = 1;
                    else
                        dg.Rows[0]["Fitasc" + i.ToString()] = 0;
                }
                dg.Columns.Add("TipoGara", typeof(string));
                dg.Rows[0]["TipoGara"] = cTipogara.Text.Split('-')[0].Trim();

                for (int i = 0; i < cOpztipogara.Items.Count; i++)
                {
                    MyItem myitem = (MyItem)cOpztipogara.Items[i];
                    // Race-type options are stored as booleans in columns OpzTipoGara0 onward, by
                    // position.
                    dg.Columns.Add("OpzTipoGara" + i.ToString(), typeof(System.Boolean));
                    if (myitem.IsSelected)
                        dg.Rows[0]["OpzTipoGara" + i.ToString()] = true;
                    else
                        dg.Rows[0]["OpzTipoGara" + i.ToString()] = false;
                }

                dg.Columns.Add("RegoleFinali", typeof(System.Int32));
                int i1 = 0;
                // RegoleFinali is always written as 0 by this method.
                dg.Rows[0]["RegoleFinali"] = i1;

                dg.Columns.Add("GaraSG", typeof(System.Int32));
                int i3 = 0;
                if (chGaraSG.IsChecked == true) i3 = 1;
                dg.Rows[0]["GaraSG"] = i3;

                dg.Columns.Add("bibNumber", typeof(System.Int32));
                int i2 = 0;
                // The global flag is reset first so that an unchecked box clears a value left by
                // an earlier save.
                MainWindow.glo.bibNumber = false;
                if (chBibNumber.IsChecked == true)
                {
                    MainWindow.glo.bibNumber = true; 
                    i2 = 1;
                }
                dg.Rows[0]["bibNumber"] = i2;

                dg.Columns.Add("Importo_Iscrizione", typeof(System.Decimal));
                // Convert.ToDecimal reads the text with the current culture, so text it cannot
                // read throws into the catch.
                dg.Rows[0]["Importo_Iscrizione"] = Convert.ToDecimal(tImportoIscrizioni.Text);
                dg.Columns.Add("Importo_Abbonamento", typeof(System.Decimal));
                dg.Rows[0]["Importo_Abbonamento"] = Convert.ToDecimal(tImportoAbbonamento.Text);
                dg.Columns.Add("Importo_Cauzione", typeof(System.Decimal));
                dg.Rows[0]["Importo_Cauzione"] = Convert.ToDecimal(tImportoCauzione.Text);
                dg.Columns.Add("Importo_Rif_Reintegro", typeof(System.Decimal));
                dg.Rows[0]["Importo_Rif_Reintegro"] = Convert.ToDecimal(tImportoRifReintegro.Text);
                dg.Columns.Add("Importo_Servizio_Campo", typeof(System.Decimal));
                dg.Rows[0]["Importo_Servizio_Campo"] = Convert.ToDecimal(tServizioCampo.Text);
                dg.Columns.Add("Importo_Reiscrizione", typeof(System.Decimal));
                dg.Rows[0]["Importo_Reiscrizione"] = Convert.ToDecimal(tImportoReiscrizione.Text);
                dg.Columns.Add("QuotaPremio", typeof(System.Decimal));
                dg.Rows[0]["QuotaPremio"] = Convert.ToDecimal(tQuotaPremio.Text);
                dg.Columns.Add("Sconto_Soci", typeof(System.Decimal));
                dg.Rows[0]["Sconto_Soci"] = Convert.ToDecimal(tScontoSoci.Text);
                numero = 0;
                xBool = Int32.TryParse(tNpos.Text.ToString().Trim(), out numero);
                dg.Columns.Add("FitascPosiz", typeof(Int32));
                dg.Rows[0]["FitascPosiz"] = numero;
                numero = 0;
                xBool = Int32.TryParse(tNumero_Zeri.Text.ToString().Trim(), out numero);
                dg.Columns.Add("Numero_Zeri", typeof(Int32));
                dg.Rows[0]["Numero_Zeri"] = numero;
                numero = 0;
                xBool = Int32.TryParse(tMassimo_Class_Speciali.Text.ToString().Trim(), out numero);
                dg.Columns.Add("Massimo_Class_Speciali", typeof(Int32));
                dg.Rows[0]["Massimo_Class_Speciali"] = numero;
                numero = 0;
                xBool = Int32.TryParse(tNGruppoSorteggio.Text.ToString().Trim(), out numero);
                // This column is added without a type, so it is a string column holding the parsed
                // number.
                dg.Columns.Add("NGruppoSorteggio");
                dg.Rows[0]["NGruppoSorteggio"] = numero;

                dg.Columns.Add("NGiorni", typeof(Int32));
                // NGiorni is the number of columns in dgSerie, and Serie1 to SerieN take the cells
                // of its first row, one per column, with unreadable cells stored as 0.
                dg.Rows[0]["NGiorni"] = dgSerie.Columns.Count;
                for (int i = 0; i < dgSerie.Columns.Count; i++)
                {
                    DataRowView rowselected1 = (DataRowView)dgSerie.Items[0];
                    numero = 0;
                    xBool = Int32.TryParse(rowselected1.Row.ItemArray[i].ToString().Trim(), out numero);
                    dg.Columns.Add("Serie" + (i + 1).ToString(), typeof(Int32));
                    dg.Rows[0]["Serie" + (i + 1).ToString()] = numero;
                }

                dg.Columns.Add("N_Campi");
                // The text itself is stored when it parses as a whole number, otherwise "0"; i3
                // only receives the discarded parse result here.
                dg.Rows[0]["N_Campi"] = Int32.TryParse(tNumeroCampi.Text, out i3) ? tNumeroCampi.Text : "0";
                dg.Columns.Add("N_GruppiCampi");
                dg.Rows[0]["N_GruppiCampi"] = Int32.TryParse(tNumeroGruppiCampi.Text, out i3) ? tNumeroGruppiCampi.Text : "0";

                var items = listCategorie.ItemsSource;
                var str1 = "";
                // Selected categories are joined as codes each followed by '|', e.g. "A - x" and
                // "B - y" selected give "A|B|"; none selected gives an empty string.
                foreach (Item itm in dgCat.Items)
                {
                    if (itm.IsSelected)
                    {
                        str1 = str1 + itm.Description.Split('-')[0].ToString().Trim() + "|";
                    }
                }
                dg.Columns.Add("Categorie", typeof(System.String));
                dg.Rows[0]["Categorie"] = str1;

                items = listQualifiche.ItemsSource;
                str1 = "";
                foreach (Item itm in dgQual.Items)
                {
                    if (itm.IsSelected)
                    {
                        str1 = str1 + itm.Description.Split('-')[0].ToString().Trim() + "|";
                    }
                }
                dg.Columns.Add("Qualifiche", typeof(System.String));
                dg.Rows[0]["Qualifiche"] = str1;

                items = listClaSpe.ItemsSource;
                str1 = "";
                // Special rankings come from listClaSpe's items source, tested by Selezionato, and
                // are packed the same way.
                foreach (Elemento itm in items)
                {
                    if (itm.Selezionato)
                    {
                        str1 = str1 + itm.Nome.Split('-')[0].ToString().Trim() + "|";
                    }
                }
                dg.Columns.Add("ClaSpe", typeof(System.String));
                dg.Rows[0]["ClaSpe"] = str1;

                dg.Columns.Add("NumeroClassifiche", typeof(System.Int32));
                // NumeroClassifiche tells how many sets of Gruppo, DesGruppo, TipoFinale, Scelte,
                // Pubblica and GruppiPriorita columns follow, indexed from 0.
                dg.Rows[0]["NumeroClassifiche"] = dgGruppi.Items.Count;

                for (int i = 0; i < dgGruppi.Items.Count; i++)
                {
                    dg.Columns.Add("Gruppo" + i.ToString().Trim(), typeof(System.Int32));
                    dg.Columns.Add("DesGruppo" + i.ToString().Trim(), typeof(System.String));
                    dg.Columns.Add("TipoFinale" + i.ToString().Trim(), typeof(System.String));
                    dg.Columns.Add("Scelte" + i.ToString().Trim(), typeof(System.String));

                    dg.Columns.Add("Pubblica" + i.ToString().Trim(), typeof(System.String));
                    dg.Columns.Add("GruppiPriorita" + i.ToString().Trim(), typeof(System.String));

                    DataRowView rs = (DataRowView)dgGruppi.Items[i];
                    // Cells 0 to 5 of each dgGruppi row fill the six columns in that order; cell 0
                    // must be a whole number and only the code before '-' of cell 2 is kept.
                    dg.Rows[0]["Gruppo" + i.ToString().Trim()] = Convert.ToInt32(rs.Row.ItemArray[0].ToString().Trim());
                    dg.Rows[0]["DesGruppo" + i.ToString().Trim()] = rs.Row.ItemArray[1].ToString().Trim();
                    dg.Rows[0]["TipoFinale" + i.ToString().Trim()] = rs.Row.ItemArray[2].ToString().Trim().Split('-')[0].Trim();
                    dg.Rows[0]["Scelte" + i.ToString().Trim()] = rs.Row.ItemArray[3].ToString().Trim();

                    dg.Rows[0]["Pubblica" + i.ToString().Trim()] = rs.Row.ItemArray[4].ToString().Trim();
                    dg.Rows[0]["GruppiPriorita" + i.ToString().Trim()] = rs.Row.ItemArray[5].ToString().Trim();

                }

                for (int i = 0; i < dtCampi.Rows.Count; i++)
                {
                    // Each dtCampi row becomes a column named "Campi " plus its first cell,
                    // holding the trimmed second cell; first cells must differ, since a repeated
                    // column name makes Columns.Add throw.
                    dg.Columns.Add("Campi " + dtCampi.Rows[i][0].ToString());
                    dg.Rows[0]["Campi " + dtCampi.Rows[i][0].ToString()] = dtCampi.Rows[i][1].ToString().Trim();
                }

                for (int i = 0; i < dtGruppiCampi.Rows.Count; i++)
                {
                    // The column is named by the row's label and holds its second space-separated
                    // word, e.g. label "G 3" stores 3; a label without a space makes Split(' ')[1]
                    // throw.
                    dg.Columns.Add(dtGruppiCampi.Rows[i][0].ToString().Trim());
                    dg.Rows[0][dtGruppiCampi.Rows[i][0].ToString().Trim()] = dtGruppiCampi.Rows[i][0].ToString().Trim().Split(' ')[1].ToString().Trim();

                    string vals = "";
                    // The other cells, from column 1 on, are joined with a '|' after each into the
                    // label plus "-v" column, e.g. cells 2 and 5 give "2|5|".
                    for (int x = 1; x < dtGruppiCampi.Columns.Count; x++)
                    {
                        vals = vals + dtGruppiCampi.Rows[i][x].ToString().Trim() + "|";
                    }
                    dg.Columns.Add(dtGruppiCampi.Rows[i][0].ToString().Trim() + "-v");
                    dg.Rows[0][dtGruppiCampi.Rows[i][0].ToString().Trim() + "-v"] = vals;
                }

                for (int i = 0; i < dtRotazione.Rows.Count; i++)
                {
                    string vals = "";
                    for (int x = 1; x < dtRotazione.Columns.Count; x++)
                    {
                        // Columns whose name starts with S are left out. The rest get a column
                        // named from the second word of the column name and of the row label, e.g.
                        // column "C 2" and row "R 1" give "2-v-1".
                        if (dtRotazione.Columns[x].ColumnName.Substring(0, 1) != "S")
                        {
                            vals = dtRotazione.Rows[i][x].ToString().Trim();
                            dg.Columns.Add(dtRotazione.Columns[x].ColumnName.Split(' ')[1] + "-v-" + dtRotazione.Rows[i][0].ToString().Trim().Split(' ')[1].ToString().Trim());
                            dg.Rows[0][dtRotazione.Columns[x].ColumnName.Split(' ')[1] + "-v-" + dtRotazione.Rows[i][0].ToString().Trim().Split(' ')[1].ToString().Trim()] = vals;
                        }
                    }
                }

                // Both dates start as the new start date; the stored start replaces
                // dtdataprecinizio only if the race already has a programma row.
                DateTime? ss = tData_Inizio.SelectedDate;
                DateTime dtdataprecinizio = (DateTime)ss;
                DateTime dtdataprecfine = (DateTime)ss;
                // The stored start must be read before _01C_ScriviGara saves the new one,
                // otherwise both dates would always match and no shift would happen.
                DataTable dt = MainWindow._controller.EseguiQuery("SELECT DATA_INIZIO from gestgaredb.programma where Anno = " + Anno + " and Gara = " + Gara);
                if (dt.Rows.Count > 0) dtdataprecinizio = Convert.ToDateTime(dt.Rows[0][0].ToString());
                xBool = MainWindow._controller._01C_ScriviGara(dg);
                // OrariOnLine is not a column of dg, so it is set by its own update after the main
                // save.
                str = "update gestgaredb.programma set OrariOnLine = " + (chOrarionline.IsChecked == true ? "1" : "0") + " where Anno = " + Anno + " and gara = " + Gara;
                MainWindow._controller.EseguiQueryGenerica(str);

                // inserisco anche i dati dell'importo per più categorie
                MainWindow._controller.EseguiQueryGenerica("delete from gestgaredb.importiiscrizioni where Anno = " + Anno + " and Gara = " + Gara);

                // All fee rows of the race are deleted just above and rebuilt from the two grids,
                // so rows dropped from a grid are removed too.
                for (int riga = 0; riga < dtCategorie.Rows.Count; riga++)
                {
                    // Each category row is inserted with the category as third value and an empty
                    // qualification. In the two amounts ',' becomes '.' and a blank becomes 0, so
                    // "12,50" is written as 12.50.
                    string sql = "Insert into gestgaredb.importiiscrizioni values (" + Anno + ", " + Gara + " , '" + dtCategorie.Rows[riga][0].ToString().Trim() + "' , '' ," +
                                (dtCategorie.Rows[riga][1].ToString().Trim().Replace(",", ".") == "" ? "0" : dtCategorie.Rows[riga][1].ToString().Trim().Replace(",", ".")) + "," + (dtCategorie.Rows[riga][2].ToString().Trim().Replace(",", ".") == "" ? "0" : dtCategorie.Rows[riga][2].ToString().Trim().Replace(",", ".")) + ")";
                    MainWindow._controller.EseguiQuery(sql);
                }

                for (int riga = 0; riga < dtQualifiche.Rows.Count; riga++)
                {
                    // Qualification rows mirror category rows, with the category left empty and
                    // the qualification as fourth value.
                    MainWindow._controller.EseguiQuery("Insert into gestgaredb.importiiscrizioni values (" + Anno + ", " + Gara + " , '' ,'" + dtQualifiche.Rows[riga][0].ToString().Trim() + "' , " +
                                (dtQualifiche.Rows[riga][1].ToString().Trim().Replace(",", ".") == "" ? "0" : dtQualifiche.Rows[riga][1].ToString().Trim().Replace(",", ".")) + "," + (dtQualifiche.Rows[riga][2].ToString().Trim().Replace(",", ".") == "" ? "0" : dtQualifiche.Rows[riga][2].ToString().Trim().Replace(",", ".")) + ")");
                }

                // Dates in BATTERIE are shifted only when glo.scorrere is 1 and the start date has
                // changed.
                if (MainWindow.glo.scorrere == 1)
                {
                    if (dtdataprecinizio != dtdataprecfine)
                    {
                        // Ndays is the new start minus the stored start, e.g. a start moved from
                        // the 10th to the 12th gives 2, and every distinct DATA of the race moves
                        // by that amount.
                        TimeSpan ts = (TimeSpan)(dtdataprecfine - dtdataprecinizio);
                        int Ndays = ts.Days;
                        // Dates are processed latest first when moving forward and earliest first
                        // when moving back, so no date lands on one still waiting to move. With
                        // dates 10 and 11 and Ndays 1, ascending order would move 10 to 11 and
                        // then shift both days to 12.
                        str = "SELECT DISTINCT DATA FROM BATTERIE WHERE  Anno = " + Anno + " and Gara = " + Gara + " ORDER BY DATA " + (Ndays > 0 ? "DESC" : "ASC");
                        DataTable dttemp = MainWindow._controller.EseguiQuery(str);
                        if (dttemp.Rows.Count > 0)
                        {
                            for (int i = 0; i < dttemp.Rows.Count; i++)
                            {
                                DateTime dtcor = Convert.ToDateTime(dttemp.Rows[i][0].ToString());
                                dtcor = dtcor.AddDays(Ndays);
                                // Each update matches rows by their old date, so all rows of one
                                // day move together.
                                str = "UPDATE BATTERIE SET DATA='" + dtcor.ToString("yyyy-MM-dd") + "' WHERE  Anno = " + Anno + " and Gara = " + Gara + " AND DATA='" +
                                     Convert.ToDateTime(dttemp.Rows[i][0].ToString()).ToString("yyyy-MM-dd") + "'";
                                xBool = MainWindow._controller.EseguiQueryGenerica(str);
                            }
                        }
                    }
                }
                // Priorities are written last, inside the try, so an exception there also returns
                // false.
                scrivipriorita();
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, with glo.idgara; writes done before the exception
                // stay in the database.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Programma", "_01_ScriviGara", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills cGiorno with a prompt followed by one entry per day from the stored start to end
        /// date, both included, for the race held in MainWindow.glo.
        /// </summary>
        private void leggigiorni()
        {
            // The database formats both dates as yyyy-MM-dd so ParseExact below reads them with a
            // fixed pattern.
            string sql = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d') from gestgaredb.programma where Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            DataTable dt = MainWindow._controller.EseguiQuery(sql);
            // The prompt is added even when the race has no programma row, and is then the only
            // new item.
            cGiorno.Items.Add("Seleziona il giorno...");
            // leggo le date del singolo programma...
            if (dt.Rows.Count > 0)
            {
                var dtstart = DateTime.ParseExact(dt.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
                var dtend = DateTime.ParseExact(dt.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);
                // The loop includes the end date: a start and end two days apart give three
                // entries.
                for (DateTime day = dtstart; day <= dtend; day = day.AddDays(1))
                {
                    cGiorno.Items.Add(day.ToString("yyyy-MM-dd"));
                }
                // Index 0 is the prompt, so no day starts selected.
                cGiorno.SelectedIndex = 0;
            }
        }

    }
}
