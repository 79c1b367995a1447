/*
 * Runs the main window's startup sequence. It prepares local folders and the Italian culture,
 * labels the UI from resources, checks an FTP server for a newer executable and restarts into it,
 * reads the company settings row, builds the tree and starts background work. It then validates
 * the licence against encrypted keys stored locally and rows in a remote database, and records
 * each opening remotely. The licence step depends on glo.codiceSocieta having been loaded from the
 * settings table first. The tree helpers at the end append TreeViewItems whose Tag carries a
 * string, and sql_escape prepares values that are concatenated into SQL text.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace GestGareC_View
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// It is async void because it awaits the HTTP call near the end. Anything thrown inside
        /// the big try block is caught and ignored, so a failed remote step leaves the window open
        /// with whatever lic flags were set up to that point.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists("C:/GestGare25/PDF"))
                Directory.CreateDirectory("C:/GestGare25/PDF");

            // The log folder is named with the current date as yyyyMMdd, so a new folder appears
            // on the first start of each day.
            if (!Directory.Exists("C:/GestGare25/LogEP/" + DateTime.Now.ToString("yyyyMMdd") + "/"))
                Directory.CreateDirectory("C:/GestGare25/LogEP/" + DateTime.Now.ToString("yyyyMMdd") + "/");

            var cultura = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = cultura;
            Thread.CurrentThread.CurrentCulture = cultura;
            // Changing the pattern after the assignments still takes effect, because both thread
            // cultures hold this same writable CultureInfo instance.
            cultura.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            
            // The labels are read after the UI culture is set, so resource lookups resolve against
            // the Italian resources.
            menuGare.Header = GestGareC_View.Resources.Resource.Gare;
            bEsci.Content = GestGareC_View.Resources.Resource.Esci;
            pieGara.Content = GestGareC_View.Resources.Resource.GARA_M;
            lGIORNO.Content = GestGareC_View.Resources.Resource.GIORNO_M;
            lCAMPI.Content = GestGareC_View.Resources.Resource.CAMPI_;
            lISCRITTI.Content = GestGareC_View.Resources.Resource.ISCRITTI_;
            lCentralina.Content = GestGareC_View.Resources.Resource.Centralina_;
            pieCentralina.Content = GestGareC_View.Resources.Resource.Nessuna;
            lCollegamentoInternet.Content = GestGareC_View.Resources.Resource.Collegamento_Internet_;
            lDiagnosticaerrori.Content = GestGareC_View.Resources.Resource.Diagnostica_errori;

            // These are the default module flags before any licence check: every module except iol
            // is on. They stay this way unless the activated-licence branch further down resets
            // them.
            lic.gg = true;
            lic.gp = true;
            lic.live = true;
            lic.vc = true;
            lic.iol = false;

            // The update check runs first. If it applies an update, the process exits and nothing
            // below executes.
            _controlla_aggiornamento();

            // This writes the first 100 entries of both arrays, so they must hold at least 100
            // elements.
            for (int i = 0; i < 100; i++)
            {
                multipull.contatoriTempo[i] = DateTime.Now;
                multipull.contatoriTempoPrecedente[i] = DateTime.Now;
            }

            string sql = "Select * from gestgaredb.impostazioni";
            DataTable t1 = _controller.EseguiQuery(sql);
            // When the settings table is empty, the glo fields keep their previous values, and
            // codiceSocieta then decides which licence branch runs.
            if (t1.Rows.Count == 0)
            {
            }
            else
            {
                glo.codiceSocieta = t1.Rows[0]["Codice_Societa"].ToString().Trim();
                glo.nomeSocieta = t1.Rows[0]["Nome1"].ToString().Trim();
                // The TryParse results are not checked. On unparsable text the out fields receive
                // 0.
                bool xBool = int.TryParse(t1.Rows[0]["IscrStatino"].ToString(), out glo.iscrStatino);
                xBool = int.TryParse(t1.Rows[0]["AbilStaRicevute"].ToString().Trim(), out glo.abilStaRicevute);
                glo.tipoStaRicevute = t1.Rows[0]["TipoStaRicevute"].ToString().Trim();

                glo.GiochiMediterraneo = false;
                // The flag is true only when the column text, trimmed, is exactly "1". Any other
                // value, including an empty one, gives false.
                bool bGiochiMediterraneo = t1.Rows[0]["StampeGiochi"].ToString().Trim() == "1";
                glo.GiochiMediterraneo = bGiochiMediterraneo;
            }
            
            _01_crea_albero();

            // This call is not awaited, so startup continues while it runs.
            AvvioInBackground();

            // This placeholder is replaced only when an active remote licence header is found for
            // the stored activation key.
            lLicenza.Content = "Licenza da Attivare";
            

            try
            {
                // "XX00" is treated as an unset company code. In that case the licence logic is
                // skipped entirely and the user is sent to the settings page.
                if(glo.codiceSocieta != "XX00") 
                {
                    string key = "";
                    string keyhs = "";
                    _controller.ConnessioneDBRemota();

                    // There are three situations. With no local key, a key is generated and the
                    // remote header decides whether to prompt. With a local key but no activation
                    // key, the remote header decides between prompting and auto-activation. With
                    // both keys present, validation happens directly.
                    if (_controller.LoadEncryptedLicense() == null)
                    {

                        
                        // On first run the key is generated and saved encrypted before querying
                        // the remote side, so the Licenza dialog and later checks all use this
                        // same key.
                        key = _controller.GenerateLicenseKey();
                        _controller.SaveEncryptedLicense(key);
                        
                        _controller.ConnessioneDBRemota();
                        sql = "Select * from gestgare25.licenzetestata where CodiceSocieta = '" + sql_escape(glo.codiceSocieta) + "' ";
                        var tLicenzaRemota = _controller.EseguiQueryRemoto(sql);
                        // No remote header exists for this company, so the user is asked to enter
                        // a licence. If the dialog ends without an activation key stored, the
                        // 15-day trial logic below applies.
                        if (tLicenzaRemota.Rows.Count == 0)
                        {
                            MessageBox.Show("E' necessario inserire la licenza.");
                            var inserisciLicenza = new Licenza(key);
                            inserisciLicenza.ShowDialog();

                            if (_controller.LoadEncryptedLicenseHS() == null)
                            {
                                // The trial expiry is stored as yyyy-MM-dd. When none is stored
                                // yet, it is set to today plus 15 days. For example, a first start
                                // on day D stores D+15.
                                string dataScadenza = _controller.LoadEncryptedScadenza();

                                if (dataScadenza == null)
                                {
                                    MessageBox.Show("Attenzione. Non hai inserito la licenza. Di conseguenza, hai a disposizione 15 giorni per attivare.");
                                    _controller.SaveEncryptedLicense15GG(DateTime.Now.AddDays(15).ToString("yyyy-MM-dd"));
                                    lic.gg = true;
                                }
                                else
                                {
                                    DateTime myDate = DateTime.ParseExact(dataScadenza, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                                    // The comparison is strict, so the program still loads on the
                                    // expiry day itself and stops from the next day. The return
                                    // skips everything after it, including the opening record and
                                    // the printout version label.
                                    if (DateTime.Now.Date > myDate)
                                    {
                                        MessageBox.Show("Attenzione. Hai ultimato i 15 giorni a disposizione. Attivare il GestGare25. Contattata Ventora Informatica");
                                        return;

                                    }
                                    else
                                    {
                                        lic.gg = true;
                                    }

                                }

                            }
                        }
                        else
                        {
                            // A remote header already exists but this machine has no activation
                            // key, so the same dialog and trial handling follow.
                            if (_controller.LoadEncryptedLicenseHS() == null)
                            {
                                MessageBox.Show("E' necessario inserire la licenza.");
                                var inserisciLicenza = new Licenza(key);
                                inserisciLicenza.ShowDialog();

                                if (_controller.LoadEncryptedLicenseHS() == null)
                                {
                                    string dataScadenza = _controller.LoadEncryptedScadenza();

                                    if (dataScadenza == null)
                                    {
                                        MessageBox.Show("Attenzione. Non hai inserito la licenza. Di conseguenza, hai a disposizione 15 giorni per attivare.");
                                        _controller.SaveEncryptedLicense15GG(DateTime.Now.AddDays(15).ToString("yyyy-MM-dd"));
                                        lic.gg = true;
                                    }
                                    else
                                    {
                                        DateTime myDate = DateTime.ParseExact(dataScadenza, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                                        if (DateTime.Now.Date > myDate)
                                        {
                                            MessageBox.Show("Attenzione. Hai ultimato i 15 giorni a disposizione. Attivare il GestGare25. Contattata Ventora Informatica");
                                            return;

                                        }
                                        else
                                        {
                                            lic.gg = true;
                                        }

                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // The existing local key is reused. The activation key is later checked by
                        // recomputing it from this value.
                        key = _controller.LoadEncryptedLicense();
                        if (_controller.LoadEncryptedLicenseHS() == null)
                        {
                            _controller.ConnessioneDBRemota();
                            sql = "Select * from gestgare25.licenzetestata where CodiceSocieta = '" + sql_escape(glo.codiceSocieta) + "'";
                            var tLicenzaRemota = _controller.EseguiQueryRemoto(sql);
                            // Unlike the first-run branch, an existing remote header here means
                            // prompting the user. A missing header leads to automatic activation
                            // instead.
                            if (tLicenzaRemota.Rows.Count != 0)
                            {
                                MessageBox.Show("E' necessario inserire la licenza");
                                var inserisciLicenza = new Licenza(key);
                                inserisciLicenza.ShowDialog();

                                if (_controller.LoadEncryptedLicenseHS() == null)
                                {

                                    string dataScadenza = _controller.LoadEncryptedScadenza();

                                    if (dataScadenza == null)
                                    {
                                        MessageBox.Show("Attenzione. Non hai inserito la licenza. Di conseguenza, hai a disposizione 15 giorni per attivare.");
                                        _controller.SaveEncryptedLicense15GG(DateTime.Now.AddDays(15).ToString("yyyy-MM-dd"));
                                        lic.gg = true;
                                    }
                                    else
                                    {
                                        DateTime myDate = DateTime.ParseExact(dataScadenza, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                                        if (DateTime.Now.Date > myDate)
                                        {
                                            MessageBox.Show("Attenzione. Hai ultimato i 15 giorni a disposizione. Attivare il GestGare25. Contattata Ventora Informatica");
                                            return;
                                        }
                                        else
                                        {
                                            // The remaining days are a whole-date difference. An
                                            // expiry 10 days after today shows "10".
                                            MessageBox.Show("Attenzione. Hai ancora " + (myDate.Date - DateTime.Now.Date).Days.ToString() + " giorni a disposizione.");
                                            lic.gg = true;
                                        }

                                    }

                                }
                            }
                            else
                            {
                                // Automatic activation derives the activation key from the local
                                // key and stores it locally. It then registers a 'PRINCIPALE'
                                // header marked active 'S', plus module rows GG25 and LIVE.
                                string khs = _controller.GenerateActivationKey(key);
                                _controller.SaveEncryptedLicenseHS(khs);

                                sql = "insert into licenzetestata values ('" + sql_escape(glo.codiceSocieta) + "', 'PRINCIPALE' ,NOW(),'AUTO-GENERATE' , '" + sql_escape(khs) + "' , 'S');";
                                _controller.EseguiQueryGenericaRemoto(sql);

                                sql = "insert into licenzeriga values ('" + sql_escape(glo.codiceSocieta) + "', '" + sql_escape(khs) + "', 'GG25')";
                                _controller.EseguiQueryGenericaRemoto(sql);

                                sql = "insert into licenzeriga values ('" + sql_escape(glo.codiceSocieta) + "', '" + sql_escape(khs) + "', 'LIVE')";
                                _controller.EseguiQueryGenericaRemoto(sql);
                            }
                        }
                        else
                        {
                            keyhs = _controller.LoadEncryptedLicenseHS();

                        }
                    }

                    
                    // The value is reloaded here so the check sees anything saved by the dialog or
                    // by auto-activation above.
                    keyhs = _controller.LoadEncryptedLicenseHS();
                    if (keyhs != null)
                    {
                        // The stored activation key must equal the one recomputed from the local
                        // key. On a mismatch only a message is shown, and the lic flags keep their
                        // current values.
                        if (_controller.GenerateActivationKey(key) != keyhs)
                        {
                            MessageBox.Show("Chiave di licenza non valida");
                            
                        }
                        else
                        {
                            _controller.ConnessioneDBRemota();
                            var tNomeDispositivo = _controller.EseguiQueryRemoto("select * from gestgare25.licenzetestata b where CodiceSocieta = '" + sql_escape(glo.codiceSocieta) + "' and CodiceLicenza = '" + sql_escape(keyhs) + "' and Attivo = 'S'");
                            // The label is updated only when the header row for this key is
                            // active.
                            if (tNomeDispositivo.Rows.Count != 0)
                            {
                                lLicenza.Content = "Licenza: " + tNomeDispositivo.Rows[0]["CodiceLicenza"].ToString().Trim() + " - Dispositivo: " + tNomeDispositivo.Rows[0]["NomeDispositivo"].ToString().Trim();
                            }                            

                            // All flags are cleared, and only the modules listed for an active
                            // header are switched back on. If no rows come back, every module
                            // stays off, and unknown module codes are ignored.
                            lic.gg = false;
                            lic.gp = false;
                            lic.vc = false;
                            lic.live = false;
                            lic.iol = false;
                            // The EXISTS subquery keeps only module rows whose header for the same
                            // company and key has Attivo = 'S'.
                            var tLicenze = _controller.EseguiQueryRemoto("select * from gestgare25.licenzeriga a where CodiceSocieta = '" + sql_escape(glo.codiceSocieta) + "' and CodiceLicenza = '" + sql_escape(keyhs) + "' and exists (select * from gestgare25.licenzetestata b where a.CodiceSocieta = b.Codicesocieta and a.CodiceLicenza = b.CodiceLicenza and Attivo = 'S')");
                            for (int i = 0; i < tLicenze.Rows.Count; i++)
                            {
                                switch (tLicenze.Rows[i]["Modulo"].ToString().Trim())
                                {
                                    case "GG25":
                                        lic.gg = true;
                                        break;
                                    case "GP":
                                        lic.gp = true;
                                        break;
                                    case "VC":
                                        lic.vc = true;
                                        break;
                                    case "LIVE":
                                        lic.live = true;
                                        break;
                                    case "IOL":
                                        lic.iol = true;
                                        break;

                                }
                            }

                        }

                    }

                    

                    // Every opening is recorded with the company code, the activation key and the
                    // public IP. When keyhs is null, sql_escape returns null and string
                    // concatenation turns it into an empty string, so '' is inserted.
                    using (HttpClient client = new HttpClient())
                    {
                        // If this request fails, the exception jumps to the outer catch, which
                        // also skips the printout version label below.
                        string ip = await client.GetStringAsync("https://checkip.amazonaws.com");
                        
                        sql = "insert into gestgare25.aperture values ('" + sql_escape(glo.codiceSocieta) + "', '" + sql_escape(keyhs) + "' , '" + sql_escape(ip) + "' , now())";
                        _controller.EseguiQueryGenericaRemoto(sql);
                    }
                    
                }
                else
                {
                    MessageBox.Show("E' necessario impostare il codice società nel menù 'Impostazioni'");

                    // The settings page is refreshed if it is already shown and navigated to
                    // otherwise. IOException is the only exception handled locally.
                    Uri uri = new Uri("GestGareC_View;component/Impostazioni.xaml", UriKind.Relative);
                    try
                    {
                        if (uri.IsWellFormedOriginalString())
                        {
                            if (pagine.CurrentSource == uri)
                            {
                                pagine.NavigationService.Refresh();
                            }
                            else
                            {
                                pagine.Navigate(uri);
                            }
                        }

                    }
                    catch (System.IO.IOException ex1)
                    {
                        MessageBox.Show(ex1.Message);
                    }
                }

                // This reads the path of the printing module from the ini file. When the path is
                // non-empty, that file's version is appended to the version text. It is reached
                // only if nothing above returned or threw.
                string ggstampe = _controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");

                string stampe = "";
                if (ggstampe != "")
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(ggstampe);
                    stampe = fileVersionInfo.FileVersion; //  Version number
                    tbVersione.Text = tbVersione.Text + "\nPrintout: " + stampe;
                }



            }
            catch(Exception) {

                

            }

        }

        /// <summary>
        /// Backslashes are doubled first, then single quotes. For example, l'arena becomes l''arena
        /// and a\b becomes a\\b. A null input returns null.
        /// </summary>
        static string sql_escape(string valore)
        {
            return valore?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Compares the FTP server's modification time of the executable with the local file's
        /// write time. When the remote copy is newer, it downloads and overwrites the file,
        /// announces the update, starts the new copy and ends this process. FTP credentials come
        /// from the ini file, and any failure is ignored so startup continues.
        /// </summary>
        void _controlla_aggiornamento()
        {

            try
            {
                string ggC = "GestGare25.exe";
                string ggL = "C:\\GestGare25\\" + ggC;

                string ip = "203.0.113.10";

                string users = _controller.leggi_ini_File("GestGareCMySQL.ini", "FTPAggiornamenti", "Utente");
                string pwd = _controller.leggi_ini_File("GestGareCMySQL.ini", "FTPAggiornamenti", "Password");

                string path = "/GestGare/GestGare25/" + ggC;

                string urlDonwLoad = "ftp://" + ip + path;

                // Get the object used to communicate with the server.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(urlDonwLoad);
                // GetDateTimestamp asks only for the file's modification time. The content is
                // downloaded separately if needed.
                request.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                request.Credentials = new NetworkCredential(users, pwd);

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                DateTime modifiedDate1 = response.LastModified;

                // APPLICAZIONE
                string pathDestFile = "c:\\GestGare25\\" + ggC;
                FileInfo fInfo = new FileInfo(pathDestFile);

                // When the local file is missing, GetLastWriteTime returns a fixed very early
                // time, so the remote copy counts as newer and gets downloaded.
                if (System.IO.File.GetLastWriteTime(pathDestFile) < modifiedDate1)
                {

                    // The timestamp response is released before a second connection is opened for
                    // the download.
                    response.Dispose();
                    request.Abort();

                    using (WebClient req = new WebClient())
                    {
                        req.Credentials = new NetworkCredential(users, pwd);

                        byte[] fileData = req.DownloadData(urlDonwLoad);
                        using (FileStream file = File.Create(ggL))
                        {
                            file.Write(fileData, 0, fileData.Length);
                            file.Close();
                        }

                        // The local write time is set to the server's timestamp, so the next start
                        // sees equal times and does not download again.
                        File.SetLastWriteTime(ggL, modifiedDate1);
                        MessageBox.Show("E' stato applicato un aggiornamento ed è necessario riavviare il GestGare. ");

                        Process pro = new Process();

                        pro.StartInfo.FileName = "c:\\GestGare25\\" + ggC;

                        pro.StartInfo.UseShellExecute = true;
                        // UseShellExecute starts the executable through the shell.
                        // Environment.Exit then ends this process at once, so the rest of
                        // Window_Loaded never runs.
                        pro.Start();
                        Environment.Exit(0);
                    }
                }

                // mysqldump
                string xMySQLDump = _controller.leggi_ini_File_no_cry("GestGareCMySQLdump.ini", "Generale", "MySQLDump");
                
                


            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Adds a top-level item whose Tag holds the Gara string, so code that reads the item can
        /// get it back. The item is returned so children can be attached with crea_sub_tree.
        /// </summary>
        TreeViewItem crea_tree(TreeView abc, string content, string Gara)
        {
            TreeViewItem alfa = new TreeViewItem();
            alfa.Header = content;
            alfa.Tag = Gara;

            abc.Items.Add(alfa);
            return alfa;
        }

        /// <summary>
        /// A null content falls back to "Esci" and a null Gara falls back to an empty Tag. The item
        /// remains in Items, so it still counts among the tree's entries even though it is styled
        /// to be almost invisible.
        /// </summary>
        TreeViewItem crea_tree_esci(TreeView abc, string content, string Gara)
        {
            TreeViewItem alfa = new TreeViewItem();
            alfa.Header = content ?? "Esci";
            alfa.Tag = Gara ?? "";

            // rende la voce invisibile visualmente ma mantiene l'item nel TreeView
            alfa.FontSize = 1;
            alfa.Foreground = System.Windows.Media.Brushes.Transparent;
            alfa.BorderThickness = new System.Windows.Thickness(0);
            alfa.BorderBrush = System.Windows.Media.Brushes.Transparent;
            alfa.Background = System.Windows.Media.Brushes.Transparent;
            // ridurre il padding/margin per non occupare spazio visibile
            alfa.Padding = new System.Windows.Thickness(2);
            alfa.Margin = new System.Windows.Thickness(2);

            abc.Items.Add(alfa);
            return alfa;
        }

        /// <summary>
        /// Same as crea_tree, but the new item is nested under an existing TreeViewItem instead of
        /// at the TreeView root.
        /// </summary>
        TreeViewItem crea_sub_tree(TreeViewItem abc, string content, string Gara)
        {
            TreeViewItem alfa = new TreeViewItem();
            alfa.Header = content;
            alfa.Tag = Gara;

            abc.Items.Add(alfa);
            return alfa;
        }

    }
}
