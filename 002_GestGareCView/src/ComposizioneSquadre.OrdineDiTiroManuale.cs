/*
 * Handles the ComposizioneSquadre page's events for deleting a group's squad composition,
 * cancelling and seeding the automatic order of fire, stepping squad numbers, and showing or
 * printing the draw. Most of it edits a manual order of fire kept in DTmo: _070_leggiOtiMan fills
 * it from the batterieCommento and BATTERIE tables, _0701_VisuaOtiMan sorts it by Orario and shows
 * one page of numeroRighe rows in tOra, tCommento and bSqOti, and _0702_scriviMatriceOtiMan copies
 * the visible page back into it. Every action that repaints from DTmo first calls the write-back,
 * or edits on the current page would be lost. Paging, row insertion and squad moves share the page
 * number in lPagOtiMan, and lSqPos and lSqCon keep the first click of a two-click squad move.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GestGareC_View
{
	/// <summary>
	/// Logica di interazione per ComposizioneSquadre.xaml
	/// </summary>
	public partial class ComposizioneSquadre : Page
	{
		// Eliminazione di una Composizione Squadre
		private void bElimina_Click(object sender, RoutedEventArgs e)
		{
			// If lGruppo does not hold an integer, gr stays 0 and the early return skips the
			// prompt, so group 0 is never offered for deletion.
			int gr = 0;
			xBool=int.TryParse(lGruppo.Content.ToString(),out gr);
			if(gr==0)return;
			MessageBoxResult msx=MessageBox.Show("Vuoi eliminare la Composizione Squadre per il Gruppo "+gr.ToString()+"?","Elimina Composizione Squadre",MessageBoxButton.YesNo);
			if(msx==MessageBoxResult.No)return;
			// One-row parameter table for the controller. The row is added before any column
			// exists, and each value is then set by column name right after its typed column is
			// created, so lIdProgramma.Content is converted to int by the column.
			DataTable DT=new DataTable();
			DT.Rows.Add();
			DT.Columns.Add("IdGara",typeof(int));
			DT.Rows[0]["IdGara"]=lIdProgramma.Content;
			DT.Columns.Add("Gruppo",typeof(int));
			DT.Rows[0]["Gruppo"]=gr;
			// The returned flag is not checked. The refresh order is the group list, the state
			// display, the squads of group 0 and finally the series of the programme.
			xBool=MainWindow._controller._03C12_EliminaGruppoSquadre(DT);
			_00_updateGruppi();
			_003_ListaGruppi();
			_00_VisualizzaStati();
			_007_LeggiGruppoSquadre(0);
			_006_VisualizzaSerieProgramma();
		}

		// Annullamento Ordine di Tiro
		private void bAnnullaOti_Click(object sender, RoutedEventArgs e)
		{
            // Any exception in the handler is written through _99_ScriviErrore with the class and
            // method names, and no message is shown to the user.
            try
            {
                int giorno = 1;
                int crg = 0;
                // Tracking rows of the current race sorted by Giorno. Below, the row position plus
                // one, not the Giorno column value, is what becomes the day to cancel.
                string strsql = "select * from Tracking where IdGara=" + MainWindow.glo.idgara.ToString() + " Order by Giorno";
                DataTable DT = MainWindow._controller.EseguiQuery(strsql);
                if (DT.Rows.Count > 0)
                {
                    // Every row is scanned, so the last row with ordine_tiro equal to 1 decides.
                    // Rows with ordine_tiro 1, 1, 0 give giorno 2. If no row has 1, giorno keeps
                    // its starting value of 1.
                    for (int i = 0; i < DT.Rows.Count; i++)
                    {
                        int ordineTiro = Convert.ToInt32(DT.Rows[i]["ordine_tiro"]);
                        if (ordineTiro == 1) giorno = i + 1;
                    }
                }
                if (giorno < 1) return;
                MessageBoxResult msg = MessageBox.Show("Vuoi eliminare l'ordine di tiro per il giorno " + giorno.ToString() + "?", "Elimina Ordine di Tiro", MessageBoxButton.YesNo);
                if (msg == MessageBoxResult.No) return;
                // Same parameter-table pattern as the group deletion, but IdGara is converted
                // explicitly from lIdProgramma.Content.
                DataTable DT1 = new DataTable();
                DT1.Rows.Add();
                DT1.Columns.Add("IdGara", typeof(int));
                DT1.Rows[0]["IdGara"] = Convert.ToInt32(lIdProgramma.Content);
                DT1.Columns.Add("Giorno", typeof(int));
                DT1.Rows[0]["Giorno"] = giorno;
                // crg is filled by reference by the controller and is not read afterwards in this
                // handler.
                xBool = MainWindow._controller._03C_EliminaOrdineDiTiro(DT1, ref crg);
                _00_VisualizzaStati();
                // Resets the automatic order-of-fire panel. Setting rbMatOti raises
                // rbMatOti_Checked only when it was not already checked, and that handler
                // recomputes the starting squad too.
                bMemorizzaOTI.Visibility = Visibility.Hidden;
                lMessaggioOTI.Content = "";
                int igio = 0;
                xBool = int.TryParse(cGiornoOT.Text, out igio);
                rbMatOti.IsChecked = true;
                // The starting squad is recomputed from the day typed in cGiornoOT, which can
                // differ from the day just cancelled.
                tSquadraPartenza.Text = _04_CalcolaSquadraPartenza(igio).ToString();
            }
            catch (Exception exe)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exe.Message);
            }
		}
		
		// Cambiato il giorno cambio la squadra di partenza
		private void cGiornoOT_TextChanged(object sender, TextChangedEventArgs e)
		{
			ComboBox ct=(ComboBox)sender;
			int gio=0;
			// Text that is not a number leaves gio at 0, and _04_CalcolaSquadraPartenza then
			// returns 1.
			xBool=int.TryParse(cGiornoOT.Text,out gio);
			tSquadraPartenza.Text=_04_CalcolaSquadraPartenza(gio).ToString();
		}
		
		// Calcolo della squadra di partenza per l'ordine di tiro
		private int _04_CalcolaSquadraPartenza(int giorno)
		{
			// Day 1, day 0 (unparsed text) and negative days all start at squad 1.
			int ritorno=1;
			// For later days the result is whatever _04_LeggiOrdineDiTiro leaves in crg for the
			// previous day. For example, giorno 3 reads day 2, and if crg comes back as 5, day 3
			// starts at 5.
			if(giorno>1)
			{
				int crg=0;
				_04_LeggiOrdineDiTiro(giorno-1,ref crg);			
				ritorno=crg;
			}
			return ritorno;
		}
		
		// Variazioni di campi
		private void tDurataPrima_TextChanged(object sender, TextChangedEventArgs e)
		{

		}
		private void tGiornoOti_TextChanged(object sender, TextChangedEventArgs e)
		{

		}
		private void tSquadra_TextChanged(object sender, TextChangedEventArgs e)
		{
			
		}
		private void tSquadra_LostFocus(object sender, RoutedEventArgs e)
		{

		}
		
		// Riduco di 1 la Squadra di partenza
        private void bImpegnoIndietro_Click(object sender, RoutedEventArgs e)
		{
			// Unparsed text yields 0 for both values. The squad is then decremented and clamped to
			// 1, so "1" gives 0 and then 1, and an empty box gives -1 and then 1.
			int giorno=0;
			int squadra=0;
			xBool=int.TryParse(cGiornoImpegno.Text,out giorno);
			xBool=int.TryParse(tSquadra.Text,out squadra);
            
			// An unreadable day only resets the combo text to "1". The local giorno stays 0 and is
			// not used further, since _01_LeggiImpegno reads the controls itself.
			if(giorno==0)cGiornoImpegno.Text = "1";
			squadra--;
			if(squadra<1)squadra=1;
			tSquadra.Text=squadra.ToString().Trim();
			_01_LeggiImpegno();
		}
		
		// Aumento di 1 la Squadra di partenza
        private void bImpegnoAvanti_Click(object sender, RoutedEventArgs e)
		{
			// Same parsing as the backward button, but with no upper limit. An empty squad box
			// becomes 1.
			int giorno=0;
			int squadra=0;
			xBool=int.TryParse(cGiornoImpegno.Text,out giorno);
			xBool=int.TryParse(tSquadra.Text,out squadra);
			if(giorno==0)cGiornoImpegno.Text = "1";
			tSquadra.Text=(squadra+1).ToString();
			_01_LeggiImpegno();
		}

		// Sorteggio con Sequenza
		private void bSorteggioModSequenza_Click(object sender, RoutedEventArgs e)
		{
			// The argument selects the draw mode: 1 here and 0 for the equal-sequence button. Only
			// the equal-sequence variant shows the wait cursor.
			_031_SorteggioConSequenza(1);
		}
		
		// Sorteggio con Sequenza uguale
		private void bSorteggioUguale_Click(object sender, RoutedEventArgs e)
		{
			// The wait cursor covers the whole draw and is cleared by resetting the override to
			// null afterwards.
			Mouse.OverrideCursor=Cursors.Wait;
			_031_SorteggioConSequenza(0);
			Mouse.OverrideCursor=null;
		}
		
		// Scelta dei tiratori dal DataGrid
		private void dgTiratori_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}
		
		// Lettura del sorteggio di un impegno
		private void bLeggiSquadra_Click(object sender, RoutedEventArgs e)
		{
			_01_LeggiImpegno();
		}
		
		// Lettura del sorteggio di un impegno quando cambio il periodo
		private void rbPomeriggio_Checked(object sender, RoutedEventArgs e)
		{
			// The two period radios and the two-day check box all reload the group's shooters
			// through the same method, so any change of these filters rebuilds the list.
			_00_TiratoriGruppo();
		}
		private void rbMattino_Checked(object sender, RoutedEventArgs e)
		{
			_00_TiratoriGruppo();
		}
        private void chIsc2g_Checked(object sender, RoutedEventArgs e)
        {
            _00_TiratoriGruppo();
        }

		//=======================================
        //OTI
        private void rbPomOti_Checked(object sender, RoutedEventArgs e)
        {
			// Both period radios of the automatic order of fire show the action buttons and
			// recompute the starting squad from cGiornoOT, with 0 for unreadable text, which gives
			// squad 1.
			bSequenzaAutomatica.Visibility=Visibility.Visible;
			bProcediOti.Visibility=Visibility.Visible;
            string testo = cGiornoOT.Text;
            int giorno;
            xBool = int.TryParse(testo, out giorno);
            tSquadraPartenza.Text = _04_CalcolaSquadraPartenza(giorno).ToString();
        }
        private void rbMatOti_Checked(object sender, RoutedEventArgs e)
        {
			bSequenzaAutomatica.Visibility=Visibility.Visible;
			bProcediOti.Visibility=Visibility.Visible;
            string testo = cGiornoOT.Text;
            int giorno;
            xBool = int.TryParse(testo, out giorno);
            tSquadraPartenza.Text = _04_CalcolaSquadraPartenza(giorno).ToString();
        }
        /// <summary>
        /// The two-day option only reveals the buttons and leaves the starting squad as it was.
        /// </summary>
        private void ch2gOti_Checked(object sender, RoutedEventArgs e)
        {
			bSequenzaAutomatica.Visibility=Visibility.Visible;
			bProcediOti.Visibility=Visibility.Visible;
        }

        //=========================================
        //OtiMan

        private void cGiornoOTMAN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // A change of day in the manual editor reloads through _051_LeggiOrdineTiroManuale, not
           // through _070_leggiOtiMan.
           _051_LeggiOrdineTiroManuale();
        }

        /// <summary>
        /// Sizes the manual grid to the fields of the programme: it labels each field header from
        /// PROGRAMMA_CAMPI, keeps each SEQUENZA value in SeqCam, and makes numeroRighe buttons
        /// visible per field. When the query returns no rows, numeroCampi keeps its previous value,
        /// and controls past numeroCampi are not hidden here.
        /// </summary>
        private void _070_inizializzaOtiMan() 
        {
            //Imposto il numero di campi
            string strsql = "SELECT CAMPO, SEQUENZA FROM PROGRAMMA_CAMPI WHERE IDPROGRAMMA=" + MainWindow.glo.idgara.ToString() + " ORDER BY SEQUENZA";
            DataTable DT = MainWindow._controller.EseguiQuery(strsql);
            if (DT.Rows.Count > 0) numeroCampi = DT.Rows.Count;
            string[] cp = new string[numeroCampi];
            if (DT.Rows.Count > 0)
            {
                // lnCampo and SeqCam are indexed by query row, so they need at least as many slots
                // as the programme has fields.
                for (int i = 0; i < DT.Rows.Count; i++)
                {
                    lnCampo[i].Content = "Campo " + DT.Rows[i][0].ToString();
                    SeqCam[i] = Convert.ToInt32(DT.Rows[i][1].ToString());
                }
            }
            DT.Dispose();
            // The label and title arrays and the second dimension of bSqOti must hold numeroCampi
            // entries, and the first dimension must hold numeroRighe.
            for (int k = 0; k < numeroCampi; k++)
            {
                lnCampo[k].Visibility = Visibility.Visible;
                ltitoloOti[k].Visibility = Visibility.Visible;
                for (int i = 0; i < numeroRighe; i++)
                {
                    bSqOti[i, k].Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Rebuilds DTmo for the selected day: comment rows (Tipo 2) first, then squad rows (Tipo
        /// 1) that merge every BATTERIE record with the same Orario into one row across the field
        /// columns. It ends by repainting the current page.
        /// </summary>
        private void _070_leggiOtiMan()
        {
            try
            {
                int giorno = 0;
                int riga = 0;
                int nrc = 0;
                int squadra = 0;
                int cmp = 0;
                string strsql = "";
                string orario = "";
                string commento = "";
                int[] ordine = new int[150];
                string[] ordine1 = new string[150];

                // Clears any pending first click of a squad move, so a selection made on another
                // day cannot be applied here.
                lSqCon.Content = "";
                lSqPos.Content = "";
                xBool = int.TryParse(cGiornoOTMAN.Text, out giorno);
                // A day of 0 or unreadable text returns before DTmo is cleared, so the previous
                // content stays.
                if (giorno == 0) return;
                // riga always holds the index of the last row added to DTmo, which is -1 once the
                // table is emptied.
                riga = -1;
                DTmo.Rows.Clear();
                strsql = "SELECT * FROM gestgaredb.batterieCommento WHERE IDGARA = " + MainWindow.glo.idgara.ToString() + " AND GIORNO = " + giorno.ToString();
                DataTable DT = MainWindow._controller.EseguiQuery(strsql);
                if (DT.Rows.Count > 0)
                {
                    // Each batterieCommento record becomes its own comment row, with the Riga
                    // column as the displayed text.
                    for (int i = 0; i < DT.Rows.Count; i++)
                    {
                        DTmo.Rows.Add();
                        riga++;
                        DTmo.Rows[riga]["Tipo"] = 2;
                        DTmo.Rows[riga]["Orario"] = DT.Rows[i]["Orario"];
                        DTmo.Rows[riga]["Commento"] = DT.Rows[i]["Riga"];
                    }
                }
                DT.Dispose();
                strsql = "SELECT * FROM gestgaredb.BATTERIE WHERE IDGARA = " + MainWindow.glo.idgara.ToString() + " AND GIORNO = " + giorno.ToString();
                DT = MainWindow._controller.EseguiQuery(strsql);
                if (DT.Rows.Count > 0)
                {
                    // Each record writes into the Squadra and Serie columns named after its Campo.
                    // For example, records (08:00, Campo 1, Squadra 4) and (08:00, Campo 2,
                    // Squadra 7) share one row with Squadra1 = 4 and Squadra2 = 7. DTmo must
                    // therefore have columns for the highest Campo number.
                    for (int i = 0; i < DT.Rows.Count; i++)
                    {
                        nrc = -1;
                        cmp = Convert.ToInt32(DT.Rows[i]["Campo"]);
                        for (int j = 0; j <= riga; j++)
                        {
                            // The search looks only at squad rows (Tipo 1) built so far, so a
                            // squad whose time matches a comment row gets its own squad row.
                            if (DTmo.Rows[j]["Tipo"].ToString() == "1" && DTmo.Rows[j]["Orario"].ToString() == DT.Rows[i]["Orario"].ToString()) nrc = j;
                        }
                        if (nrc == -1)
                        {
                            riga++;
                            nrc = riga;
                            DTmo.Rows.Add();
                            DTmo.Rows[riga]["Tipo"] = 1;
                            DTmo.Rows[nrc]["Orario"] = DT.Rows[i]["Orario"];
                        }
                        // A later record with the same Orario and Campo overwrites the earlier one
                        // in the same cell.
                        DTmo.Rows[nrc]["Squadra" + cmp.ToString()] = Convert.ToInt32(DT.Rows[i]["Squadra"]);
                        DTmo.Rows[nrc]["Serie" + cmp.ToString()] = DT.Rows[i]["Serie"].ToString();
                    }
                }
                DT.Dispose();
                // DataTable is a reference type, so DTmoOriginale and DTmo name the same table
                // afterwards, and later edits to DTmo are visible through both.
                DTmoOriginale = DTmo;
                _0701_VisuaOtiMan();
            }
            catch (Exception ne)
            {
                // Errors are logged under the fixed name "_70_LeggiOtiMan" rather than the
                // reflected method name.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, GetType().Name, "_70_LeggiOtiMan", ne.Message);
            }
        }

        /// <summary>
        /// Shows one page of DTmo. Squad rows get buttons labelled "squadra - serie", and comment
        /// rows get the comment box with the buttons hidden.
        /// </summary>
        private void _0701_VisuaOtiMan()
        {
            int squadra = 0;
            DataView dv = new DataView(DTmo);
            // The sort compares the Orario column values, so both the display order and the
            // write-back positions follow that ordering.
            dv.Sort = "Orario";
            // DTmo is refilled in sorted order, so the write-back in
            // _0702_scriviMatriceOtiMan indexes the same rows that are displayed.
            DataTable DTor = dv.ToTable();
            // The sorted copy is imported back into DTmo, so DTmo row positions equal displayed
            // positions.
            DTmo.Rows.Clear();
            for (int i = 0; i < DTor.Rows.Count; i++) DTmo.ImportRow(DTor.Rows[i]);
            _0706_ClearCampiOtiMan();
            // Pages count from 1. With numeroRighe 10, page 2 shows rows 10 to 19.
            int pagine = Convert.ToInt32(lPagOtiMan.Content);
            int inizio = (pagine - 1) * numeroRighe;
            int ip = -1;
            int fine = inizio + numeroRighe;
            // The end is clamped to the table size. A page past the end leaves every control blank
            // after the clear above.
            if (fine > DTor.Rows.Count) fine = DTor.Rows.Count;
            for (int i = inizio; i < fine; i++)
            {
                ip++;
                // liManOti shows the absolute DTmo index, not the position on the page.
                liManOti[ip].Content = i.ToString();
                tOra[ip].Text = DTor.Rows[i]["Orario"].ToString();
                if (DTor.Rows[i]["Tipo"].ToString() == "1")
                {
                    tCommento[ip].Visibility = Visibility.Hidden;
                    for (int j = 1; j <= numeroCampi; j++)
                    {
                        bSqOti[ip, j - 1].Visibility = Visibility.Visible;
                        // TryParse sets squadra to 0 on failure, so an empty cell keeps the blank
                        // content set by the clear, and only squads above 0 get a label.
                        xBool = int.TryParse(DTor.Rows[i]["Squadra" + j.ToString()].ToString(), out squadra);
                        if (squadra > 0) bSqOti[ip, j - 1].Content = squadra.ToString() + " - " + DTor.Rows[i]["Serie" + j.ToString()].ToString();
                    }
                }
                else
                {
                    // Comment rows show their text box and hide all field buttons.
                    // _0702_scriviMatriceOtiMan relies on that hidden or visible state to tell the
                    // two row types apart.
                    tCommento[ip].Visibility = Visibility.Visible;
                    tCommento[ip].Text = DTor.Rows[i]["Commento"].ToString();
                    for (int j = 1; j <= numeroCampi; j++)
                    {
                        bSqOti[ip, j - 1].Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the visible page back into DTmo at the same absolute positions (page offset plus
        /// control index), so it must run before anything that calls _0706_ClearCampiOtiMan or
        /// repaints.
        /// </summary>
        private void _0702_scriviMatriceOtiMan() 
        {
            string testo = "";
            int squadra = 0;
            int pagine = Convert.ToInt32(lPagOtiMan.Content);
            int inizio = (pagine - 1) * numeroRighe;
            for (int i = 0; i < numeroRighe; i++)
            {
                // Controls with an empty time are skipped, so the matching DTmo rows keep their
                // previous values.
                if (tOra[i].Text.Trim() == "") continue;
                // A filled control past the end of the table appends a row. For example, with 12
                // rows on page 2 of 10, control 2 targets index 12 and adds it.
                if ((i + inizio) >= DTmo.Rows.Count) DTmo.Rows.Add();
                DTmo.Rows[i + inizio]["Orario"] = tOra[i].Text;
                // A hidden comment box marks a squad row.
                if (tCommento[i].Visibility == Visibility.Hidden)
                {
                    DTmo.Rows[i + inizio]["Tipo"] = 1;
                    for (int j = 1; j <= numeroCampi; j++)
                    {
                        squadra = 0;
                        // Button text such as "4 - A" splits into "4 " and " A". TryParse accepts
                        // the surrounding spaces, so the squad is 4 and the series is "A". An
                        // empty button gives one part, which stores 0 and "".
                        string[] squa = bSqOti[i, j - 1].Content.ToString().Trim().Split('-');
                        if (squa.Length > 1)
                        {
                            xBool = int.TryParse(squa[0], out squadra);
                            DTmo.Rows[i + inizio]["Squadra" + j.ToString()] = squadra;
                            DTmo.Rows[i + inizio]["Serie" + j.ToString()] = squa[1].Trim();
                        }
                        else
                        {
                            DTmo.Rows[i + inizio]["Squadra" + j.ToString()] = 0;
                            DTmo.Rows[i + inizio]["Serie" + j.ToString()] = "";
                        }
                    }
                    DTmo.Rows[i + inizio]["Commento"] = "";
                }
                else
                {
                    // Comment rows clear every field column, so a row switched from squad to
                    // comment loses its squads.
                    DTmo.Rows[i + inizio]["Tipo"] = 2;
                    DTmo.Rows[i + inizio]["Commento"] = tCommento[i].Text;
                    for (int j = 1; j <= numeroCampi; j++)
                    {
                        DTmo.Rows[i + inizio]["Squadra" + j.ToString()] = 0;
                        DTmo.Rows[i + inizio]["Serie" + j.ToString()] = "";
                    }
                }
            }

        }
        /// <summary>
        /// Saves the manual order: the page check on the visible controls, then the write-back,
        /// then the whole-table check, and finally the controller call with DTmo and the race keys.
        /// Afterwards it reloads from the database, so the screen shows what was stored.
        /// </summary>
        private void _0703_ScriviOtiMan()
        {
            int ret = 0;
            // The page check must run before the write-back so an inconsistent row is not copied
            // into DTmo.
            _07041_ControllaPaginaOtiMan(ref ret);
            if (ret > 0) return;
            _0702_scriviMatriceOtiMan();
            ret = 0;
            _07042_ControllaOtiMan(ref ret);
            if (ret > 0) return;
            DataTable DT = new DataTable();
            DT.Rows.Add();
            DT.Columns.Add("IdGara", typeof(int));
            DT.Rows[0]["IdGara"] = MainWindow.glo.idgara;
            int giorno = 0;
            xBool = int.TryParse(cGiornoOTMAN.Text.ToString(), out giorno);
            // An unreadable day stops here, after DTmo was already updated from the page, and
            // nothing is sent.
            if (giorno == 0) return;
            DT.Columns.Add("Giorno", typeof(int));
            DT.Rows[0]["Giorno"] = giorno;
            DT.Columns.Add("Anno", typeof(int));
            DT.Rows[0]["Anno"] = MainWindow.glo.anno;
            DT.Columns.Add("Gara", typeof(int));
            DT.Rows[0]["Gara"] = MainWindow.glo.gara;
            DT.Columns.Add("N_Campi", typeof(int));
            DT.Rows[0]["N_Campi"] = n_Campi;

            string[] vtxt = new string[8];

            // The returned flag is not checked. The reload follows regardless of the outcome.
            xBool = MainWindow._controller._03C61_ScriviOtiMan(DT, DTmo);

            _070_leggiOtiMan();
        }
        /// <summary>
        /// Checks each visible row for consistency. dato becomes 1 for a time that CheckOra
        /// accepts, and commento becomes 1 when any button holds a squad above 0 or the comment box
        /// has text. The first mismatch shows a message, focuses that time box and returns 1. For
        /// example, "4 - A" with an empty time gives "Orario non inserito".
        /// </summary>
        private void _07041_ControllaPaginaOtiMan(ref int ret)
        {
            int dato = 0;
            int commento = 0;
            int squ=0;
            string ora = "";
            for (int r = 0; r < numeroRighe; r++)
            {
                dato = 0;
                commento = 0;
                if (tOra[r].Text.Trim() != "")
                {
                    // A time that CheckOra rejects (empty result) counts like a missing time, so a
                    // row with data but a bad time also fails.
                    ora = MainWindow._controller.CheckOra(tOra[r].Text.Trim());
                    if (ora != "") dato = 1;
                }
                // The comment-text test sits inside the field loop, so it is evaluated only when
                // numeroCampi is at least 1.
                for (int c = 1; c <= numeroCampi; c++)
                {
                    squ = 0;
                    string[] squa = bSqOti[r, c - 1].Content.ToString().Trim().Split('-');
                    if (squa.Length > 1)
                    {
                        squ = 0;
                        xBool = int.TryParse(squa[0], out squ);
                        if (squ > 0) commento = 1;
                    }
                    if (tCommento[r].Text.Trim() != "") commento = 1;
                }
                if (dato == 0 & commento > 0)
                {
                    ret = 1;
                    MessageBox.Show("Orario non inserito");
                    tOra[r].Focus();
                    return;
                }
                if (dato > 0 & commento == 0)
                {
                    ret = 1;
                    MessageBox.Show("Orario inserito senza dati");
                    tOra[r].Focus();
                    return;
                }
            }
            ret = 0;
        }
        /// <summary>
        /// Always reports 0, so saving continues once the page check passes.
        /// </summary>
        private void _07042_ControllaOtiMan(ref int ret)
        {
            ret = 0;
        }
        private void _0704_Check_Old(ref int ret)
        {
        }
        /// <summary>
        /// Resets the page controls to an empty squad-row state: comment boxes hidden, the first
        /// numeroCampi buttons visible and blank, and the insert panel hidden.
        /// </summary>
        private void _0706_ClearCampiOtiMan()
        {
            for (int i = 0; i < numeroRighe; i++)
            {
                tOra[i].Text = "";
                tCommento[i].Text = "";
                tCommento[i].Visibility = Visibility.Hidden;
                for (int j = 0; j < numeroCampi; j++)
                {
                    bSqOti[i, j].Content = "";
                    bSqOti[i, j].Visibility = Visibility.Visible;
                }
            }
            cvInserisci.Visibility = Visibility.Hidden;
        }
        private void bCmd_Click(object sender, RoutedEventArgs e)
        {
            Button cmd = (sender as Button);
            int ind1 = (int)cmd.Tag;
        }

        private void bLeggiOtiMan_Click(object sender, RoutedEventArgs e)
        {
            _070_leggiOtiMan();
        }
        /// <summary>
        /// Opens the insert panel, which is confirmed by bOKInsRigaOtiMan_Click and closed by
        /// bChiudiInsRigaOtiMan_Click.
        /// </summary>
        private void bInsRigaOtiMan_Click(object sender, RoutedEventArgs e){
            cvInserisci.Visibility=Visibility.Visible;
        }
        private void bScriviOtiMan_Click(object sender, RoutedEventArgs e)
        {
            _0703_ScriviOtiMan();
        }
        private void bOKInsRigaOtiMan_Click(object sender, RoutedEventArgs e) 
        {
            // A time that CheckOra returns as "" or "00:00" is rejected, and the panel stays open.
            string ora = MainWindow._controller.CheckOra(tOraInsRigaOtiMan.Text.ToString());
            if (ora == "" | ora == "00:00")
            {
                MessageBox.Show("Ora Errata");
            }
            else
            {
                // The current page is written back first because _0701_VisuaOtiMan repaints from
                // DTmo. The new row is appended at the end and moves into place by the Orario sort
                // on display.
                _0702_scriviMatriceOtiMan();
                tOraInsRigaOtiMan.Text = ora;
                DTmo.Rows.Add();
                int riga = DTmo.Rows.Count - 1;
                DTmo.Rows[riga]["Orario"] = ora;
                // DataTable column lookup by name falls back to a case-insensitive match, so
                // "tipo" reaches the Tipo column.
                if (rbManOti1.IsChecked == true)
                {
                    DTmo.Rows[riga]["tipo"] = 1;
                }
                else
                {
                    DTmo.Rows[riga]["tipo"] = 2;
                }
                cvInserisci.Visibility = Visibility.Hidden;
                _0701_VisuaOtiMan();
            }
        }
        private void bChiudiInsRigaOtiMan_Click(object sender, RoutedEventArgs e)
        {
            cvInserisci.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Page changes validate and write back the current page first. An invalid row keeps the
        /// user on the same page.
        /// </summary>
        private void bPagIndietro_Click(object sender, RoutedEventArgs e)
        {
            int re = 0;
            _07041_ControllaPaginaOtiMan(ref  re);
            if (re > 0)return;
            _0702_scriviMatriceOtiMan();
            int pagine=Convert.ToInt32(lPagOtiMan.Content);
            // The page number stops at 1.
            if (pagine > 1) pagine = pagine - 1;
            lPagOtiMan.Content = pagine.ToString();
            _0701_VisuaOtiMan();
        }
        /// <summary>
        /// There is no upper bound. A page past the data shows blank rows that the write-back
        /// appends to DTmo once they are filled.
        /// </summary>
        private void bPagAvanti_Click(object sender, RoutedEventArgs e)
        {
            int re = 0;
            _07041_ControllaPaginaOtiMan(ref  re);
            if (re > 0)return;
            _0702_scriviMatriceOtiMan();
            int pagine = Convert.ToInt32(lPagOtiMan.Content);
            pagine = pagine + 1;
            lPagOtiMan.Content = pagine.ToString();
            _0701_VisuaOtiMan();
        }
        /// <summary>
        /// Swaps squads with two clicks. The first click stores "page/time/column" in lSqPos and
        /// the button text in lSqCon. The second click puts the clicked button's squad into the
        /// first position and the stored squad into the clicked position.
        /// </summary>
        private void bSqOti_Click(object sender, RoutedEventArgs e) 
        {
            int squa = 0;
            int ordSqa = 0;
            int ncampo = 0;
            int camSqa = 0;
            int squadra = 0;
            int rigaCon = 0;
            string serieSqa = "";
            string serie = "";
            string oriSqa = "";
            string tag = "";
            string oriCon = "";
            Button cmd = (sender as Button);
            // An empty lSqPos means no squad is pending, so this click selects the source.
            if (lSqPos.Content.ToString().Trim() == "")
            {
                // The first part of Tag is used as the row index into tOra, and the second part as
                // the zero-based field index. The stored column is one higher, matching the
                // Squadra1-based column names.
                tag = cmd.Tag.ToString();
                string[] dati = tag.Split('/');
                xBool = int.TryParse(dati[0].ToString().Trim(), out ncampo);
                xBool = int.TryParse(dati[1].ToString().Trim(), out ordSqa);
                // Stores the selection as, for example, "2/08:00/1" for page 2, time 08:00, field
                // 1.
                lSqPos.Content = lPagOtiMan.Content?.ToString() + "/" + tOra[ncampo].Text + "/" + (ordSqa + 1).ToString();
                lSqCon.Content = cmd.Content.ToString();
            }
            else
            {
                // The page is written back first so the swap works on current data and the repaint
                // keeps other edits.
                _0702_scriviMatriceOtiMan();
                string[] datipos = lSqPos.Content.ToString().Trim().Split('/');
                if (datipos.Length > 2)
                {
                    int pagsqadac = 0;
                    xBool = int.TryParse(datipos[0].ToString().Trim(), out pagsqadac);
                    oriSqa = datipos[1].ToString().Trim();
                    xBool = int.TryParse(datipos[2].ToString().Trim(), out ordSqa);
                    int mu = (pagsqadac - 1) * numeroRighe;
                    string[] datisqa = lSqCon.Content.ToString().Trim().Split('-');
                    if (datisqa.Length > 1)
                    {
                        xBool = int.TryParse(datisqa[0].ToString().Trim(), out squa);
                        serieSqa = datisqa[1].ToString().Trim();
                    }
                    int paginadac = Convert.ToInt32(lPagOtiMan.Content);
                    int mun = (paginadac - 1) * numeroRighe;
                    // The target row and field come from the clicked button's Tag. The target time
                    // is read from the current page, so a target without a time is rejected and
                    // the selection stays pending.
                    string[] dati = cmd.Tag.ToString().Trim().Split('/');
                    xBool = int.TryParse(dati[0].ToString().Trim(), out rigaCon);
                    oriCon = tOra[rigaCon].Text;
                    if (oriCon == "")
                    {
                        MessageBox.Show("Immettere orario e cliccare nuovamente");
                        return;
                    }
                    xBool = int.TryParse(dati[1].ToString().Trim(), out camSqa);
                    camSqa++;
                    squadra = 0;
                    serie = "";
                    // An empty target button leaves squadra 0 and an empty serie, so moving onto
                    // an empty slot leaves the source slot empty.
                    string[] datisq = cmd.Content.ToString().Trim().Split('-');
                    if (datisq.Length > 1)
                    {
                        xBool = int.TryParse(datisq[0].ToString().Trim(), out squadra);
                        serie = datisq[1].ToString().Trim();
                        string xx = cmd.Content.ToString();
                    }
                    // ins records whether any squad row already has the target time.
                    int ins = 0;
                    // Example: source 08:00 field 1 "4 - A" and target 08:30 field 2 "7 - B" give
                    // Squadra1 = 7 and Serie1 = B on the 08:00 row, and Squadra2 = 4 and Serie2 =
                    // A on the 08:30 row. When source and target are the same cell, the second
                    // assignment wins and nothing changes.
                    for (int i = 0; i < DTmo.Rows.Count; i++)
                    {
                        if (DTmo.Rows[i]["tipo"].ToString() == "1" & DTmo.Rows[i]["Orario"].ToString() == oriSqa)
                        {
                            DTmo.Rows[i]["Squadra" + ordSqa.ToString()] = squadra;
                            DTmo.Rows[i]["Serie" + ordSqa.ToString()] = serie;
                        }
                        if (DTmo.Rows[i]["tipo"].ToString() == "1" & DTmo.Rows[i]["Orario"].ToString() == oriCon)
                        {
                            DTmo.Rows[i]["Squadra" + camSqa.ToString()] = squa;
                            DTmo.Rows[i]["Serie" + camSqa.ToString()] = serieSqa;
                            ins = 1;
                        }
                    }
                    // Without a squad row for the target time, a new Tipo 1 row is appended with
                    // only the moved squad. The sort on the next display puts it in order.
                    if (ins == 0)
                    {
                        DTmo.Rows.Add();
                        DTmo.Rows[DTmo.Rows.Count - 1]["Squadra" + camSqa.ToString()] = squa;
                        DTmo.Rows[DTmo.Rows.Count - 1]["Serie" + camSqa.ToString()] = serieSqa;
                        DTmo.Rows[DTmo.Rows.Count - 1]["Orario"] = oriCon;
                        DTmo.Rows[DTmo.Rows.Count - 1]["Tipo"] = 1;
                    }
                    lSqPos.Content = "";
                    lSqCon.Content = "";
                    _0701_VisuaOtiMan();
                }
            }
        }
        private void cGiornoVisSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Colours each generated row of dgVisSort from the first column of DTvisSort at the same
        /// index, so the grid items must follow DTvisSort order.
        /// </summary>
        private void CreaColori()
        {
            string riferimento = "";
            for (int i = 0; i < dgVisSort.Items.Count; i++)
            {
                DataRowView row = (DataRowView)dgVisSort.Items[i];  // Each row is a DataRowView
                // ContainerFromIndex returns null for rows that have no container yet, and those
                // rows keep their current background.
                DataGridRow rowContainer = (DataGridRow)dgVisSort.ItemContainerGenerator.ContainerFromIndex(i);
                if (rowContainer != null)
                {
                    // For example, "G.2M" gives cyan, "Team" gives yellow, an empty value or "G.1"
                    // gives light green, and any unlisted value gives white.
                    riferimento = DTvisSort.Rows[i][0].ToString();
                    switch (riferimento)
                    {
                        case "":
                        case "G.1":
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.LightGreen);
                                break;
                            }
                        case "G.1M":
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.LightYellow);
                                break;
                            }
                        case "G.1P":
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.Yellow);
                                break;
                            }
                        case "G.2M":
                        case "G.M":
                        case "G.2":
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.Cyan);
                                break;
                            }
                        case "G.2P":
                        case "G.P":
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.LightGreen);
                                break;
                            }
                        case "Team":
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.Yellow);
                                break;
                            }
                        default:
                            {
                                rowContainer.Background = new SolidColorBrush(Colors.White);
                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the row's cells presenter and then the cell at columnIndex. Nothing changes if
        /// either one has not been generated.
        /// </summary>
        private void SetCellBackground(DataGridRow row, int columnIndex, Brush color)
        {
            DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (presenter != null)
            {
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
                if (cell != null)
                {
                    cell.Background = color;
                }
            }
        }
        /// <summary>
        /// Prints the draw for the day in tGiornoVisSort. It refills the draw table, lets the
        /// controller write it, then starts an external print program.
        /// </summary>
        private void bStampaSorteggio_Click(object sender, RoutedEventArgs e)
        {
            string ftiratore = MainWindow.glo.tipoStampa;
            int giorno = 1;
            // TryParse overwrites the default 1 with 0 when the text is not a number.
            xBool = int.TryParse(tGiornoVisSort.Text, out giorno);
            DataTable DT = _037_VisualizzaSorteggio(giorno);
            if (DT.Rows.Count > 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                bool bs = false;
                if (MainWindow.glo.squadrePrefissate == 1) bs = true;
                MainWindow._controller._03C72_StampaSorteggio(MainWindow.glo.anno, MainWindow.glo.gara, giorno, bs, DT);
                System.Diagnostics.Process stampa = new System.Diagnostics.Process();
                // The program path comes from the Path key of section Generale in
                // gestgarecstampe.ini.
                string percorso = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                stampa.StartInfo.FileName = percorso;
                // The arguments are a pipe-separated command that ends with the print type,
                // encoded as UTF-8 bytes and then Base64, so the separators and text pass as a
                // single argument.
                byte[] lancio = Encoding.UTF8.GetBytes("0|visualsort|0||" + ftiratore);
                stampa.StartInfo.Arguments = Convert.ToBase64String(lancio);
                stampa.Start();
                // The override is set to the arrow cursor rather than cleared, so the page keeps
                // forcing an arrow afterwards.
                Mouse.OverrideCursor = Mouse.OverrideCursor = Cursors.Arrow;
            }

        }
        /// <summary>
        /// The draw for the typed day is shown, then the timer is started once the grid has been
        /// refilled.
        /// </summary>
        private void bVisualizzaSorteggio_Click(object sender, RoutedEventArgs e)
        {
            int ng = 1;
            xBool = int.TryParse(tGiornoVisSort.Text, out ng);
            _037_VisualizzaSorteggio(ng);
            // The day is 0 if the text is not a number.
            timer.Start();
        }
        /// <summary>
        /// On Enter, searches the shooter for the box whose index is in Tag, then moves focus to
        /// the next box if it exists within massimoCompBatteria and is visible.
        /// </summary>
        private void tNome_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox cmd = sender as TextBox;
            int buttonIndex = (int)cmd.Tag;
            int pressedKey = KeyInterop.VirtualKeyFromKey(e.Key);
            // Keys are compared by virtual-key code, so only Enter triggers the search.
            if (pressedKey == KeyInterop.VirtualKeyFromKey(Key.Enter))
            {
                string testo = tNome[buttonIndex].Text.ToString().Trim();
                _01_cercaTiratore(buttonIndex);
                if (buttonIndex < (MainWindow.glo.massimoCompBatteria - 1))
                {
                    if (tNome[buttonIndex + 1].Visibility == Visibility.Visible)
                    {
                        // Focus is moved through the dispatcher at Input priority, so it happens
                        // after the current key event has finished.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            tNome[buttonIndex + 1].Focus();
                            Keyboard.Focus(tNome[buttonIndex + 1]);
                        }), System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
            }
        }

        /// <summary>
        /// Enter in the squad box reloads the same data as the read button.
        /// </summary>
        private void tSquadra_KeyDown(object sender, KeyEventArgs e)
        {
            int pressedKey = KeyInterop.VirtualKeyFromKey(e.Key);
            if (pressedKey == KeyInterop.VirtualKeyFromKey(Key.Enter)) _01_LeggiImpegno();
        }
        private void cGiornoOT_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cGiornoImpegno_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Unreadable text becomes 0, then -1, and is clamped to day 1. Each step refreshes the
        /// draw and restarts the timer.
        /// </summary>
        private void bVIndietro_Click(object sender, RoutedEventArgs e)
        {
            int giorno;
            xBool = int.TryParse(tGiornoVisSort.Text.ToString(), out giorno);
            giorno--;
            if (giorno < 1) giorno = 1;
            tGiornoVisSort.Text = giorno.ToString();
            _037_VisualizzaSorteggio(giorno);
            timer.Start();
        }

        /// <summary>
        /// There is no upper limit on the day, and unreadable text becomes day 1.
        /// </summary>
        private void bVAvanti_Click(object sender, RoutedEventArgs e)
        {
            int giorno;
            xBool = int.TryParse(tGiornoVisSort.Text.ToString(), out giorno);
            giorno++;
            tGiornoVisSort.Text = giorno.ToString();
            _037_VisualizzaSorteggio(giorno);
            timer.Start();
        }
    }
}
