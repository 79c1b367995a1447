/*
 * Prepares the registrations page for the competition picked in the main window (year and
 * competition number held in MainWindow.glo). Page_Loaded does the work in a fixed order: it sets
 * the Italian culture, fills every label from Resource, reads the competition through
 * MainWindow._controller, and shows or hides controls from the competition record and the global
 * flags. It then fills the category, qualification, nation, status and sex lists and computes the
 * event length and today's day number. Finally it clears and refills the registration, gun,
 * cartridge and special-ranking data. Online registrations are loaded, through leggigiorni, only
 * when a programma2 row exists for the competition.
 */
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View.Resources;
using GestGareC_View.Userconrol;
using Microsoft.Win32;
using MimeKit.Cryptography;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static GestGareC_Model.GestGareC_Model;
using static GestGareC_Utility.GestGareC_Utility;
using static GestGareC_View.Iscrizioni;
using MessageBox = System.Windows.MessageBox;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Iscrizioni.xaml
    /// </summary>
    public partial class Iscrizioni : Page, Interface1
    {
        /// <summary>
        /// Number of calendar days the competition spans, counting both ends, computed in
        /// Page_Loaded from Data_Inizio and Data_Fine.
        /// </summary>
        private int giorniDiDifferenza = 1;
        /// <summary>
        /// 1-based index of today inside the competition days; it is reset to 1 when today falls
        /// outside the event.
        /// </summary>
        private int oggi = 1;
        /// <summary>
        /// Numeric Id of the competition record, read from the Id column in Page_Loaded.
        /// </summary>
        int idProgramma = 0;
        private UserController _controller;
        /// <summary>
        /// Specialty code taken from the competition record; its description is shown in
        /// lSpecialita.
        /// </summary>
        private string codice_specialita = "";

        /// <summary>
        /// Trimmed value of the Reiscrizione column of the competition record.
        /// </summary>
        private string reiscrizione = "";
        private int progressivoreiscrizione = 0;
        /// <summary>
        /// Set to true only at the very end of Page_Loaded, so it stays false if the competition is
        /// not found and loading stops early.
        /// </summary>
        bool isload = false;
        bool xBool = true;
        /// <summary>
        /// Nations read from TABNAZIONI ordered by code; its rows feed cCodNaz as
        /// "Codice-Descrizione" items after a leading blank entry.
        /// </summary>
        DataTable tNaz = new DataTable();
        private DataTable dtIscrittiIOL = new DataTable();
        bool leggo = false;
        string idgara = "";
        private DataTable dtRiepilogoIOL = new DataTable();
        /// <summary>
        /// Bound as ItemsSource of cClassificheSpeciali in Page_Loaded, so changes to this
        /// collection show up in that combo.
        /// </summary>
        private ObservableCollection<ClassificheSpeciali> ListaTipiGara = new ObservableCollection<ClassificheSpeciali>();
        private bool importazione = false;
        object pagine;

        public Iscrizioni()
        {
            InitializeComponent();
        }

        // COMUNICAZIONI CON IL CONTROLLER
        public void SetController(UserController controller)
        {
            // Stores the controller passed in; the loading code in Page_Loaded calls the static
            // MainWindow._controller instead.
            _controller = controller;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The hosting window is cast with "as", so a host that is not a MainWindow yields null
            // and the print-type reset is skipped.
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.RipristinaTipoStampa();
            }

            // Both UI and formatting culture of the current thread are set to Italian before any
            // text or date is produced.
            CultureInfo cultura = new CultureInfo("it");

            Thread.CurrentThread.CurrentUICulture = cultura;
            Thread.CurrentThread.CurrentCulture = cultura;
            // The pattern is changed on the same instance already assigned to the thread, so short
            // dates on this thread come out as dd/MM/yyyy.
            cultura.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lAnno1.Content = Resource.Anno;
            lGara1.Content = Resource.Gara;
            lSpecialità.Content = Resource.Specialità;
            tabIscrizioni.Header = Resource.Iscrizioni;
            lCognomeNome.Content = Resource.Cognome_Nome;
            lTessera.Content = Resource.Tessera;
            lDatadiNascita.Content = Resource.Data_di_Nascita;
            lSocietà.Content = Resource.Societa;
            lRegione.Content = Resource.Regione;
            lCategoria.Content = Resource.Categoria;
            lQualifica.Content = Resource.Qualifica;
            lFucile.Content = Resource.Fucile;
            lCartucce.Content = Resource.Cartucce;
            labelSquadra.Content = Resource.Squadra;
            lIscrizione.Content = Resource.Iscrizione;
            lSconto.Content = Resource.Sconto;
            lSocio.Content = Resource.Socio;
            lServizio.Content = Resource.Servizio;
            lCampo.Content = Resource.Campo;
            lGS.Content = Resource.Gruppo_Sorteggio;
            labelNazione.Content = Resource.Nazione;
            labelClaSpeciali.Content = Resource.Classifiche_Speciali;
            labelRei.Content = Resource.Reisc__Reiscrizione_;
            lSesso.Content = Resource.Sesso;
            lCalibro.Content = Resource.Calibro;
            labelCatSquadra.Content = Resource.Categ__categoria_;
            chEscludeReintegro.Content = Resource.Esclude_da_Reintegro;
            bRei.Content = Resource.Reiscrizione;
            lProgressivo1.Content = Resource.Progressivo;
            lPettorale1.Content = Resource.Pettorale;
            lSquadra.Content = Resource.Squadra;
            lPosizione.Content = Resource.Posizione;
            chiudiSquadra.Content = Resource.Chiudi_sq_;
            situazioneSquadre.Content = Resource.Posizionamento_Manuale;
            // The resource text carries literal backslash-n sequences, which are turned into real
            // line breaks for the button caption.
            bCambioPosizione.Content = Resource.Apre_Situazione_per__10__Cambio_Posizione.Replace("\\n", Environment.NewLine);
            rbMattino.Content = Resource.Mattina;
            rbPomeriggio.Content = Resource.Pomeriggio;
            chIsc2g.Content = Resource.Iscritto_2_giorno;
            labelMattina.Content = Resource.Mattina;
            labelPomeriggio.Content = Resource.Pomeriggio;
            l1Giorno.Content = Resource._1_giorno;
            label2giorno.Content = Resource._2_giorno;
            labelCritSqu.Content = Resource.Tipologia;
            label_Copy1.Content = Resource.Messaggio24;
            lMess.Content = Resource.Messaggio25;
            lMess_Copy.Content = Resource.Messaggio26;

            // tab iscritti
            tabIscritti.Header = Resource.Lista_Iscritti;
            lCognomeNome1.Content = Resource.Cognome_Nome;
            bFiltra.Content = Resource.Filtra;

            // tab iscrizioni on line
            tabIscrizioniIOL.Header = Resource.Iscrizioni_OnLine;
            lGiorno.Content = Resource.Giorno;
            lOrdinediStampa.Content = Resource.Ordine_di_Stampa;
            lFiltro.Content = Resource.Filtro;
            lTotaleIscritti.Content = Resource.Totale_Iscritti;

            // tab iscritti per matt-pom
            tabIscrittipermatt_pomegiorno.Header = Resource.Iscritti_per_matt_pom_e_giorno;
            lMat1.Content = Resource._1_giorno_Mattina;
            lPom1.Content = Resource._1_giorno_Pomeriggio;
            lMat2.Content = Resource._2_giorno_Mattina;
            lPom2.Content = Resource._2_giorno_Pomeriggio;

            // tab iscritti casuali
            TabIscritticasualipertest.Header = Resource.Iscritti_casuali_per_test;
            lMessaggio27.Content = Resource.Messaggio27;
            lCategoria1.Content = Resource.Categoria;
            lQualifica1.Content = Resource.Qualifica;
            lISCRITTI_INDIVIDUALI.Content = Resource.ISCRITTI_INDIVIDUALI;
            chNazioni.Content = Resource.Inserisci_Nazioni;
            lNiscrittidagenerare.Content = Resource.N_iscritti_da_generare;
            bGeneraIscrittiCasuali.Content = Resource.Genera_iscritti_individuali;
            lISCRITTICONSQUADRENONPREFISSATE.Content = Resource.ISCRITTI_CON_SQUADRE_NON_PREFISSATE;
            lNiscrittidagenerare2.Content = Resource.N_iscritti_da_generare;
            lNsquadre.Content = Resource.N_squadre;
            bGeneraIscrittiSquadre.Content = Resource.Genera_iscritti_con_squadre;
            lISCRITTICONSQUADREPREFISSATE.Content = Resource.ISCRITTI_CON_SQUADRE_PREFISSATE;
            lNsquadredagenerare.Content = Resource.N_squadre_da_generare;
            lNcomponentisquadra.Content = Resource.N_componenti_squadra;
            bGeneraIscrittiSquadrePre.Content = Resource.Genera_iscritti_con_squadre_prefissate;
            labelMixedTeam.Content = Resource.Messaggio28;
            lNcoppiedagenerare.Content = Resource.N_coppie_da_generare;
            bGeneraMixedTeam.Content = Resource.Genera_squadre_Mixed_Team;
            lCat.Content = Resource.Messaggio29;
            bEliminaIscritti.Content = Resource.Elimina_tutti_gli_iscritti;

            // Reused as the SQL text for the nation query and later for the status query.
            string c = "";
            lGara.Content = MainWindow.glo.gara;
            lAnno.Content = MainWindow.glo.anno;
            lProgressivo_Last.Visibility = Visibility.Visible;


            DataTable daTutti = new DataTable();
            DataTable daDisciplineArchi = new DataTable();
            DataTable daPrenotazioni = new DataTable();
            DataTable daCategorie = new DataTable();
            DataTable daQualifiche = new DataTable();
            DataTable DaFucili = new DataTable();

            // LeggiGara fills the six tables passed by ref; only daTutti, daCategorie and
            // daQualifiche are read in this method.
            bool ok = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref daTutti, ref  daDisciplineArchi,
                                                                        ref daCategorie, ref daQualifiche, ref daPrenotazioni, ref DaFucili);
            // When the competition cannot be read the user is told, and the rest of the page
            // setup, including isload, is skipped.
            if (ok == false)
            {
                MessageBox.Show("La gara non esiste in archivio");
                return;
            }

            // From here on the first row of daTutti is treated as the competition record.
            reiscrizione = daTutti.Rows[0]["Reiscrizione"].ToString().Trim();

            // A value of "S" in Individuale shows the team, team-category and team-criterion
            // controls. Any other value hides them and loads the team combo through
            // _01_caricaComboSquadre.
            if (daTutti.Rows[0]["Individuale"].ToString().Trim() == "S")
            {
                cSquadra.Visibility = Visibility.Visible;
                tCatSquadra.Visibility = Visibility.Visible;
                cbCriterioSquadra.Visibility = Visibility.Visible;
                labelSquadra.Visibility = Visibility.Visible;
                labelCatSquadra.Visibility = Visibility.Visible;
                tDesCatSquadra.Visibility = Visibility.Visible;
                labelCritSqu.Visibility = Visibility.Visible;
            }
            else
            {
                cSquadra.Visibility = Visibility.Hidden;
                tCatSquadra.Visibility = Visibility.Hidden;
                cbCriterioSquadra.Visibility = Visibility.Hidden;
                labelSquadra.Visibility = Visibility.Hidden;
                labelCatSquadra.Visibility = Visibility.Hidden;
                tDesCatSquadra.Visibility = Visibility.Hidden;
                labelCritSqu.Visibility = Visibility.Hidden;
                _01_caricaComboSquadre();
            }

            // Only the test-generation list gets the "TUTTE" entry, placed ahead of the
            // categories, which are taken from column 1 of daCategorie.
            cCategoria_Test.Items.Add("TUTTE");


            for (int i = 0; i < daCategorie.Rows.Count; i++)
            {
                cCategoria.Items.Add(daCategorie.Rows[i][1].ToString().Trim());
                cCategoria_Test.Items.Add(daCategorie.Rows[i][1].ToString().Trim());
            }

            // The test qualification list starts with a blank and "TUTTE". The main list starts
            // with a blank only, so a registration can be left without a qualification.
            cQualifica_Test.Items.Add("");
            cQualifica_Test.Items.Add("TUTTE");

            cQualifica.Items.Add("");

            for (int j = 0; j < daQualifiche.Rows.Count; j++)
            {
                cQualifica.Items.Add(daQualifiche.Rows[j][1].ToString().Trim());
                cQualifica_Test.Items.Add(daQualifiche.Rows[j][1].ToString().Trim());
            }

            // The stored specialty code is turned into its description through the controller.
            lSpecialita.Content = MainWindow._controller._90D01_desSpe(daTutti.Rows[0]["Specialita"].ToString());
            codice_specialita = daTutti.Rows[0]["Specialita"].ToString();

            // The re-registration field and its button appear only when the global Reiscrizione
            // flag is set.
            if (MainWindow.glo.Reiscrizione)
            {
                labelRei.Visibility = Visibility.Visible;
                tReiscrizione.Visibility = Visibility.Visible;
                bRei.Visibility = Visibility.Visible;
            }
            else
            {
                labelRei.Visibility = Visibility.Hidden;
                tReiscrizione.Visibility = Visibility.Hidden;
                bRei.Visibility = Visibility.Hidden;
            }

            if (MainWindow.glo.bibNumber)
            {
                lbibNumber.Visibility  = Visibility.Visible;
                tbibNumber.Visibility = Visibility.Visible;
            }
            else
            {
                lbibNumber.Visibility = Visibility.Hidden;
                tbibNumber.Visibility = Visibility.Hidden;
            }

            // Only competitions of type "I" use nations, so the nation list is rebuilt and shown
            // only in that case.
            if (MainWindow.glo.tipoCompetizione == "I")
            {
                cCodNaz.Items.Clear();
                c = "Select * from gestgaredb.TABNAZIONI ORDER BY CODICE";
                tNaz = MainWindow._controller.EseguiQuery(c);
                cCodNaz.Items.Add("");
                if (tNaz.Rows.Count > 0)
                {
                    for (int k = 0; k < tNaz.Rows.Count; k++)
                    {
                        cCodNaz.Items.Add(tNaz.Rows[k]["Codice"].ToString() + "-" + tNaz.Rows[k]["Descrizione"].ToString());
                    }
                }
                labelNazione.Visibility = Visibility.Visible;
                cCodNaz.Visibility = Visibility.Visible;
            }
            else
            {
                labelNazione.Visibility = Visibility.Hidden;
                cCodNaz.Visibility = Visibility.Hidden;
            }

            lMess.Visibility = Visibility.Hidden;
            // When drawing is enabled, Tracking is checked for day 1 of this competition, and
            // lMess becomes visible only if its sorteggio value is true. lMess is hidden just
            // before, so a missing row leaves it hidden.
            if (MainWindow.glo.sorteggio == 1)
            {
                string q = "select sorteggio from Tracking where IdGara=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=1";
                DataTable rd = MainWindow._controller.EseguiQuery(q);
                if (rd.Rows.Count > 0)
                {
                    if (Convert.ToBoolean(rd.Rows[0][0]) == true) lMess.Visibility = Visibility.Visible;
                }
                rd.Dispose();
            }


            // A value of NGruppoSorteggio that is empty or not numeric leaves the limit at 0,
            // which hides the drawing-group controls. For example, a value of 4 shows "4" as the
            // maximum and loads the group combo.
            int limiteMaxGruppo = 0;
            ok = int.TryParse(daTutti.Rows[0]["NGruppoSorteggio"].ToString(), out limiteMaxGruppo);

            if (limiteMaxGruppo > 0)
            {
                lMaxGS.Content = limiteMaxGruppo.ToString();
                lMaxGS.Visibility = Visibility.Visible;
                labelMax.Visibility = Visibility.Visible;
                lGS.Visibility = Visibility.Visible;
                cGruppoSorteggio.Visibility = Visibility.Visible;
                _01_caricaComboGruppiSorteggio();
            }
            else
            {
                lMaxGS.Content = "0";
                lMaxGS.Visibility = Visibility.Hidden;
                labelMax.Visibility = Visibility.Hidden;
                lGS.Visibility = Visibility.Hidden;
                cGruppoSorteggio.Visibility = Visibility.Hidden;
            }

            if (MainWindow.glo.Reintegro)
                chEscludeReintegro.Visibility = Visibility.Visible;
            else
                chEscludeReintegro.Visibility = Visibility.Hidden;
                
            //status

            c = "Select * from gestgaredb.TABSTATUS ORDER BY CODICE";
            // Status items are built as "Codice-DesBreve: Descrizione" after a leading blank
            // entry; the list is cleared first.
            DataTable status = MainWindow._controller.EseguiQuery(c);
            cStatus.Items.Clear();
            cStatus.Items.Add("");
            if (status.Rows.Count > 0)
            {
                for (int k = 0; k < status.Rows.Count; k++)
                {
                    cStatus.Items.Add(status.Rows[k]["Codice"].ToString() + "-" + status.Rows[k]["DesBreve"].ToString() + ": " + status.Rows[k]["Descrizione"].ToString());
                }
            }
            // The competition Id is shown in a label and kept both as text (idgara) and as an
            // integer (idProgramma).
            lIdProgramma.Content = daTutti.Rows[0]["Id"];
            idgara = daTutti.Rows[0]["Id"].ToString().Trim();
            idProgramma = System.Convert.ToInt32(daTutti.Rows[0]["Id"]);
            // Example: a start on the 10th and an end on the 12th of the same month give a span of
            // 2 days, so giorniDiDifferenza is 3.
            TimeSpan span = System.Convert.ToDateTime(daTutti.Rows[0]["Data_Fine"]) - System.Convert.ToDateTime(daTutti.Rows[0]["Data_Inizio"]);
            giorniDiDifferenza = span.Days + 1;
            // With the same dates, today being the 11th gives 1 + 1 = 2. A day before the start
            // gives a negative result and a day after the end gives more than 3; both are reset to
            // 1 by the next check.
            TimeSpan span2 = DateTime.Today - System.Convert.ToDateTime(daTutti.Rows[0]["Data_Inizio"]);
            oggi = span2.Days + 1;
            if (oggi < 1 | oggi > giorniDiDifferenza) oggi = 1;

            // The region code can be typed in only for SG competitions; otherwise it is read-only.
            if (MainWindow.glo.GaraSG) tCodReg.IsReadOnly = false; else tCodReg.IsReadOnly = true;
            cClassificheSpeciali.ItemsSource = ListaTipiGara;
            cSesso.Items.Add("M");
            cSesso.Items.Add("F");

            // The morning/afternoon and second-day panels follow the MatPom and Isc_2Giorno global
            // flags.
            if (MainWindow.glo.MatPom) CvMatPom.Visibility = Visibility.Visible; else CvMatPom.Visibility = Visibility.Hidden;
            if (MainWindow.glo.Isc_2Giorno) CvIsc2g.Visibility = Visibility.Visible; else CvIsc2g.Visibility = Visibility.Hidden;

            // The registration fields are cleared before the lists are filled, and the populate
            // helpers then run in this order.
            _02_ClearIscritti();
            popolaiscritti();
            popolafucili();
            popolacartucce();
            popolaclassifichespeciali();

            // The day list and the online registrations are loaded only when programma2 has a row
            // for this year and competition.
            string q1 = "select * from gestgaredb.programma2 where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            DataTable rd1 = MainWindow._controller.EseguiQuery(q1);
            if (rd1.Rows.Count > 0)
            {
                // The day combo is filled and its first day selected before the online
                // registrations are loaded.
                leggigiorni();
                popolaiscrittiiol();
            }

            // Marks the end of loading; this is reached only when the competition was found.
            isload = true;
        }

        private void leggigiorni()
        {
            // Dates are formatted as yyyy-MM-dd by the database so they can be parsed with an
            // exact format, whatever the thread culture set in Page_Loaded.
            string query = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d') from gestgaredb.programma where Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            DataTable rs = MainWindow._controller.EseguiQuery(query);
            if (rs.Rows.Count > 0)
            {
                // ParseExact throws if the returned text does not match yyyy-MM-dd, for example
                // when the date column is null.
                DateTime start = DateTime.ParseExact(rs.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
                DateTime final = DateTime.ParseExact(rs.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);

                // Adds one item per day, start and end included. A start on the 10th and an end on
                // the 12th give three items, and an end before the start adds none.
                for (DateTime currentDate = start; currentDate <= final; currentDate = currentDate.AddDays(1))
                {
                    cGiorno.Items.Add(currentDate.ToString("yyyy-MM-dd"));
                }
                // Selects the first competition day; with no programma row the combo is left
                // untouched.
                cGiorno.SelectedIndex = 0;
            }
        }
    }
}
