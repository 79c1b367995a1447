using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GestGareC_Controller;
using GestGareC_Model;
using Utility;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Stampe.xaml
    /// </summary>
    public partial class Stampe : Page
    {
        private void bStampaSequenza_Click(object sender, RoutedEventArgs e)
        {

            string tipoStampa = MainWindow.glo.tipoStampa;

            if (cGiornoODTSequenza.SelectedIndex < 0)
            {
                MessageBox.Show("Giorno non selezionato.");
                return;
            }

            string giorno = EscapeSqlString(cGiornoODTSequenza.Text);

            string qry;
            // The field number is left-padded to two characters before sorting, so field "2" sorts
            // before "10". Only the last two characters are compared.
            qry = @"select o.Orario,
                group_concat(pc.Campo order by RIGHT(CONCAT('00',pc.Campo),2) separator '|') 'Campo',
                group_concat(COALESCE(b.Squadra,'') order by RIGHT(CONCAT('00',pc.Campo),2) separator '|') 'Squadra',
                group_concat(COALESCE(b.Serie,'') order by RIGHT(CONCAT('00',pc.Campo),2) separator '|') 'Serie',
                group_concat(COALESCE(b.Batteria,'') order by RIGHT(CONCAT('00',pc.Campo),2) separator '|') 'Batteria',
                o.idgara
            from (
                select distinct Orario, idgara
                from gestgaredb.batterie
                where Anno = " + MainWindow.glo.anno + " " + @" and Gara = " + MainWindow.glo.gara + @" 
                and Data = '" + giorno + @"' 
                and Serie REGEXP '^[0-9]+$'
            ) o
            join gestgaredb.programma_campi pc on pc.idprogramma = o.idgara
            left join gestgaredb.batterie b
                on b.idgara = o.idgara
                and b.Orario = o.Orario
                and b.CampoFisico = pc.Campo
                and b.Anno = " + MainWindow.glo.anno + " and b.Gara =  " + MainWindow.glo.gara + @"
                and b.Data = '" + giorno + @"' 
                and b.Serie REGEXP '^[0-9]+$'
            group by o.Orario, o.idgara
            order by o.Orario";

            // Each row is one start time; the five group_concat lists are built in the same field
            // order, so item i of Campo, Squadra, Serie and Batteria all refer to the same field.
            // The left join plus COALESCE gives an empty item for a field with no battery at that
            // time, which keeps the lists aligned by index.
            DataTable dt = MainWindow._controller.EseguiQuery(qry);

            if (dt.Rows.Count > 0)
            {

                DataTable dt2 = new DataTable();

                // lettura campi usati nel programma
                qry = @"select Campo from gestgaredb.programma_campi where idprogramma in 
                (select id from gestgaredb.programma where  anno = " + MainWindow.glo.anno + " and gara = " + MainWindow.glo.gara + @")  order by RIGHT(CONCAT('00',Campo),2)";
                DataTable dt3 = MainWindow._controller.EseguiQuery(qry);

                // Layout of dt2: column 0 holds the start time. After it come three columns per
                // program field, in field order: "Batteria N", "Campo N", "Serie N". All later
                // index arithmetic (step 3, +1, +2) depends on this layout.
                dt2.Columns.Add("Campo");
                for (int a = 0; a < dt3.Rows.Count; a++)
                {
                    dt2.Columns.Add("Batteria " + dt3.Rows[a][0].ToString().Trim());
                    dt2.Columns.Add("Campo " + dt3.Rows[a][0].ToString().Trim());
                    dt2.Columns.Add("Serie " + dt3.Rows[a][0].ToString().Trim());
                }

                int countRow = 0;
                while (countRow < dt.Rows.Count)
                {
                    // If a row's lists have different lengths, the index throws. That row is left
                    // out of dt2 and only the message is written to the console.
                    try
                    {
                        string[] tmp = dt.Rows[countRow][2].ToString().Trim().Split('|');
                        string[] tmp1 = dt.Rows[countRow][1].ToString().Trim().Split('|');
                        string[] tmp2 = dt.Rows[countRow][3].ToString().Trim().Split('|');
                        string[] tmp3 = dt.Rows[countRow][4].ToString().Trim().Split('|');

                        DataRow nuovaRiga = dt2.NewRow();

                        nuovaRiga[0] = dt.Rows[countRow][0].ToString().Trim();

                        // The field number is matched against the "Campo N" column, and the
                        // battery and series are written to the columns on either side of it. The
                        // team (Squadra) goes into the "Campo N" column itself.
                        for (int a = 0; a < tmp.Length; a++)
                        {
                            int posColonna = 0;
                            for (int z = 1; z < dt2.Columns.Count; z++)
                            {
                                if (dt2.Columns[z].ColumnName == "Campo " + tmp1[a])
                                {
                                    posColonna = z;
                                    break;
                                }
                            }
                            // A field returned by the join but missing from the program field list
                            // has no column, so its values are dropped.
                            if (posColonna == 0)
                            {
                                // pos colonna non trovato
                                continue;
                            }
                            else
                            {
                                nuovaRiga[posColonna - 1] = tmp3[a];
                                nuovaRiga[posColonna] = tmp[a];
                                nuovaRiga[posColonna + 1] = tmp2[a];
                            }
                        }
                        dt2.Rows.Add(nuovaRiga);

                    }
                    catch (Exception exx)
                    {
                        Console.Write(exx.Message);
                    }
                    countRow = countRow + 1;
                }
                if (chTimeTable.IsChecked == false)
                {
                    // gestione orizzontale
                    int colonne = dt2.Columns.Count - 1;
                    int numStampe = colonne / 3;
                    // For example, 9 fields give 9/4 = 2.25, a fraction of 25, so 25/25 = 1 extra
                    // block. The array starts as [4,4,1], and the loop below rebalances it to
                    // [4,3,2]. With 11 fields, 2.75 gives 3, so the result is [4,4,3].
                    decimal numStampeDecimal = (decimal)numStampe / 4;
                    if (numStampeDecimal < 1)
                        numStampeDecimal = 1;

                    decimal numStampeDecimalNoRound = numStampeDecimal - Math.Truncate(numStampeDecimal);
                    numStampeDecimalNoRound = numStampeDecimalNoRound * 100;
                    int ultimostampacon3 = Convert.ToInt32(numStampeDecimalNoRound / 25);
                    int[] arrStampeP = new int[Convert.ToInt32(Math.Truncate(numStampeDecimal)) + (ultimostampacon3 > 0 ? 1 : 0)];

                    // verifico se quelle senza decimali sono tutte tre o no
                    if (numStampeDecimal != Math.Truncate(numStampeDecimal))
                    {
                        // popolo array
                        for (int y = 0; y < Convert.ToInt32(numStampeDecimal); y++)
                        {
                            arrStampeP[y] = 4;
                        }
                        arrStampeP[arrStampeP.Length - 1] = ultimostampacon3;
                        // A trailing block with fewer than three fields is raised to two, taking
                        // the missing fields from the block before it. The total number of fields
                        // stays the same.
                        for (int y = arrStampeP.Length - 1; y > 0; y--)
                        {
                            if (arrStampeP[y] < 3)
                            {
                                int diff = (3 - arrStampeP[y]) - 1;
                                arrStampeP[y] = arrStampeP[y] + (3 - arrStampeP[y]) - 1;
                                arrStampeP[y - 1] = arrStampeP[y - 1] - diff;
                            }
                        }
                    }
                    else
                    {
                        //popolo array
                        for (int y = 0; y < Convert.ToInt32(numStampeDecimal); y++)
                        {
                            arrStampeP[y] = 4;
                        }
                    }
                    int gg = 1;

                    // inserimento stampa da fare
                    qry = @"insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('ODT Sequenza','" + (chTimeTable.IsChecked == false ? "odtxcampo" : "timetable") + "')";
                    bool ok = MainWindow._controller.EseguiQueryGenerica(qry);

                    // The highest id is taken as the header just inserted. All stamperiga rows
                    // below are linked to it.
                    DataTable idtest = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");

                    // contatore is the row sequence inside the print job. It keeps increasing
                    // across blocks, so the rows of every block stay in order under one header.
                    int contatore = 0;
                    for (int ff = 0; ff < arrStampeP.Length; ff++)
                    {
                        string riga = "";

                        // The header lists the field numbers of this block, taken from the
                        // "Batteria N" column names, e.g. "3-4-5-6-|". gg always points at the
                        // first "Batteria" column of the current block.
                        string intestazionecampi = "";
                        for (int a = gg; a < gg + (arrStampeP[ff] * 3); a += 3)
                        {
                            if (a >= dt2.Columns.Count)
                                break;
                            intestazionecampi += dt2.Columns[a].ColumnName.Split(' ')[1] + "-";
                        }
                        intestazionecampi += "|";
                        // intestazione sequenza

                        for (int a = 0; a < dt2.Rows.Count; a++)
                        {
                            riga = MainWindow.glo.anno.ToString().Trim() + "|";
                            riga += MainWindow.glo.gara.ToString().Trim() + "|";
                            riga += intestazionecampi;
                            for (int b = gg; b < gg + (arrStampeP[ff] * 3); b += 3)
                            {
                                if (b >= dt2.Columns.Count)
                                    break;
                                riga += dt2.Rows[a][b].ToString().Trim() + "|";
                                // The time is printed next to a field only when that field has a
                                // battery at that time. Empty cells stay blank.
                                riga += (dt2.Rows[a][b].ToString().Trim() != "" ? dt2.Rows[a][0].ToString().Trim() : "") + "|";
                                riga += dt2.Rows[a][b + 1].ToString().Trim() + "|";
                                riga += dt2.Rows[a][b + 2].ToString().Trim() + "|";
                            }

                            qry = " insert into gestgaredb.stamperiga values (" + idtest.Rows[0][0].ToString().Trim() + " , " + contatore.ToString() + " , '" + EscapeSqlString(riga) + "')";
                            ok = MainWindow._controller.EseguiQueryGenerica(qry);
                            contatore = contatore + 1;

                        }
                        // Moves on by three columns per field just printed, to the first column of
                        // the next block.
                        gg = gg + arrStampeP[ff] * 3;

                        // 4 squadre in verticale
                    }


                    Process process = new Process();
                    // The report executable path and the logo come from the [Generale] section of
                    // gestgarecstampe.ini.
                    string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                    string Logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                    process.StartInfo.FileName = Path;
                    // The report program receives one Base64-encoded UTF-8 argument: job id |
                    // layout | logo | day | print type. In horizontal mode the day field is left
                    // empty.
                    var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(idtest.Rows[0][0].ToString().Trim() + "|" + (chTimeTable.IsChecked == false ? "odtxcampo" : (!MainWindow.glo.GiochiMediterraneo ? "timetable" : "timetablemed")) + "| " + Logo + "||" + tipoStampa);
                    process.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
                    process.Start();

                    MessageBox.Show("Elaborazione completata");
                }
                else
                {

                    //// -------------------------------------- gestione verticale
                    int colonne = dt2.Columns.Count - 1;
                    int numStampe = colonne / 3;
                    decimal numStampeDecimal = (decimal)numStampe / 6;
                    if (numStampeDecimal < 1)
                        numStampeDecimal = 1;

                    // The fraction is taken after truncating. Convert.ToInt32 in the fill loop
                    // rounds to the nearest integer (ties to even).
                    decimal numStampeDecimalNoRound = numStampeDecimal - Math.Truncate(numStampeDecimal);
                    numStampeDecimalNoRound = numStampeDecimalNoRound * 100;
                    int ultimostampacon3 = Convert.ToInt32(numStampeDecimalNoRound / 16);
                    int[] arrStampeP = new int[Convert.ToInt32(Math.Truncate(numStampeDecimal)) + (ultimostampacon3 > 0 ? 1 : 0)];

                    // verifico se quelle senza decimali sono tutte tre o no
                    if (numStampeDecimal != Convert.ToInt32(numStampeDecimal))
                    {
                        // popolo array
                        for (int y = 0; y < Convert.ToInt32(numStampeDecimal); y++)
                        {
                            arrStampeP[y] = 6;
                        }
                        arrStampeP[arrStampeP.Length - 1] = ultimostampacon3;
                        for (int y = arrStampeP.Length - 1; y > 0; y--)
                        {
                            if (arrStampeP[y] < 3)
                            {
                                int diff = (3 - arrStampeP[y]) - 1;
                                arrStampeP[y] = arrStampeP[y] + (3 - arrStampeP[y]) - 1;
                                arrStampeP[y - 1] = arrStampeP[y - 1] - diff;
                            }
                        }
                    }
                    else
                    {
                        //popolo array
                        for (int y = 0; y < Convert.ToInt32(numStampeDecimal); y++)
                        {
                            arrStampeP[y] = 6;
                        }
                    }
                    int gg = 1;

                    // inserimento stampa da fare
                    qry = @"insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('ODT Sequenza','" + (chTimeTable.IsChecked == false ? "odtxcampo" : "timetable") + "')";
                    bool ok = MainWindow._controller.EseguiQueryGenerica(qry);

                    DataTable idtest = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");

                    int contatore = 0;
                    for (int ff = 0; ff < arrStampeP.Length; ff++)
                    {
                        string riga = "";

                        string intestazionecampi = "";
                        for (int a = gg; a < gg + (arrStampeP[ff] * 3); a += 3)
                        {
                            if (a >= dt2.Columns.Count)
                                break;
                            intestazionecampi += dt2.Columns[a].ColumnName.Split(' ')[1] + "-";
                        }
                        intestazionecampi += "|";
                        string ordinamento = "";
                        for (int b = 0; b < dt2.Rows.Count; b++)
                        {
                            riga = MainWindow.glo.anno.ToString().Trim() + "|";
                            riga += MainWindow.glo.gara.ToString().Trim() + "|";
                            riga += intestazionecampi;
                            // In timetable mode, "B|" marks a battery row and "C|" a comment row,
                            // so the report can tell the two apart.
                            if (chTimeTable.IsChecked == true)
                            {
                                riga += "B|";
                            }
                            bool inseritoOrario = false;
                            for (int a = gg; a < gg + (arrStampeP[ff] * 3); a += 3)
                            {
                                if (a >= dt2.Columns.Count)
                                    break;
                                // Vertical order per field: Serie, then the time (only once per
                                // row, before the first field of the block), then the team.
                                riga += dt2.Rows[b][a + 2].ToString().Trim() + "|";
                                if (inseritoOrario == false)
                                {
                                    riga += (a == gg ? dt2.Rows[b][0].ToString().Trim() : "") + "|";
                                    inseritoOrario = true;
                                }
                                riga += dt2.Rows[b][a + 1].ToString().Trim() + "|";
                            }

                            qry = " insert into gestgaredb.stamperiga values (" + idtest.Rows[0][0].ToString().Trim() + " , " + contatore.ToString() + " , '" + EscapeSqlString(riga) + "')";
                            ok = MainWindow._controller.EseguiQueryGenerica(qry);
                            contatore = contatore + 1;
                            if (chTimeTable.IsChecked == true)
                            {
                                string tempoIniziale = dt2.Rows[b][0].ToString().Trim();
                                ordinamento = "";
                                if (b < dt2.Rows.Count - 1)
                                {
                                    ordinamento = dt2.Rows[b + 1][0].ToString().Trim();
                                }

                                // Comments whose time lies strictly between this start time and
                                // the next one are printed after this row. Those after the last
                                // row are printed after the loop. Only the first matching comment
                                // is used here, and its values are read by column position 3 and 4.
                                qry = "select * from batteriecommento where anno = " + MainWindow.glo.anno.ToString().Trim() + " and gara = " + MainWindow.glo.gara.ToString().Trim() + " and Giorno = " + (cGiornoODTSequenza.SelectedIndex + 1).ToString() + " and orario > '" + EscapeSqlString(tempoIniziale) + "' ";
                                if (ordinamento != "")
                                {
                                    qry += " and orario < '" + EscapeSqlString(ordinamento) + "'";
                                }
                                DataTable dtComment = MainWindow._controller.EseguiQuery(qry);
                                if (dtComment.Rows.Count > 0 && ordinamento != "")
                                {
                                    riga = MainWindow.glo.anno.ToString().Trim() + "|";
                                    riga += MainWindow.glo.gara.ToString().Trim() + "|";
                                    riga += intestazionecampi;
                                    riga += "C|";
                                    riga += dtComment.Rows[0][3].ToString().Trim() + "|";
                                    riga += dtComment.Rows[0][4].ToString() + "|";

                                    qry = " insert into gestgaredb.stamperiga values (" + idtest.Rows[0][0].ToString().Trim() + " , " + contatore.ToString() + " , '" + EscapeSqlString(riga) + "')";
                                    ok = MainWindow._controller.EseguiQueryGenerica(qry);
                                    contatore = contatore + 1;
                                }
                            }

                        }

                        // ordinamento ends empty after the last row, so this normally takes the
                        // last start time and prints every comment after it. If the day has no
                        // rows, tempoIniziale2 stays empty and every comment of the day is
                        // printed.
                        string tempoIniziale2 = "";
                        if (ordinamento == "")
                        {
                            tempoIniziale2 = dt.Rows[dt.Rows.Count - 1][0].ToString().Trim();
                        }

                        qry = "select * from batteriecommento where anno = " + MainWindow.glo.anno.ToString().Trim() + " and gara = " + MainWindow.glo.gara.ToString().Trim() + " and Giorno = " + (cGiornoODTSequenza.SelectedIndex + 1).ToString() + " and orario > '" + EscapeSqlString(tempoIniziale2) + "' ";
                        DataTable dtComment2 = MainWindow._controller.EseguiQuery(qry);
                        if (dtComment2.Rows.Count > 0)
                        {
                            for (int cc = 0; cc < dtComment2.Rows.Count; cc++)
                            {
                                riga = MainWindow.glo.anno.ToString().Trim() + "|";
                                riga += MainWindow.glo.gara.ToString().Trim() + "|";
                                riga += intestazionecampi;
                                riga += "C|";
                                riga += dtComment2.Rows[cc][3].ToString().Trim() + "|";
                                riga += dtComment2.Rows[cc][4].ToString() + "|";

                                qry = " insert into gestgaredb.stamperiga values (" + idtest.Rows[0][0].ToString().Trim() + " , " + contatore.ToString() + " , '" + EscapeSqlString(riga) + "')";
                                ok = MainWindow._controller.EseguiQueryGenerica(qry);
                                contatore = contatore + 1;
                            }
                        }

                        gg = gg + arrStampeP[ff] * 3;

                        // 6 squadre in verticale
                    }


                    Process process = new Process();
                    string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                    string Logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                    process.StartInfo.FileName = Path;
                    // Unlike the horizontal case, the selected day text is passed in the fourth
                    // field.
                    var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(idtest.Rows[0][0].ToString().Trim() + "|" + (chTimeTable.IsChecked == false ? "odtxcampo" : (!MainWindow.glo.GiochiMediterraneo ? "timetable" : "timetablemed")) + "| " + Logo + "|" + cGiornoODTSequenza.Text + "|" + tipoStampa);
                    process.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
                    process.Start();

                    MessageBox.Show("Elaborazione completata");

                }
            }
        }
        private void bVisualizzaIscrittiServizio_Click(object sender, RoutedEventArgs e)
        {
            // array_campi receives the widths of the selected fields in selection order. This
            // order matches the column order of the query result, so column z is padded to
            // array_campi[z].
            int[] array_campi = new int[cSelezioneCampi.Items.Count];
            string campi = costruisci_select(ref array_campi);
            // The shown Tessera is the previous card number from the registry. The real Tessera is
            // then exposed as "Codice Tiratore".
            string newCampi = campi.Replace(" Tessera", "(select Tessera_Precedente from quariza.tiratoritestata b where b.Tessera = a.Tessera) as 'Tessera' ");
            newCampi = newCampi.Replace("Codice_Tiratore", "Tessera as 'Codice Tiratore'");

            if (newCampi == "")
            {
                MessageBox.Show("Prego selezionare almeno un campo");
            }
            else
            {
                // Removes the trailing ", " left by the last field.
                newCampi = newCampi.Substring(0, newCampi.Length - 2);

                string stringaSql = @"SELECT " + newCampi + @"
             FROM gestgaredb.iscrizioni a where Anno = " + MainWindow.glo.anno + @" and Gara =  " + MainWindow.glo.gara + @"";

                string ordinHelp = _ordinamento2(cOrdinamento2.SelectedIndex);

                if (!String.IsNullOrEmpty(ordinHelp))
                {
                    stringaSql += " ORDER BY " + ordinHelp;
                }
                stringaSql += ";";

                DataTable dt2 = MainWindow._controller.EseguiQuery(stringaSql);
                dgIscrittiServizio.ItemsSource = dt2.DefaultView;
            }
        }

        /// <summary>
        /// The indices follow the item order of cOrdinamento2. No selection or an unknown index
        /// means no ORDER BY.
        /// </summary>
        private string _ordinamento2(int selectedindex)
        {
            // restituisce l'ordinamento in funzione di cosa ha scelto l'utente
            switch (selectedindex)
            {
                case -1:
                    return "";
                case 0:
                    return "Progressivo, Reiscrizione";
                case 1:
                    return "Cognome_Nome";
                case 2:
                    return "Categoria, Qualifica";
                case 3:
                    return "Nazione";
                case 4:
                    return "Squadra";
                case 5:
                    return "GruppoSorteggio";
                case 6:
                    return "MatPom";
                case 7:
                    return "GiornoIsc";
                default:
                    return "";
            }
        }

#if DOPPIONE // stesso metodo compilato in Stampe.StampaStartList.cs
        /// <summary>
        /// Backslashes are doubled first, so the backslashes added before quotes are not doubled
        /// again. A null value becomes an empty string.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }
#endif

        private void cSelezioneCampi_DropDownClosed(object sender, EventArgs e)
        {

        }

        private void cSelezioneCampi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only selected items are added, in list order. Each case adds one select expression
        /// ending in ", ". Pettorale and Posizione take the first battery of day 1 by Serie. Lookup
        /// columns return '' instead of NULL when no match exists.
        /// </summary>
        private string costruisci_select(ref int[] array_campi)
        {
            string campi = "";
            int ii = 0;
            for (int z = 0; z < cSelezioneCampi.Items.Count; z++)
            {
                MyItem item = (MyItem)cSelezioneCampi.Items[z];
                if (item.IsSelected)
                {
                    array_campi[ii] = item.Lunghezza;
                    ii = ii + 1;
                    switch (item.Nome)
                    {
                        case "Progressivo":
                            campi += "Progressivo, ";
                            break;
                        case "Reiscrizione":
                            campi += "Reiscrizione, ";
                            break;
                        case "Cognome_Nome":
                            campi += "Cognome_Nome AS 'Tiratore', ";
                            break;
                        case "Tessera":
                            campi += "Tessera, ";
                            break;
                        case "Codice_Tiratore":
                            campi += "Codice_Tiratore, ";
                            break;
                        case "Data_Nascita":
                            campi += "DATE_FORMAT(Data_Nascita, '%d/%m/%Y') AS 'Data di Nascita', ";
                            break;
                        case "Squadra":
                            campi += "Squadra, ";
                            break;
                        case "Cat_Squadra":
                            campi += "Cat_Squadra AS 'Cat Squadra', ";
                            break;
                        case "Nazione":
                            campi += "Nazione, ";
                            break;
                        case "Categoria":
                            campi += "Categoria, ";
                            break;
                        case "Qualifica":
                            campi += "Qualifica, ";
                            break;
                        case "Importo_Iscrizione":
                            campi += "Importo_Iscrizione AS 'Imp Iscrizione', ";
                            break;
                        case "Fucile":
                            campi += "IF((Select Descrizione from gestgaredb.tabfucili b where a.fucile = b.Codice) IS NULL, '', (Select Descrizione from gestgaredb.tabfucili b where a.fucile = b.Codice)) AS 'Fucile', ";
                            break;
                        case "Cartucce":
                            campi += "IF((Select Descrizione from gestgaredb.tabcartucce b where a.cartucce = b.Codice) IS NULL, '', (Select Descrizione from gestgaredb.tabcartucce b where a.cartucce = b.Codice)) AS 'Cartucce', ";
                            break;
                        case "Calibro":
                            campi += "Calibro, ";
                            break;
                        case "Importo_Servizio_Campo":
                            campi += "Importo_Servizio_Campo AS 'Servizio Campo', ";
                            break;
                        case "Societa":
                            campi += "IF((Select RagioneSociale from quariza.societa b where a.Societa = b.Codice) IS NULL, '', (Select RagioneSociale from quariza.societa b where a.Societa = b.Codice)) AS 'Societa', ";
                            break;
                        case "Pettorale":
                            campi += "(SELECT Pettorale FROM gestgaredb.batterie c, gestgaredb.batterie_posizione b WHERE c.ID = b.IDBatteria AND c.anno = a.anno AND c.gara = a.gara AND Giorno = 1 AND b.Progressivo = a.Progressivo AND b.Reiscrizione = a.Reiscrizione ORDER BY Serie LIMIT 0,1) AS 'Pettorale', ";
                            break;
                        case "Regione":
                            campi += "Codice_Regione_Tessera AS 'Regione', ";
                            break;
                        case "Posizione":
                            campi += "(SELECT Posizione FROM gestgaredb.batterie c, gestgaredb.batterie_posizione b WHERE c.ID = b.IDBatteria AND c.anno = a.anno AND c.gara = a.gara AND Giorno = 1 AND b.Progressivo = a.Progressivo AND b.Reiscrizione = a.Reiscrizione ORDER BY Serie LIMIT 0,1) AS 'Posizione', ";
                            break;
                        case "Sesso":
                            campi += "IF((Select Sesso from quariza.tiratoritestata b WHERE b.Tessera = a.Tessera AND a.Tessera <> '') IS NULL, '', (Select Sesso from quariza.tiratoritestata b WHERE b.Tessera = a.Tessera AND a.Tessera <> '')) AS 'Sesso', ";
                            break;
                        case "GruppoSorteggio":
                            campi += "GruppoSorteggio AS 'Gruppo', ";
                            break;
                        case "MatPom":
                            campi += "MatPom, ";
                            break;
                        case "GiornoIsc":
                            // GiornoIsc is stored zero-based and shown one-based.
                            campi += "(GiornoIsc + 1) AS 'Giorno', ";
                            break;
                    }
                }
            }
            return campi;
        }
        private void bStampaIscrittiServizio_Click(object sender, RoutedEventArgs e)
        {
            int[] array_campi = new int[cSelezioneCampi.Items.Count];
            string campi = costruisci_select(ref array_campi);
            string newCampi = campi.Replace("Tessera, ", "(select Tessera_Precedente from quariza.tiratoritestata b where b.Tessera = a.Tessera) as 'Tessera' , ");
            newCampi = newCampi.Replace("Codice_Tiratore", "Tessera as 'Codice Tiratore'");

            string tipoStampa = MainWindow.glo.tipoStampa;


            if (newCampi == "")
            {
                MessageBox.Show("Prego selezionare almeno un campo");
                return;
            }


            newCampi = newCampi.Substring(0, newCampi.Length - 2);

            string ordinHelp = _ordinamento2(cOrdinamento2.SelectedIndex);

            string stringaSql = @"SELECT " + newCampi + @"
        FROM gestgaredb.iscrizioni a
        WHERE Anno = " + MainWindow.glo.anno + " AND Gara = " + MainWindow.glo.gara + "";

            if (!String.IsNullOrEmpty(ordinHelp))
                stringaSql += " ORDER BY " + ordinHelp;

            stringaSql += ";";

            DataTable dt2 = MainWindow._controller.EseguiQuery(stringaSql);
            dgIscrittiServizio.ItemsSource = dt2.DefaultView;

            // inserimento stampa da fare
            stringaSql = @"insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Iscritti Servizio','iscrittiservizio')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(stringaSql);

            DataTable idtest = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            string riga = "";
            for (int x = 0; x < dt2.Rows.Count; x++)
            {
                // The column header row is written once, with sequence 0. Data rows use x + 1, so
                // they follow it.
                if (x == 0)
                {
                    riga = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                    string a = "";
                    for (int z = 0; z < dt2.Columns.Count; z++)
                    {
                        int lung = array_campi[z];
                        a = dt2.Columns[z].ColumnName;
                        // Every value is padded with spaces or cut to the field width, so the
                        // columns line up in a fixed-width print. A width of 0 gives an empty
                        // column.
                        if (dt2.Columns[z].ColumnName.Length < lung)
                        {
                            for (int aa = dt2.Columns[z].ColumnName.Length; aa < lung; aa++)
                            {
                                a += " ";
                            }
                        }
                        else
                        {
                            a = a.Substring(0, lung);
                        }
                        riga += a + " ";
                    }
                    stringaSql = " insert into gestgaredb.stamperiga values (" + idtest.Rows[0][0].ToString().Trim() + " , " + x.ToString() + " , '" + EscapeSqlString(riga) + "')";
                    ok = MainWindow._controller.EseguiQueryGenerica(stringaSql);

                }




                riga = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                for (int a = 0; a < dt2.Columns.Count; a++)
                {
                    int lung = 0;
                    lung = array_campi[a];
                    string tmp = dt2.Rows[x][a].ToString().Trim();
                    if (tmp.Length < lung)
                    {
                        for (int aa = tmp.Length; aa < lung; aa++)
                        {
                            tmp += " ";
                        }
                    }
                    else
                    {
                        tmp = tmp.Substring(0, lung);
                    }

                    riga += tmp + " ";
                }


                stringaSql = " insert into gestgaredb.stamperiga values (" + idtest.Rows[0][0].ToString().Trim() + " , " + (x + 1).ToString() + " , '" + EscapeSqlString(riga) + "')";
                ok = MainWindow._controller.EseguiQueryGenerica(stringaSql);
            }

            // visualizza stampa report
            Process process = new Process();
            string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string Logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            string tipo = "iscrittiservizio";
            // Index 1 of the print-mode combo selects the horizontal listing report.
            if (cModoStampaIscrittiServizio.SelectedIndex == 1)
            {
                tipo = "iscrittiservizioorizzontale";
            }
            process.StartInfo.FileName = Path;
            // Besides the job id, the layout and the logo, the report also receives the sort
            // clause text.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(idtest.Rows[0][0].ToString().Trim() + "|" + tipo + "|" + Logo + "|" + ordinHelp + "|" + tipoStampa);
            process.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            process.Start();

            MessageBox.Show("Elaborazione completata");

        }

        private void bVisualizzaODT_Click(object sender, RoutedEventArgs e)
        {
            // richiama procedura per visualizzare ODT filtrata per matpom

            if (cOdtMatPom.SelectedIndex < 0)
                cOdtMatPom.SelectedIndex = 0;


            this.Cursor = Cursors.Wait;
            CreaGriglia();

            // The grid has just been rebuilt, so the flag is cleared and the timer is started
            // again.
            if (colorsApplied == true)
            {
                colorsApplied = false;
                timer.Start();
            }

            this.Cursor = Cursors.Arrow;

        }

        public static DataGridCell GetCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            // With row virtualization, the container exists only for rows on screen. The row is
            // scrolled into view and looked up again. It can still be null, and then the presenter
            // search gets null.
            if (row == null)
            {
                dataGrid.UpdateLayout();
                dataGrid.ScrollIntoView(dataGrid.Items[rowIndex]);
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            }
            DataGridCellsPresenter presenter = FindVisualChild_<DataGridCellsPresenter>(row);

            DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            return cell;
        }
        /// <summary>
        /// Depth-first search. Returns the first descendant of type T, or null if there is none.
        /// </summary>
        public static T FindVisualChild_<T>(DependencyObject parent)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T result = child as T;
                if (result != null) return result;

                result = FindVisualChild_<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        private void CreaColoriTimeTable(int serie)
        {
            Color[] colors = GeneraColori(serie);

            IEnumerable<SolidColorBrush> colorBrushes;

            colorBrushes = colors.Select(c => new SolidColorBrush(c));

            Brush[] brushes = colorBrushes.ToArray();
            for (int a = 0; a < dgODTSequenzaNew.Items.Count; a++)
            {
                var rowView = dgODTSequenzaNew.Items[a] as DataRowView;
                if (rowView == null)
                    continue;

                // Rows without a realized container are skipped, so only rows currently generated
                // get colored.
                var row = (DataGridRow)dgODTSequenzaNew.ItemContainerGenerator.ContainerFromIndex(a);
                if (row == null)
                    continue;

                for (int z = 1; z < dgODTSequenzaNew.Columns.Count; z++)
                {
                    if (rowView.Row.ItemArray[z] == null)
                        continue;

                    string cellValue = rowView.Row.ItemArray[z].ToString().Trim();
                    if (String.IsNullOrEmpty(cellValue))
                        continue;

                    // The cell text is expected to look like "x-y.n", where n is a one-based index
                    // into the generated palette. Cells that do not match, or whose index is out
                    // of range, keep their background.
                    string[] tmpColorIndex = cellValue.Split('-');
                    if (tmpColorIndex.Length < 2)
                        continue;

                    string[] indexColore = tmpColorIndex[1].Split('.');
                    if (indexColore.Length < 2)
                        continue;

                    int indice = Convert.ToInt32(indexColore[1]) - 1;
                    if (indice < 0 || indice >= brushes.Length)
                        continue;

                    SetCellBackground(dgODTSequenzaNew, row, z, brushes[indice]);
                }
            }
        }
    }
}
