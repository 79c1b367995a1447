/*
 * Handles API and commitment buttons of the ComposizioneSquadre page. The send and cancel handlers
 * read the stored API settings, the competition code and the event's date range from the database,
 * build an OdtApi with one So entry per calendar day, and serialize it with json_odt. They then
 * log in to the remote API and post that JSON to the shooters-order endpoint, using the bearer
 * token taken from the login response, so the login must succeed first. Sending fills each day
 * with the shooters placed in that day's batteries, while cancelling posts every day with an empty
 * detail list. A further handler deletes manually entered commitments unless the draw is already
 * marked done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using GestGareC_Model;
using System.Net.Mail;
using System.Net;
using MimeKit;
using Text = System.Text;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ComposizioneSquadre.xaml
    /// </summary>
    public partial class ComposizioneSquadre : System.Windows.Controls.Page
    {
        /// <summary>
        /// Builds the shooters-order payload for the current anno and gara and posts it. Each
        /// failure shows a message box and stops the handler.
        /// </summary>
        private async void bInvioapi_Click(object sender, RoutedEventArgs e)
        {
            string qq = "Select * from quariza.fitavapi ";
            DataTable tFitav = MainWindow._controller.EseguiQuery(qq);
            // Only the first settings row is read below, so any extra rows are ignored.
            if (tFitav.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("Impostazioni API Fitav non inserite");
                return;
            }
            string sql = "Select CompetitionCode from gestgaredb.programma2 where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " ";
            DataTable tCompetition = MainWindow._controller.EseguiQuery(sql);
            qq = "SELECT Data_Inizio, Data_fine FROM gestgaredb.programma where anno = " + MainWindow.glo.anno + " and gara = " + MainWindow.glo.gara;
            DataTable tProgramma = MainWindow._controller.EseguiQuery(qq);
            // If the event has no programma row, the handler ends silently: no message is shown
            // and no request is sent.
            if (tProgramma.Rows.Count > 0)
            {
                DateTime dataInizio = Convert.ToDateTime(tProgramma.Rows[0]["Data_Inizio"]);
                DateTime dataFine = Convert.ToDateTime(tProgramma.Rows[0]["Data_Fine"]);
                OdtApi root = new OdtApi();
                // Without a matching programma2 row, a message is shown before any request is
                // made.
                if (tCompetition.Rows.Count == 0)
                {
                    MessageBox.Show("Codice gara non inserito");
                    return;
                }
                // The competition code is the first column of the first programma2 row, with
                // spaces trimmed.
                root.competitionCode = tCompetition.Rows[0][0].ToString().Trim();
                root.so = new List<So>();
                // The loop includes both ends of the range, so Data_Inizio on the 10th and
                // Data_fine on the 12th give three So entries, for the 10th, 11th and 12th. A
                // start date after the end date gives an empty so list.
                for (DateTime d = dataInizio; d <= dataFine; d = d.AddDays(1))
                {
                    // The yyyy-MM-dd text is used both as the So day and as the literal compared
                    // with the batterie Data column in the query.
                    string giorno = d.ToString("yyyy-MM-dd");
                    qq = @"select Data,CampoFisico,a.Squadra,Posizione,Pettorale,Tessera,Batteria from gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c where 
                    a.id = b.idbatteria and b.progressivo = c.progressivo and b.reiscrizione = c.reiscrizione and
                    a.anno = c.anno and a.gara = c.gara and Data = '" + giorno + "' and a.anno = " + MainWindow.glo.anno.ToString() + " and a.gara = " + MainWindow.glo.gara.ToString() + "";
                    // The list always holds exactly one So, so AddRange appends one entry per day.
                    // A day with no battery rows still appears, with an empty detail list.
                    List<So> gg = new List<So>
                        {
                           new So
                           {
                             day = giorno,
                               detail = new List<Detail>()
                               
                            }
                        };
                    DataTable tBatteriaGiorno = MainWindow._controller.EseguiQuery(qq);

                    for (int i = 0; i < tBatteriaGiorno.Rows.Count; i++)
                    {
                        // Detail fields are read by column position in the select list:
                        // CampoFisico, Squadra, Posizione, Pettorale, Tessera and Batteria. The
                        // battery gets a "B" prefix, so Batteria 3 becomes "B3".
                        gg[0].detail.Add(new Detail { field = tBatteriaGiorno.Rows[i][1].ToString().Trim(), squad = tBatteriaGiorno.Rows[i][2].ToString().Trim(), post = tBatteriaGiorno.Rows[i][3].ToString().Trim(), bibNumber = tBatteriaGiorno.Rows[i][4].ToString().Trim(), code = tBatteriaGiorno.Rows[i][5].ToString().Trim(), battery = "B" + tBatteriaGiorno.Rows[i][6].ToString().Trim() });
                    }
                    root.so.AddRange(gg);
                }
                // The payload is serialized before the login, so it is ready to send once the
                // token is obtained.
                string jj = MainWindow._controller.json_odt(root);
                string url = "https://fidis.fitav.it:9090/auth/login";
                // The login body takes the username from column 0, the password from column 1
                // after passing it through decripta, and the clientId from column 3.
                string json = "{\"username\": \"" + tFitav.Rows[0][0].ToString().Trim() + "\", \"password\": \"" + MainWindow._controller.decripta(tFitav.Rows[0][1].ToString().Trim(), "DECRYPTION_KEY_PLACEHOLDER") + "\", \"clientId\": \"" + tFitav.Rows[0][3].ToString().Trim() + "\"}";
                string rr = "";
                using (HttpClient client = new HttpClient())
                {
                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                    try
                    {
                        // A transport failure or an error status from the login stops the upload
                        // here.
                        HttpResponseMessage response = await client.PostAsync(url, content);
                        string responseString = await response.Content.ReadAsStringAsync();
                        // The raw login response is echoed to the console whether or not the
                        // status is a success.
                        Console.WriteLine(responseString);
                        if (!response.IsSuccessStatusCode)
                        {
                            MessageBox.Show("Login non riuscito: " + response.StatusCode);
                            return;
                        }
                        // rr is set only after a success status. Every failure path returns first,
                        // so the code below never sees an empty rr.
                        rr = responseString;

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
                // login turns the response text into an AuthResponse, and its Token becomes the
                // bearer credential for the upload.
                AuthResponse ll = MainWindow._controller.login(rr);
                url = "https://fidis.fitav.it:9090/gare/shootersOrder";
                json = jj;
                // The outgoing JSON is written out through WriteToFile before the request. The
                // response body is written out the same way after it arrives.
                MainWindow._controller.WriteToFile(json);
                using (HttpClient client = new HttpClient())
                {

                    // A new client carries the Authorization header, so every request it sends
                    // uses the token.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ll.Token); StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                    // As with the login call, a network error or an error status here is shown in
                    // a message box.
                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(url, content);
                        string responseString = await response.Content.ReadAsStringAsync();
                        MainWindow._controller.WriteToFile(responseString);
                        // An error status only shows a message. The method ends here anyway, so no
                        // return is needed.
                        if (!response.IsSuccessStatusCode)
                        {
                            MessageBox.Show("Invio non riuscito: " + response.StatusCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as bInvioapi_Click, but every day in the range is posted with an
        /// empty detail list, so the endpoint receives the competition's days with no shooters.
        /// </summary>
        private async void bCancellaApi_Click(object sender, RoutedEventArgs e)
        {
            string qq = "Select * from quariza.fitavapi ";
            DataTable tFitav = MainWindow._controller.EseguiQuery(qq);
            if (tFitav.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("Impostazioni API Fitav non inserite");
                return;
            }
            string sql = "Select CompetitionCode from gestgaredb.programma2 where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " ";
            DataTable tCompetition = MainWindow._controller.EseguiQuery(sql);
            qq = "SELECT Data_Inizio, Data_fine FROM gestgaredb.programma where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + "";
            DataTable tProgramma = MainWindow._controller.EseguiQuery(qq);
            // If the event has no programma row, nothing is sent and no message is shown.
            if (tProgramma.Rows.Count > 0)
            {
                DateTime dataInizio = Convert.ToDateTime(tProgramma.Rows[0]["Data_Inizio"]);
                DateTime dataFine = Convert.ToDateTime(tProgramma.Rows[0]["Data_Fine"]);
                OdtApi root = new OdtApi();
                if (tCompetition.Rows.Count == 0)
                {
                    MessageBox.Show("Codice gara non inserito");
                    return;
                }
                root.competitionCode = tCompetition.Rows[0][0].ToString().Trim();
                root.so = new List<So>();
                for (DateTime d = dataInizio; d <= dataFine; d = d.AddDays(1))
                {
                    string giorno = d.ToString("yyyy-MM-dd");
                    qq = @"select Data,CampoFisico,a.Squadra,Posizione,Pettorale,Tessera,Batteria from gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c where 
                    a.id = b.idbatteria and b.progressivo = c.progressivo and b.reiscrizione = c.reiscrizione and
                    a.anno = c.anno and a.gara = c.gara and Data = '" + giorno + "' and a.anno = " + MainWindow.glo.anno.ToString() + " and a.gara = " + MainWindow.glo.gara.ToString() + "";
                    // No battery rows are added here, so each day stays with an empty detail list.
                    List<So> gg = new List<So>
                        {
                           new So
                           {
                             day = giorno,
                               detail = new List<Detail>()

                            }
                        };
                    root.so.AddRange(gg);

                }
                string jj = MainWindow._controller.json_odt(root);
                string url = "https://fidis.fitav.it:9090/auth/login";
                string json = "{\"username\": \"" + tFitav.Rows[0][0].ToString().Trim() + "\", \"password\": \"" + MainWindow._controller.decripta(tFitav.Rows[0][1].ToString().Trim(), "DECRYPTION_KEY_PLACEHOLDER") + "\", \"clientId\": \"" + tFitav.Rows[0][3].ToString().Trim() + "\"}";
                string rr = "";
                using (HttpClient client = new HttpClient())
                {
                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(url, content);
                        string responseString = await response.Content.ReadAsStringAsync();
                        Console.WriteLine(responseString);
                        if (!response.IsSuccessStatusCode)
                        {
                            MessageBox.Show("Login non riuscito: " + response.StatusCode);
                            return;
                        }
                        rr = responseString;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
                AuthResponse ll = MainWindow._controller.login(rr);
                url = "https://fidis.fitav.it:9090/gare/shootersOrder";
                // Unlike the send handler, the outgoing JSON is not written to file. Only the
                // response is written, at the next step.
                json = jj;
                using (HttpClient client = new HttpClient())
                {

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ll.Token); StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(url, content);
                        string responseString = await response.Content.ReadAsStringAsync();
                        MainWindow._controller.WriteToFile(responseString);
                        if (!response.IsSuccessStatusCode)
                        {
                            MessageBox.Show("Invio non riuscito: " + response.StatusCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }

        }
        /// <summary>
        /// ShowDialog opens the commitments window modally and blocks this handler until the window
        /// closes.
        /// </summary>
        private void bVisualizzaImpegnoTiratori_Click(object sender, RoutedEventArgs e)
        {
            SituazioneImpegniTiratore a=new SituazioneImpegniTiratore();
            a.ShowDialog();
        }

        private void dgSerie_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the manually entered commitments for the programma shown in lIdProgramma, after
        /// a draw check and a user confirmation.
        /// </summary>
        private void bAnnullaImpegno_Click(object sender, RoutedEventArgs e)
        {
            int NumRis = 0;
            // The draw state is read from the Tracking row for day 1 of the gara identified by
            // glo.idgara.
            string sql = "select sorteggio" +
                            " from Tracking where IdGara=" + MainWindow.glo.idgara.ToString() + " and giorno=1";

            DataTable tSorteggioBatterie = MainWindow._controller.EseguiQuery(sql);
            if (tSorteggioBatterie.Rows.Count > 0)
            {
                // Only a sorteggio value of 1 blocks the deletion. If no Tracking row exists, or
                // the value is anything else, the handler goes on.
                if (Convert.ToInt32(tSorteggioBatterie.Rows[0]["sorteggio"]) == 1)
                {
                    MessageBox.Show("Non è possibile eliminare gli impegni in quanto il sorteggio è già stato effettuato");
                    return;
                }
            }
            MessageBoxResult result = MessageBox.Show("Vuoi eliminare gli impegni inseriti manualmente?", "Elimina Impegno Tiratore", MessageBoxButton.YesNo);
            // The box offers only Yes and No, so every answer other than No reaches the deletion.
            switch (result)
            {
                case MessageBoxResult.No:

                    return;
            }

            // _02C_EliminaImpegni receives its parameters as a one-row table with a single IdGara
            // column.
            DataTable dvDatiCoda = new DataTable();
            dvDatiCoda.Rows.Add();
            // The row is added before the column exists. A DataTable gives existing rows each
            // newly added column, so the assignment below works.
            dvDatiCoda.Columns.Add("IdGara", typeof(int));
            // The id comes from the lIdProgramma label, not from glo.idgara. Convert.ToInt32
            // throws if the label content is not numeric.
            dvDatiCoda.Rows[0]["IdGara"] = Convert.ToInt32(lIdProgramma.Content);
            // The call's boolean result is stored in the page field xBool, and NumRis is passed by
            // reference.
            xBool = MainWindow._controller._02C_EliminaImpegni(dvDatiCoda, ref NumRis);
            // After the deletion, the page field gloN is emptied, the commitment display is
            // cleared and the tSquadra box is blanked.
            gloN = "";

            _01_ClearImpegni();
            tSquadra.Text = "";
        }
    }
}
