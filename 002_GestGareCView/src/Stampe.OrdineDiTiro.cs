/*
 * Builds print jobs for the competition and hands them to an external report program. Each print
 * button first inserts a header record into gestgaredb.stampetestata, then reads back the highest
 * id as that header's key. Some buttons also write detail lines into gestgaredb.stamperiga. Each
 * then starts the program whose path gestgarecstampe.ini gives, passing the id and a report kind
 * as one Base64 argument. The same page-behind also finds and styles cells in the odt grid, builds
 * a participation declaration for the selected shooter, and replaces the stored match officials
 * for a field and day.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GestGare25Utility;
using GestGareC_Controller;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System;
using System.Windows.Shapes;
using System.IO;
namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Stampe.xaml
    /// </summary>
    public partial class Stampe : Page
    {
        /// <summary>
        /// Returns the cell at a column index of an already known row container, or null when the
        /// row is null. DataGrid virtualizes rows and cells, so the cell may have no visual
        /// container yet; the method brings it into view before asking the generator for it.
        /// </summary>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            if (row == null) return null;

            var presenter = FindVisualChild__<DataGridCellsPresenter>(row);
            // A row that was never laid out has no cells presenter in its visual tree, so the row
            // and column are scrolled into view to create it before searching again.
            if (presenter == null)
            {
                grid.ScrollIntoView(row, grid.Columns[column]);
                presenter = FindVisualChild__<DataGridCellsPresenter>(row);
            }

            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
            if (cell == null)
            {
                // The cell container may still be missing after scrolling, so UpdateLayout forces
                // a layout pass before the second and last lookup; if that also fails the result
                // is null.
                grid.UpdateLayout();
                grid.ScrollIntoView(row, grid.Columns[column]);
                cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
            }

            return cell;
        }


        /// <summary>
        /// Depth-first search of the visual tree below obj. Each child is tested before its own
        /// children are searched, so the first match in that order is returned. Returns null when
        /// no descendant has type T.
        /// </summary>
        public static T FindVisualChild__<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is T typedChild)
                    return typedChild;

                var result = FindVisualChild__<T>(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Changes only the one cell's Background, leaving the rest of the row as it was; nothing
        /// happens when GetCell cannot produce the cell.
        /// </summary>
        public static void SetCellBackground(DataGrid grid, DataGridRow row, int columnIndex, Brush brush)
        {
            var cell = GetCell(grid, row, columnIndex);
            if (cell != null)
                cell.Background = brush; // colora SOLO questa cella
        }


        /// <summary>
        /// Builds x light colours with evenly spaced hues, or an empty array when x is zero or
        /// negative. For x = 4 the hues are 0, 90, 180 and 270, and the saturations are 0.25, 0.35,
        /// 0.45 and 0.25. Because i stays below x, the hue stays below 360.
        /// </summary>
        public static Color[] GeneraColori(int x)
        {
            if (x <= 0) return Array.Empty<Color>();

            Color[] colors = new Color[x];

            for (int i = 0; i < x; i++)
            {
                double hue = (360.0 / x) * i;       // distribuiti sull’arcobaleno
                // The saturation repeats in a cycle of three steps (0.25, 0.35, 0.45), so
                // neighbouring colours differ a little in strength as well as hue.
                double saturation = 0.25 + (i % 3) * 0.10; // leggera variazione
                double value = 0.95;                      // molto chiaro

                colors[i] = HsvToColor(hue, saturation, value);
            }

            return colors;
        }

        /// <summary>
        /// Converts HSV to RGB, with h in degrees from 0 up to 360 and s and v from 0 to 1. c is
        /// the chroma, x is the second-largest component and m lifts all three channels. For h = 0,
        /// s = 0.25, v = 0.95: c = 0.2375, x = 0 and m = 0.7125, which gives (242, 181, 181).
        /// </summary>
        private static Color HsvToColor(double h, double s, double v)
        {
            double c = v * s;
            double x = c * (1 - Math.Abs((h / 60.0) % 2 - 1));
            double m = v - c;

            double r = 0, g = 0, b = 0;

            // Each 60-degree sector of the hue circle fixes which channel gets c, which gets x and
            // which gets 0. Any h of 300 or more falls into the last branch.
            if (h < 60) { r = c; g = x; b = 0; }
            else if (h < 120) { r = x; g = c; b = 0; }
            else if (h < 180) { r = 0; g = c; b = x; }
            else if (h < 240) { r = 0; g = x; b = c; }
            else if (h < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }

            // The byte casts truncate and do not round, so 0.95 × 255 = 242.25 becomes 242.
            return Color.FromRgb(
                (byte)((r + m) * 255),
                (byte)((g + m) * 255),
                (byte)((b + m) * 255)
            );
        }

        /// <summary>
        /// Prepares text for a single-quoted literal in the SQL strings built below. Null becomes
        /// an empty string. Backslashes are doubled first, so the backslashes added in front of
        /// quotes are not doubled again. For example, a'b\c becomes a\'b\\c.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Colours the odt grid by row position and draws red boxes on header cells. Only rows that
        /// currently have a container are styled, so rows not yet realized keep their default look.
        /// Later loops override earlier ones on rows they share.
        /// </summary>
        private void CreaColori()
        {
            int colore = 0;

            for (int x = 0; x < odt.Items.Count; x++)
            {
                DataRowView riga = (DataRowView)odt.Items[x];
                // ContainerFromIndex returns null for a row without a generated container, which
                // is why every loop checks row before styling it.
                DataGridRow row = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(x);

                if (row != null)
                {
                    // Rows 0 and 2 get light green and rows 1 and 3 are left alone. Row 2 is then
                    // recoloured light yellow by the next loop.
                    switch (x)
                    {
                        case 0:
                        case 2:
                            row.Background = new SolidColorBrush(Colors.LightGreen);
                            break;
                        case 1:
                        case 3:
                            break;
                    }
                }
            }
            // righe AB
            for (int i = 2; i < odt.Items.Count; i += 9)
            {
                // From row 2, every ninth row is treated as an AB row. In each block of nine
                // starting there, the offsets are: 0 for AB, 1 for the positional row, 2 to 7 for
                // the six series rows, and 8 left uncoloured by these loops.
                DataRowView riga = (DataRowView)odt.Items[i];
                DataGridRow row = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(i);

                if (row != null) row.Background = new SolidColorBrush(Colors.LightYellow);
            }


            // righe TIROPOSIZIONALE
            for (int i = 3; i < odt.Items.Count; i += 9)
            {
                // Rows 3, 12, 21 and so on get a sea-green background with white text.
                DataRowView riga = (DataRowView)odt.Items[i];
                DataGridRow row = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(i);

                if (row != null)
                {
                    row.Background = new SolidColorBrush(Colors.LightSeaGreen);
                    row.Foreground = new SolidColorBrush(Colors.White);
                }
            }

            // righe serie
            for (int x = 4; x < odt.Items.Count; x += 9)
            {
                // Six consecutive rows starting at 4, 13, 22 and so on get light blue with black
                // text, for example rows 4 to 9.
                for (int i = x; i < x + 6; i++)
                {
                    DataRowView riga = (DataRowView)odt.Items[i];
                    DataGridRow row = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null)
                    {
                        row.Background = new SolidColorBrush(Colors.LightBlue);
                        row.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }
            }

            // Here the loop variable named row walks column indices 1, 6, 11 and so on, one for
            // each five-column group. Cells 0 to 2 of that group in the first row get borders that
            // join into one red box: the left cell has no right edge, the middle cell has no side
            // edges, and the right cell has no left edge.
            for (int row = 1; (row <= odt.Columns.Count - 1); row += 5)
            {
                for (int col = 0; col <= 3; col++)
                {
                    var cell = GetCell(odt, 0, row + col);

                    // col 3 has no case, so the fourth cell of each group is left unchanged.
                    switch (col)
                    {
                        case 0:
                            if (cell != null)
                            {
                                cell.BorderBrush = Brushes.Red;
                                cell.BorderThickness = new Thickness(2, 2, 0, 2);
                            }
                            break;
                        case 1:
                            if (cell != null)
                            {
                                cell.BorderBrush = Brushes.Red;
                                cell.BorderThickness = new Thickness(0, 2, 0, 2);
                            }
                            break;
                        case 2:
                            if (cell != null)
                            {
                                cell.BorderBrush = Brushes.Red;
                                cell.BorderThickness = new Thickness(0, 2, 2, 2);
                            }
                            break;
                    }

                }
            }

        }

        /// <summary>
        /// Builds the order-of-fire print. It writes one header, then pages of pipe-separated lines
        /// read from the odt grid, and starts the report program. The grid is read as groups of
        /// five columns and as blocks of nine rows starting at row 2. Any exception outside the
        /// per-line try, for example a missing ini value or a failed header lookup, is shown in a
        /// message box.
        /// </summary>
        private void bStampaODT_Click(object sender, RoutedEventArgs e)
        {
            #region calcolo parametri passaggio       
            try
            {
                string tipoStampa = MainWindow.glo.tipoStampa;
                // The header must be inserted before the select on the next line. That select
                // takes the highest id as this header's key, and every stamperiga line and the
                // process argument use that key. TipoFunzione is fixed here; the layout actually
                // printed is chosen by the report kind in the argument.
                string sqlInsert = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Iscritti Servizio','odtorizzontale')";
                bool b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
                DataTable temp = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                // Each group of five columns is one shooting group, so this is the number of
                // groups; any columns left over after whole groups are not counted.
                int colonne = odt.Columns.Count / 5;
                // Selection index 0 or less fits 4 groups on a page, and any other selection fits
                // 6. For example, 13 groups at 4 per page give 3.25, which the rounding below
                // turns into 4 pages. With no groups, pagine stays 0 and no lines are written.
                double pagine = (double)colonne / (cbModoStampaODT.SelectedIndex <= 0 ? 4 : 6);
                if (pagine < 1 && colonne != 0)
                {
                    pagine = 1;
                }
                // Convert.ToInt32 rounds to nearest, so a fractional count is raised to the next
                // whole number before the conversion below. For example, 3.25 is not equal to 3,
                // so it becomes 4, and the conversion gives 4 pages.
                if (!(Convert.ToInt32(pagine) == pagine)) pagine = Math.Floor(pagine) + 1;
                pagine = Convert.ToInt32(pagine);
                int progr = 0;
                int pagineTemp = 0;
                // pagineTemp carries the starting column from one page to the next. The line
                // counter t starts again at 0 on every page.
                for (int pag = 0; pag < pagine; pag++)
                {
                    int t = 0;
                    string staffetteSquadre = "";
                    int startpage = pagineTemp;
                    // endpage is the column after the page's last group. For example, with
                    // startpage 20 and 4 groups per page, the page covers columns 20, 25, 30 and
                    // 35.
                    int endpage = startpage + (cbModoStampaODT.SelectedIndex <= 0 ? 4 : 6) * 5;
                    int lastscol = 0;
                    // Collects, for each group on the page, the second space-separated word of its
                    // first-row header, each followed by '-'. Two groups whose words are 1 and 2
                    // give "1-2-". This string is repeated in every line of the page.
                    for (int i = startpage; i < odt.Columns.Count && i < endpage; i += 5)
                    {
                        DataRowView row = (DataRowView)odt.Items[0];
                        string nomegruppo = row.Row.ItemArray[i + 1].ToString().Trim();
                        string nomegruppotemp = nomegruppo.Split(new char[] { ' ' })[1];
                        staffetteSquadre = staffetteSquadre + nomegruppotemp + "-";
                        lastscol = i;
                    }
                    int stampaEquipChart = 0;
                    // Each block of nine rows starts at x = 2, 11, 20 and so on. Row x holds the
                    // squad codes, and row x + 1 holds the qualification codes.
                    for (int x = 2; x < odt.Items.Count; x += 9)
                    {
                        int y = x;
                        // y takes up to seven values from x, and the shooter row read for each is
                        // y + 2, so x = 2 reads rows 4 to 10. The second bound stops y + 2 from
                        // running past the last row of the grid.
                        while (y < x + 2 + 5 && y < odt.Items.Count - 2)
                        {
                            try
                            {
                                // ss is the data line for one grid row. ss2 starts from the same
                                // prefix and becomes the timetable line, which is written only for
                                // the first row of a block.
                                string ss = "";
                                string ss2 = "";
                                ss = ss + MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                                DataRowView rowtemp = (DataRowView)odt.Items[y + 2];
                                DataRowView rowqual = (DataRowView)odt.Items[x + 1];
                                ss = ss + staffetteSquadre + "|";
                                ss2 = ss; //per filtrare la condizione di equiption chart
                                stampaEquipChart++;
                                Console.WriteLine("I = " + stampaEquipChart.ToString());
                                if (stampaEquipChart == 21)
                                {
                                    Console.WriteLine("Passo da qui");
                                }

                                int i2 = progr + 1; //sono il numero di riga per il timetable
                                // In mode 0 every line is written. In mode 1 the line numbers that
                                // are multiples of 24 are skipped: with progr 23, i2 is 24, so
                                // only progr moves on, to 24, and nothing is written. Any other
                                // mode only advances progr.
                                if (cbModoStampaODT.SelectedIndex <= 0 || (i2 % 24 != 0 && cbModoStampaODT.SelectedIndex == 1))
                                {
                                    for (int i = startpage; i < odt.Columns.Count && i < endpage; i += 5)
                                    {
                                        DataRowView row = (DataRowView)odt.Items[0];
                                        string nomegruppo = row.Row.ItemArray[i + 1].ToString().Trim();
                                        string nomegruppotemp = nomegruppo.Split(new char[] { ' ' })[1];

                                        DataRowView rowsq = (DataRowView)odt.Items[x]; //Squadre
                                        string codsq = rowsq.Row.ItemArray[i + 1].ToString().Trim();
                                        string sq_cod_temp = "";
                                        // The squad code is the third space-separated word of the
                                        // squad row's cell. An empty cell leaves it empty.
                                        if (codsq.Trim() != "") sq_cod_temp = codsq.Split(new char[] { ' ' })[2];
                                        string nome = rowtemp.Row.ItemArray[i + 1].ToString().Trim();
                                        string qua = rowtemp.Row.ItemArray[i + 2].ToString().Trim();
                                        // The two code columns are joined with '-' for
                                        // GiochiMediterraneo and run together otherwise. When both
                                        // are empty the Mediterranean form is a lone "-", which
                                        // the next line clears.
                                        string codnomsq = MainWindow.glo.GiochiMediterraneo ? rowtemp.Row.ItemArray[i + 3].ToString().Trim() + "-" + rowtemp.Row.ItemArray[i + 4].ToString().Trim() : rowtemp.Row.ItemArray[i + 3].ToString().Trim() + rowtemp.Row.ItemArray[i + 4].ToString().Trim();
                                        if (codnomsq.Trim() == "-") codnomsq = "";
                                        string codnomsqqual = "";
                                        // The qualification code keeps only the part after the
                                        // first '.' of the value in the x + 1 row.
                                        if (rowqual.Row.ItemArray[i + 3].ToString().Trim() != "") codnomsqqual = rowqual.Row.ItemArray[i + 3].ToString().Trim().Split(new char[] { '.' })[1];
                                        if (y == x) //muovimi se sono nella riga squadre
                                        {
                                            // In the first row of the block, each group adds its
                                            // squad label and its qualification label to the
                                            // timetable line. The wording changes with
                                            // GiochiMediterraneo: "Squadra" and "S." otherwise,
                                            // "Squad" and "R." in that mode.
                                            ss2 = ss2 + "||" + (sq_cod_temp != "" ? (!MainWindow.glo.GiochiMediterraneo ? "Squadra " : "Squad ") : "") + sq_cod_temp + " |" + (codnomsqqual != "" ? (!MainWindow.glo.GiochiMediterraneo ? "S." : "R.") : "") + codnomsqqual + "||";
                                        }
                                        // Each group adds exactly five fields, so every data line
                                        // on a page has the same column layout for the report.
                                        ss = ss + sq_cod_temp + "|" + nome + "|" + qua + "|" + codnomsq + "|" + codnomsqqual + "|";
                                    } //chiusura for di I
                                    progr++;
                                    if (progr == 125)
                                    {
                                        Console.Write("passo da qui");
                                    }
                                    t++;
                                    // Line numbers are taken in order. If the first row of a block
                                    // arrives with progr 0, progr becomes 1, the timetable line is
                                    // written as 1, progr becomes 2, and the data line is written
                                    // as 2. The next row's data line is then 3.
                                    if (y == x) //se e' la riga delle squadre creo la riga del timetable
                                    {
                                        sqlInsert = " insert into gestgaredb.stamperiga values (" + temp.Rows[0][0].ToString().Trim() + " , " + progr.ToString() + " , '" + EscapeSqlText(ss2) + "')";
                                        b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
                                        progr++;
                                    }
                                    sqlInsert = " insert into gestgaredb.stamperiga values (" + temp.Rows[0][0].ToString().Trim() + " , " + progr.ToString() + " , '" + EscapeSqlText(ss) + "')";
                                    b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
                                }
                                else
                                {
                                    progr++;
                                }
                                // A page holds 35 counted lines in mode 0 or less and 20
                                // otherwise. Timetable lines and filler lines are not counted in
                                // t.
                                int nRighe = cbModoStampaODT.SelectedIndex <= 0 ? 35 : 20;
                                if (t >= nRighe)
                                {
                                    if (cbModoStampaODT.SelectedIndex <= 0)
                                    {
                                        // In mode 0 or less, each full page is followed by four
                                        // filler lines. Each one has the page prefix and then five
                                        // empty fields for each group step, and each takes its own
                                        // line number.
                                        for (int q = 0; q < 4; q++)
                                        {
                                            string g = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                                            g = g + staffetteSquadre + "|";
                                            for (int i = pag * 5; i < odt.Columns.Count && i < pag * 5 + (cbModoStampaODT.SelectedIndex <= 0 ? 4 : 6) * 5; i += 5)
                                            {
                                                g += "|||||";
                                            }
                                            sqlInsert = " insert into gestgaredb.stamperiga values (" + temp.Rows[0][0].ToString().Trim() + " , " + progr.ToString() + " , '" + EscapeSqlText(g) + "')";
                                            b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
                                            progr++;
                                        }
                                    }
                                    t = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while building one grid row is written to the console,
                                // and y still advances, so the rest of the page goes on. A line
                                // whose insert had not yet run is then missing from stamperiga.
                                Console.WriteLine(ex.Message);
                            };
                            y++;
                        }

                    }

                    // The next page begins at the group after the last one read on this page, for
                    // example column 40 after a page ending at column 35.
                    pagineTemp = lastscol;
                    pagineTemp += 5;
                }

                Process p = new Process();
                // The report program and its logo both come from the Generale section of
                // gestgarecstampe.ini.
                string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = Path;
                // The argument fields are: header id, report kind, logo with a leading space, an
                // empty field, tipoStampa, and the chosen day. Mode 0 or less picks the vertical
                // kind, or its Mediterranean variant; any other mode picks the horizontal kind.
                byte[] b2 = System.Text.Encoding.UTF8.GetBytes(temp.Rows[0][0].ToString().Trim() + "|" + (cbModoStampaODT.SelectedIndex <= 0 ? (!MainWindow.glo.GiochiMediterraneo ? "odtverticale" : "odtverticalemed") : "odtorizzontale") + "| " + cLogo + "||" + tipoStampa + "|" + cGiornoODT.Text);
                // Base64 has no spaces or quotes, so the whole pipe-separated text reaches the
                // program as a single command-line argument.
                p.StartInfo.Arguments = Convert.ToBase64String(b2);
                p.Start();
                MessageBox.Show("Elaborazione completata");
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }

            #endregion
        }

        /// <summary>
        /// Prints a blank score sheet. It writes only a header, with no detail lines, and the sheet
        /// type depends on the combo box text.
        /// </summary>
        private void bStampaStatinoInBianco_Click(object sender, RoutedEventArgs e)
        {
            #region calcolo parametri passaggio
            string tipoStampa = MainWindow.glo.tipoStampa;
            string tipostatino = "";
            // Fossa, Trap Americano, PC and SP all map to the same fossa sheet. Text that matches
            // no case leaves tipostatino empty, and that empty value still goes into the header
            // and the argument.
            switch (cbTipoStatino.Text)
            {
                case "Statino Fossa":
                case "Statino Trap Americano":
                    tipostatino = "statinofossa";
                    break;
                case "Statino Skeet":
                    tipostatino = "statinoskeet";
                    break;
                case "Statino PC":
                    tipostatino = "statinofossa";
                    break;
                case "Statino SP":
                    tipostatino = "statinofossa";
                    break;
                case "Statino Fidasc":
                    tipostatino = "statinofidasc";
                    break;
                case "Statino ISSF Fossa":
                    tipostatino = "statinoissffossa";
                    break;
                case "Statino ISSF Skeet":
                    tipostatino = "statinoissfskeet";
                    break;
                case "Statino ISSF a 8 Fossa":
                    tipostatino = "statinoissffossa26";
                    break;
                case "Statino ISSF a 8 Skeet":
                    tipostatino = "statinoissfskeet26";
                    break;
            }
            #endregion

            string sqlInsert = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Iscritti Servizio','" + tipostatino + "')";
            bool b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
            DataTable temp = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");


            Process p = new Process();

            string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = Path;
            // Here tipoStampa is the fifth pipe-separated field, after an empty fourth field.
            byte[] b2 = System.Text.Encoding.UTF8.GetBytes(temp.Rows[0][0].ToString().Trim() + "|" + tipostatino + "| " + cLogo + "||" + tipoStampa);
            p.StartInfo.Arguments = Convert.ToBase64String(b2);
            p.Start();

            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Prints the ISSF final results for the event selected in cbStampaStatinoISSF. If nothing
        /// is selected, the method returns before anything is written.
        /// </summary>
        private void bStampaStatinoISSF_Click(object sender, RoutedEventArgs e)
        {
            #region calcolo parametri passaggio
            string tipoStampa = MainWindow.glo.tipoStampa;
            if (cbStampaStatinoISSF.SelectedIndex < 0) return;
            // The event code is the text before the first '-' of the selected entry. It becomes
            // part of the header description, as year-competition-code.
            string codice = cbStampaStatinoISSF.Text.Split(new char[1] { '-' })[0].ToString().Trim();
            #endregion

            string sqlInsert = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values ('" + MainWindow.glo.anno.ToString().Trim() + "-" + MainWindow.glo.gara.ToString().Trim() + "-" + EscapeSqlText(codice) + "','finalresults')";
            bool b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
            DataTable temp = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");


            Process p = new Process();

            string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = Path;
            byte[] b2 = System.Text.Encoding.UTF8.GetBytes(temp.Rows[0][0].ToString().Trim() + "|finalresults| " + cLogo + "||" + tipoStampa);
            p.StartInfo.Arguments = Convert.ToBase64String(b2);
            p.Start();

            MessageBox.Show("Elaborazione completata");
        }

        private void cbTipoStatino_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Prints the team summary. The header description is year-competition, and no detail lines
        /// are written.
        /// </summary>
        private void bStampaRiepilogoSquadre_Click(object sender, RoutedEventArgs e)
        {
            #region calcolo parametri passaggio
            string tipoStampa = MainWindow.glo.tipoStampa;
            #endregion

            string sqlInsert = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values ('" + MainWindow.glo.anno.ToString().Trim() + "-" + MainWindow.glo.gara.ToString().Trim() + "','riepilogosquadre')";
            bool b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
            DataTable temp = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");

            Process p = new Process();
            string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = Path;
            // The three pipes put tipoStampa in the sixth field, one position later than in the
            // ODT and blank score sheet arguments.
            byte[] b2 = System.Text.Encoding.UTF8.GetBytes(temp.Rows[0][0].ToString().Trim() + "|riepilogosquadre| " + cLogo + "|||" + tipoStampa);
            p.StartInfo.Arguments = Convert.ToBase64String(b2);
            p.Start();

            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Prints the shooters of each team, following the same header and argument pattern as the
        /// team summary, with tipoStampa in the sixth field.
        /// </summary>
        private void bStampaTiratoriSquadra_Click(object sender, RoutedEventArgs e)
        {
            #region calcolo parametri passaggio
            string tipoStampa = MainWindow.glo.tipoStampa;
            #endregion

            string sqlInsert = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values ('" + MainWindow.glo.anno.ToString().Trim() + "-" + MainWindow.glo.gara.ToString().Trim() + "','riepilogotiratorisquadra')";
            bool b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
            DataTable temp = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            Process p = new Process();

            string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = Path;
            byte[] b2 = System.Text.Encoding.UTF8.GetBytes(temp.Rows[0][0].ToString().Trim() + "|riepilogotiratorisquadra| " + cLogo + "|||" + tipoStampa);
            p.StartInfo.Arguments = Convert.ToBase64String(b2);
            p.Start();

            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Fills the shooter's details and the participation declaration from the selected entry.
        /// The entry text is read as "progressivo reiscrizione - name": the part before the first
        /// '-' is split on spaces, and its first two words are the two numbers.
        /// </summary>
        private void cbTiratori_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTiratori.SelectedIndex < 0) return;
            String[] cNomi = cbTiratori.Items[cbTiratori.SelectedIndex].ToString().Trim().Split(new char[] { '-' });
            String[] cProgr_Reiscr = cNomi[0].Split(new char[] { ' ' });
            string cProgr = cProgr_Reiscr[0];
            string cReiscr = cProgr_Reiscr[1];
            // Both parts must parse as integers before they are placed unquoted in the SQL below;
            // otherwise the method returns and nothing on screen changes.
            if (!long.TryParse(cProgr, out _) || !long.TryParse(cReiscr, out _)) return;
            string g = "select * from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Progressivo = " + cProgr + " and Reiscrizione = " + cReiscr;
            DataTable d = MainWindow._controller.EseguiQuery(g);
            if (d == null) return;
            if (d.Rows.Count == 0) return;
            string c_Fo = ""; string c_Ca = "";
            // Rifle and cartridge codes are turned into display text through the lookup tables. An
            // empty code, or a code not found in the table, leaves the text empty.
            if (d.Rows[0]["Fucile"].ToString().Trim() != "")
            {
                g = "select * from tabfucili where Codice = '" + EscapeSqlText(d.Rows[0]["Fucile"].ToString().Trim()) + "'";
                DataTable dfu = MainWindow._controller.EseguiQuery(g);
                if (dfu.Rows.Count > 0)
                {
                    // The description is read from the table's second column by position, not by
                    // name.
                    c_Fo = dfu.Rows[0][1].ToString().Trim();
                }
            }
            if (d.Rows[0]["Cartucce"].ToString().Trim() != "")
            {
                g = "select * from tabcartucce where Codice = '" + EscapeSqlText(d.Rows[0]["Cartucce"].ToString().Trim()) + "'";
                DataTable dfu = MainWindow._controller.EseguiQuery(g);
                if (dfu.Rows.Count > 0)
                {
                    c_Ca = dfu.Rows[0][1].ToString().Trim();
                }
            }
            tCognome_Nome.Text = d.Rows[0]["Cognome_Nome"].ToString().Trim();
            tTessera.Text = d.Rows[0]["Tessera"].ToString().Trim();
            tCategoria.Text = d.Rows[0]["Categoria"].ToString().Trim();
            tQualifica.Text = d.Rows[0]["Qualifica"].ToString().Trim();
            // The bib number is taken from the first series of this competition. If there is no
            // entry, the method returns after filling the personal fields, so the bib and the
            // declaration keep their previous text.
            g = "select Pettorale from gestgaredb.batterie_posizione where IdBatteria in  (Select ID from gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Serie = '1') and Progressivo = " + cProgr + " and Reiscrizione = " + cReiscr;
            DataTable dBatt_Pos = MainWindow._controller.EseguiQuery(g);
            if (dBatt_Pos == null) return;
            if (dBatt_Pos.Rows.Count == 0) return;
            tPettorale.Text = dBatt_Pos.Rows[0][0].ToString().Trim();
            g = "select * from gestgaredb.gruppi where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Gruppo";
            DataTable dGruppi = MainWindow._controller.EseguiQuery(g);
            if (dGruppi == null) return;
            if (dGruppi.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("Non trovati risultati inerenti il tiratore");
            }
            else
            {
                DataTable dEven = new DataTable("Eventi");
                DataTable dIndiv = new DataTable("Individual");
                DataTable dTeam = new DataTable("Team");
                DataTable dFinal = new DataTable("Final");
                DataTable database = new DataTable("Database");
                DataTable CampPrinc = new DataTable("CampionatoPrincipale");
                // LeggiGara fills the event tables by reference. Only dEven is used below, and its
                // first row is read for the target counts and the event name.
                bool crisposta = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref dEven, ref dIndiv, ref dTeam, ref dFinal, ref database, ref CampPrinc);
                if (!crisposta)
                {
                    System.Windows.MessageBox.Show("La gara non esiste in archivio");
                }
                else
                {
                    // The number of series is the individual targets divided by the targets per
                    // series; for example, 125 / 25 gives 5. If the first value is not a number,
                    // d_Serie stays 0 without a message. If the second is zero or not a number, a
                    // message is shown and d_Serie also stays 0.
                    bool isnum = decimal.TryParse(dEven.Rows[0]["Piattelli_Ind"].ToString().Trim(), out decimal d_Piatt);
                    decimal d_Serie = 0;
                    if (isnum)
                    {
                        isnum = decimal.TryParse(dEven.Rows[0]["PiattelliSerie"].ToString().Trim(), out decimal d_SerieTemp);
                        if (isnum && d_SerieTemp != 0)
                        {
                            d_Serie = d_Piatt / d_SerieTemp;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Indicare la specialità!");
                        }
                    }
                    string cClassif = "";
                    string cPosition = "";
                    isnum = false;
                    // Each group's ranking is requested in Gruppo order, using series "1" and the
                    // series count. The search stops at the first group whose ranking contains
                    // this shooter. isnum is reused here as the found flag.
                    for (int index = 0; index < dGruppi.Rows.Count; index++)
                    {
                        d = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(dGruppi.Rows[index]["Gruppo"].ToString().Trim()), "1", ((int)d_Serie).ToString().Trim());
                        for (int index1 = 0; index1 < d.Rows.Count; index1++)
                        {
                            if (d.Rows[index1]["Progressivo"].ToString().Trim() == cProgr && d.Rows[index1]["Reiscrizione"].ToString().Trim() == cReiscr)
                            {
                                isnum = true;
                                cClassif = dGruppi.Rows[index]["Descrizione"].ToString().Trim();
                                // The position is the 1-based index of the shooter's row in the
                                // ranking, so the third row gives position 3. If no group contains
                                // the shooter, position and classification stay empty in the text.
                                cPosition = (index1 + 1).ToString().Trim();
                                break;
                            }
                        }
                        if (isnum)
                        {
                            break;
                        }
                    }

                    // The declaration combines the name, card number, event name, specialty label,
                    // club name, rifle, cartridges and ranking. The "\n" sequences break it into
                    // lines.
                    tDichiarazione.Text = "Si attesta che " + tCognome_Nome.Text + " - Tessera Fitav - " + tTessera.Text +
                    " \n \n ha partecipato alla gara " + dEven.Rows[0]["Denominazione1"].ToString().Trim() + " " + lSpecialita.Content +
                    " \n svoltasi a " + MainWindow.glo.nomeSocieta +
                    " \n sparando con Fucile: " + c_Fo + ", Cartucce: " + c_Ca +
                    " \n classificandosi al " + cPosition + " posto nella classifica " + cClassif;
                }
            }
        }

        /// <summary>
        /// Prints the participation declaration. The whole text of tDichiarazione, which
        /// cbTiratori_SelectionChanged fills, is stored as a single stamperiga line numbered 0
        /// under a new header.
        /// </summary>
        private void bStampaDichiarazionePartecipazione_Click(object sender, RoutedEventArgs e)
        {
            #region calcolo parametri passaggio
            string tipoStampa = MainWindow.glo.tipoStampa;
            #endregion

            string sqlInsert = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('STAMPA ISCRITTI','dichiarazione')";
            bool b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);
            DataTable temp = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            sqlInsert = "insert into gestgaredb.stamperiga values (" + temp.Rows[0][0].ToString().Trim() + " , 0, '" + EscapeSqlText(tDichiarazione.Text) + "')";
            b = MainWindow._controller.EseguiQueryGenerica(sqlInsert);

            Process p = new Process();
            string Path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = Path;
            // Unlike the other arguments, the logo here has no leading space, and tipoStampa is
            // the sixth field.
            byte[] b2 = System.Text.Encoding.UTF8.GetBytes(temp.Rows[0][0].ToString().Trim() + "|dichiarazione|" + cLogo + "|||" + tipoStampa);
            p.StartInfo.Arguments = Convert.ToBase64String(b2);
            p.Start();

            MessageBox.Show("Elaborazione completata");
        }

        private void cGiornoODT_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Copies the "all fields" checkbox state to the IsSelected flag of every item in
        /// dgCampiStatino.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in dgCampiStatino.Items)
            {
                Item row = item as Item;
                row.IsSelected = cbTuttiICampi.IsChecked.Value;
            }
        }

        /// <summary>
        /// When a double-click lands on a grid cell, the method walks up the visual tree from the
        /// element under the mouse to find the cell, its row and its grid. The cell's column index
        /// is then used to read the matching value of the row's data.
        /// </summary>
        private void odt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Get the Cell and DataGrid for that cell from the Sender
            IInputElement a = e.MouseDevice.DirectlyOver;
            FrameworkElement e1 = a as FrameworkElement;
            if (e1 != null)
            {
                DataGridCell dataGridCell = FindVisualParent<DataGridCell>(e1);

                if (dataGridCell != null)
                {
                    DataGrid dataGrid = FindVisualParent<DataGrid>(dataGridCell);
                    DataGridRow dataGridRow = FindVisualParent<DataGridRow>(dataGridCell);

                    if (dataGrid != null && dataGridRow != null)
                    {
                        // Grab the DataRow from the underlying row data
                        var row = dataGridRow.Item as DataRowView;
                        if (row != null)
                        {
                            // Grab the index of the column that the cell resides in
                            var columnIndex = dataGrid.Columns.IndexOf(dataGridCell.Column);

                            // Finally, extract the value from the indexed column of the row
                            var value = (row.Row.ItemArray[columnIndex] ?? string.Empty).ToString();
                            // Only values longer than three characters that begin with "Sq " are
                            // handled. For a value such as "Sq 12", the second word, 12, is passed
                            // as both the first and the second argument of estrai_statino_squadra,
                            // together with "TUTTE".
                            if (value.Length > 3)
                            {
                                if (value.StartsWith("Sq "))
                                {
                                    string cod = value.Split(new char[] { ' ' })[1].Trim();
                                    estrai_statino_squadra(cod, cod, "TUTTE");

                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the four officials stored for the chosen field and day. A field and a day must
        /// both be selected first, or a message is shown and nothing is written.
        /// </summary>
        private void bSalvaUfficialiGara_Click(object sender, RoutedEventArgs e)
        {
            if (cCampoUfficiali.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show("Selezionare il campo");
                return;
            }
            if (cGiornoUfficiali.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show("Selezionare il giorno");
                return;
            }
            // The day key is the text before the first '-' of the selected day entry.
            string giorno = cGiornoUfficiali.Text.Split(new char[] { '-' })[0].ToString().Trim();
            // The delete runs before the inserts, so saving the same field and day again replaces
            // the earlier four rows and does not add to them.
            string q = " delete from gestgaredb.ufficialigara where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and\r\n                Giorno = '" + EscapeSqlText(giorno) + "' and Campo = '" + EscapeSqlText(cCampoUfficiali.Text) + "'";
            MainWindow._controller.EseguiQueryGenerica(q);
            // The officials are stored as positions 1 to 4, one row per text box, and an empty
            // text box still produces a row with an empty name.
            q = "insert into gestgaredb.ufficialigara values (" + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , '" + EscapeSqlText(giorno) + "' , 1,'" + EscapeSqlText(cCampoUfficiali.Text) + "' , '" + EscapeSqlText(tUfficiale1.Text) + "')";
            MainWindow._controller.EseguiQueryGenerica(q);
            q = "insert into gestgaredb.ufficialigara values (" + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , '" + EscapeSqlText(giorno) + "' , 2,'" + EscapeSqlText(cCampoUfficiali.Text) + "' , '" + EscapeSqlText(tUfficiale2.Text) + "')";
            MainWindow._controller.EseguiQueryGenerica(q);
            q = "insert into gestgaredb.ufficialigara values (" + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , '" + EscapeSqlText(giorno) + "' , 3,'" + EscapeSqlText(cCampoUfficiali.Text) + "' , '" + EscapeSqlText(tUfficiale3.Text) + "')";
            MainWindow._controller.EseguiQueryGenerica(q);
            q = "insert into gestgaredb.ufficialigara values (" + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , '" + EscapeSqlText(giorno) + "' , 4,'" + EscapeSqlText(cCampoUfficiali.Text) + "' , '" + EscapeSqlText(tUfficiale4.Text) + "')";
            MainWindow._controller.EseguiQueryGenerica(q);
            System.Windows.MessageBox.Show("Dati salvati");
        }
    }
}
