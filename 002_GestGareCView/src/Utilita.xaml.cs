/*
 * Lets the operator pick a competition through a selection dialog and then run one of three
 * operations chosen in a combo box. The first operation reads the competition from the gestgaredb
 * tables through MainWindow._controller.Seleziona and writes it into an Access .mdb file over
 * OleDb, one table at a time and one insert command per source row. The selection handler must run
 * first, because ribalta reads the year and number from tAnno and tGara and stops when they are
 * not numbers. Two helpers are also shown: one writes a DataTable as nested XML elements and
 * advances a progress bar, and one turns a string into a literal for a MySQL statement.
 */
using GestGareC_Controller;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.Odbc;
using System.Data.OleDb;
using GestGareC_Model;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Utilita.xaml
    /// </summary>
    public partial class Utilita : Page
    {
        string anno = "";
        string gara = "";
        string denominazione = "";
        public Utilita()
        {
                     
            InitializeComponent();
        }

        /// <summary>
        /// Clears GP.anno, GP.gara and GP.denominazione, opens SelezionaGara modally, then copies
        /// those fields into tAnno, tGara and lDenominazione. ShowDialog blocks until the dialog
        /// closes, so the values copied are the ones present after it closes. Clearing the fields
        /// first means a dialog that sets nothing leaves the boxes empty rather than showing an
        /// earlier choice. Clearing them again afterwards stops the values from carrying over into
        /// the next use.
        /// </summary>
        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
            SelezionaGara scegligara = new SelezionaGara();
            scegligara.ShowDialog();
            tAnno.Text = GP.anno;
            tGara.Text = GP.gara;
            lDenominazione.Content = GP.denominazione;
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
        }

        /// <summary>
        /// "Esporta vs GestGare": writes the competition chosen on the page (tAnno/tGara) into the archive of the old
        /// GestGare, C:\GestGare\GestGare.mdb, in the tables and columns that the import from GestGare reads back
        /// (ImportaIscrittiDaGestGare, ImportazioneMassivaGestGare): programma, iscrizioni, risultati, batterie, gruppiclassifiche,
        /// SequenzaCampi, gruppisquadre, CriteriSquadre, premi, SeqImpostata and tracking.
        /// In the archive it takes the year and number in tAnnoGG/tGaraGG when both are given, else its own; a
        /// year and number the archive already holds are not written again.
        /// </summary>
        private void ribalta()
        {
            DataTable programma;
            DataTable iscrizioni;
            DataTable batterie;
            DataTable righe;
            DataTable elenco;
            DataSet archivio;
            OleDbConnection cn;
            OleDbCommand comando;
            string[] colonne;
            string idgara;
            string campoSequenza;
            string annoArchivio;
            int garaArchivio;
            int barrage;
            int americano;

            // Both boxes must hold integers. Empty boxes, as bCerca_Click leaves them when nothing
            // is chosen, end the export here without touching the archive.
            if (!int.TryParse(tAnno.Text.Trim(), out int annoNumero) || !int.TryParse(tGara.Text.Trim(), out int garaNumero))
            {
                MessageBox.Show("Prego selezionare la gara");
                return;
            }
            annoArchivio = annoNumero.ToString();
            garaArchivio = garaNumero;
            // The archive key is replaced only when both GG boxes parse. For example, with tAnno
            // 2023, tGara 15, tAnnoGG 2024 and tGaraGG empty, the archive rows are still written
            // as 2023 / 15.
            if (int.TryParse(tAnnoGG.Text.Trim(), out int annoGG) && int.TryParse(tGaraGG.Text.Trim(), out int garaGG))
            {
                annoArchivio = annoGG.ToString();
                garaArchivio = garaGG;
            }
            // The source is always looked up by the page's own year and number; the GG values only
            // change what is written to the archive.
            programma = MainWindow._controller.Seleziona("Select * from gestgaredb.programma where Anno = @p0 and Gara = @p1", annoNumero, garaNumero);
            if (programma == null || programma.Rows.Count == 0)
            {
                MessageBox.Show("Programma gara inesistente");
                return;
            }
            // Only the first matching row is used. Its id is the key for every child query below,
            // except CriteriSquadre, which is looked up by year and number.
            idgara = programma.Rows[0]["id"].ToString();

            cn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\GestGare\\GestGare.mdb");
            // Only this first read is inside the try, so a missing or unreadable file stops the
            // export before anything is written. A failure in any later query or insert
            // propagates, and the rows already inserted stay in the archive.
            try
            {
                archivio = select_access(cn, "select Anno, Gara from programma");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // The archive key is compared as trimmed text. A stored Gara of "7" matches
            // garaArchivio 7, but a stored "07" would not match.
            for (int i = 0; i < archivio.Tables[0].Rows.Count; i++)
            {
                if (archivio.Tables[0].Rows[i][0].ToString().Trim() == annoArchivio && archivio.Tables[0].Rows[i][1].ToString().Trim() == garaArchivio.ToString())
                {
                    MessageBox.Show("Gara " + annoArchivio + " - " + garaArchivio + " gia' presente in GestGare");
                    return;
                }
            }

            // PROGRAMMA: the columns the import copies, then fields (Campo1..16), categories, qualifications and
            // series per day (N_Serie_1..3). A field or day the import finds as 0 is not used.
            colonne = ("GaraOK, Gara_Fitav, Denominazione1, Denominazione2, Specialita, Codice_Societa, Nome_Societa, Localita, Provincia, Regione, " +
                "Data_Inizio, Data_Fine, Tipo_Competizione, Gara_Scorrere, Individuale, Squadre_Prefissate, Squadre_Non_Prefissate, Sorteggio, " +
                "Reintegro, Premi_Netti, Maggioranza, Gara_Abbinata1, Gara_Abbinata2, Reiscrizione, Piattelli_Ind, Piattelli_Squ, N_Campi, " +
                "Importo_Iscrizione, Importo_Abbonamento, Importo_Cauzione, Importo_Rif_Reintegro, Importo_Rif_Reint_Abb, Importo_Reiscrizione, " +
                "Importo_Servizio_Campo, Importo_Iscriz_Abb, Tipo_Consuntivazione, Numero_Zeri, Massimo_Class_Speciali, Serie_Clas, Isc_2Giorno, " +
                "Gara_Maggioranza, FinaleCampIt, FlagZeriElica, ZeriElica, ElicaSingola, ElicaDoppietto, ElicaTripletto, Numero_Giurie, Fitasc, " +
                "FitascPosiz, ClassInternaz, MolteSquadre, ClassUpDate, AcqBox_Aggiornamento, PiattelliSerie, StatinoFitasc, DistanziaEl, " +
                "RegoleFinali, TriplettoPC, DoppiettoPC, MatPom, Giorni, NomiBattPC, TA2Colpi, Data_Ultimo_Agg, Ora_Ultimo_Agg, FUNuova, " +
                "Indirizzo_EMail, Durata_Serie, IscIol, Versione, SudClaGru_Abilitato, SudClaGru_Serie, SudClaGru_A, SudClaGru_B, SudClaGru_Finale, " +
                "PartGio, CampoAN, BibNumber, ClassificaPresunta, MixedTeam, MixedTeam_Iscr1, MixedTeam_Rei1, MixedTeam_Iscr2, MixedTeam_Rei2, " +
                "Training, AnnoTraining, ShootingData, AltraSocieta, Cap, Logo, CodiceFiscale, CodiceEvento, OrariOnLine, FlagFineGara, " +
                "PinFineGara, Coordinatore, FlagReiClass, Classificazione, Annullata, nGruppoSorteggio, GaraSG").Split(',');
            // The extra parameters are appended after the ones built from the row. Each is first
            // set to 0, so a field or day with no source row is still written, as 0.
            comando = comando_access(annoArchivio, garaArchivio, programma.Rows[0], colonne);
            for (int i = 1; i <= 16; i++)
            {
                comando.Parameters.AddWithValue("Campo" + i, 0);
            }
            for (int i = 1; i <= 3; i++)
            {
                comando.Parameters.AddWithValue("N_Serie_" + i, 0);
            }
            righe = MainWindow._controller.Seleziona("Select Sequenza, Campo from gestgaredb.programma_campi where idprogramma = @p0", idgara);
            for (int i = 0; i < righe.Rows.Count; i++)
            {
                // The Contains check drops any Sequenza outside 1..16. For example, Sequenza 3
                // with Campo 5 sets Campo3 to 5.
                if (comando.Parameters.Contains("Campo" + righe.Rows[i]["Sequenza"])) comando.Parameters["Campo" + righe.Rows[i]["Sequenza"]].Value = righe.Rows[i]["Campo"];
            }
            righe = MainWindow._controller.Seleziona("Select Categoria from gestgaredb.programma_categorie where idProgramma = @p0", idgara);
            parametri_access(comando, "Categoria", righe, "Categoria", 10);
            righe = MainWindow._controller.Seleziona("Select Qualifica from gestgaredb.programma_qualifiche where idprogramma = @p0", idgara);
            parametri_access(comando, "Qualifica", righe, "Qualifica", 10);
            righe = MainWindow._controller.Seleziona("Select Giorno, Numero_Serie from gestgaredb.programma_giorni where IdProgramma = @p0", idgara);
            for (int i = 0; i < righe.Rows.Count; i++)
            {
                // Only days 1..3 have an N_Serie parameter; rows for other days are ignored.
                if (comando.Parameters.Contains("N_Serie_" + righe.Rows[i]["Giorno"])) comando.Parameters["N_Serie_" + righe.Rows[i]["Giorno"]].Value = righe.Rows[i]["Numero_Serie"];
            }
            esegui_insert_access(cn, "programma", comando);

            // ISCRIZIONI with their special rankings (Class_Spec1..9) and squad places on days 1..3; then the entry's
            // RISULTATI: hits, zeros and targets of each numbered series, the shoot-offs (series 'A') in Barrage,
            // Barrage2, Barrage3 and series 'B' in Americano1..3, as the import turns them back into squads.
            iscrizioni = MainWindow._controller.Seleziona("Select * from gestgaredb.iscrizioni where idgara = @p0 order by Progressivo, Reiscrizione", idgara);
            colonne = ("Progressivo, Reiscrizione, Codice, Pettorale_Pre, Cognome_Nome, Tessera, Tipo_Tessera, Categoria, Qualifica, Importo_Iscrizione, " +
                "Importo_Rif_Reintegro, Fucile, Cartucce, Calibro, Importo_Servizio_Campo, Squadra, Cat_Squadra, Data_Nascita").Split(',');
            for (int i = 0; i < iscrizioni.Rows.Count; i++)
            {
                // A fresh command is built for every entry, so nothing carries over from the
                // previous one.
                comando = comando_access(annoArchivio, garaArchivio, iscrizioni.Rows[i], colonne);
                // The import reads the qualification "SSS" as none.
                if (iscrizioni.Rows[i]["Qualifica"].ToString().Trim() == "") comando.Parameters["Qualifica"].Value = "SSS";
                // Squad, place and bib for days 1..3 all default to 0. An entry with no row for a
                // day is therefore still written with zeros.
                for (int j = 1; j <= 3; j++)
                {
                    comando.Parameters.AddWithValue("N_Squadra" + j, 0);
                    comando.Parameters.AddWithValue("N_Posizione" + j, 0);
                    comando.Parameters.AddWithValue("Pettorale" + j, 0);
                }
                righe = MainWindow._controller.Seleziona("Select Giorno, N_Squadra, N_Posizione, Pettorale from gestgaredb.iscrizioni_giorni where idIscrizioni = @p0", iscrizioni.Rows[i]["id"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    // The three parameters of a day are always added together, so checking
                    // N_Squadra alone is enough to skip days outside 1..3 before the next three
                    // lines use the indexer.
                    if (!comando.Parameters.Contains("N_Squadra" + righe.Rows[j]["Giorno"])) continue;
                    comando.Parameters["N_Squadra" + righe.Rows[j]["Giorno"]].Value = righe.Rows[j]["N_Squadra"];
                    comando.Parameters["N_Posizione" + righe.Rows[j]["Giorno"]].Value = righe.Rows[j]["N_Posizione"];
                    comando.Parameters["Pettorale" + righe.Rows[j]["Giorno"]].Value = righe.Rows[j]["Pettorale"];
                }
                righe = MainWindow._controller.Seleziona("Select classifica_speciale from gestgaredb.iscrizioni_classifichespeciali where idIscrizioni = @p0", iscrizioni.Rows[i]["id"]);
                parametri_access(comando, "Class_Spec", righe, "classifica_speciale", 9);
                esegui_insert_access(cn, "iscrizioni", comando);

                // The results row carries no columns from the entry except the pair Progressivo
                // and Reiscrizione, with Reiscrizione as text, which link it back to the entry row
                // inserted just above.
                comando = comando_access(annoArchivio, garaArchivio, null, null);
                comando.Parameters.AddWithValue("Progressivo", iscrizioni.Rows[i]["Progressivo"]);
                comando.Parameters.AddWithValue("Reiscrizione", iscrizioni.Rows[i]["Reiscrizione"].ToString());
                for (int j = 1; j <= 3; j++)
                {
                    // The first shoot-off column has no suffix. j = 1 gives Barrage, then Barrage2
                    // and Barrage3, while Americano always takes its number.
                    comando.Parameters.AddWithValue("Barrage" + (j == 1 ? "" : j.ToString()), 0);
                    comando.Parameters.AddWithValue("Americano" + j, 0);
                }
                // The query selects this entry's positions in this competition's batteries.
                // Ordering by b.ID numbers the shoot-offs in the order their batteries were
                // created.
                righe = MainWindow._controller.Seleziona("Select b.Serie, p.buoni, p.zeri, p.Piattelli1 from gestgaredb.batterie b, gestgaredb.batterie_posizione p where b.ID = p.idBatteria and b.idgara = @p0" +
                    " and p.Progressivo = @p1 and p.reiscrizione = @p2 order by b.ID", idgara, iscrizioni.Rows[i]["Progressivo"], iscrizioni.Rows[i]["Reiscrizione"]);
                // The counters restart for each entry, so every entry's first 'A' battery goes to
                // Barrage.
                barrage = 0;
                americano = 0;
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    if (righe.Rows[j]["Serie"].ToString().Trim() == "A")
                    {
                        barrage++;
                        // Example: the third 'A' row sets Barrage3. A fourth would look for
                        // Barrage4, which does not exist, so its score is dropped.
                        if (comando.Parameters.Contains("Barrage" + (barrage == 1 ? "" : barrage.ToString()))) comando.Parameters["Barrage" + (barrage == 1 ? "" : barrage.ToString())].Value = righe.Rows[j]["buoni"];
                    }
                    else if (righe.Rows[j]["Serie"].ToString().Trim() == "B")
                    {
                        americano++;
                        if (comando.Parameters.Contains("Americano" + americano)) comando.Parameters["Americano" + americano].Value = righe.Rows[j]["buoni"];
                    }
                    else if (int.TryParse(righe.Rows[j]["Serie"].ToString().Trim(), out int serie) && !comando.Parameters.Contains("Buoni" + serie))
                    {
                        comando.Parameters.AddWithValue("Buoni" + serie, righe.Rows[j]["buoni"]);
                        comando.Parameters.AddWithValue("Zeri" + serie, righe.Rows[j]["zeri"]);
                        comando.Parameters.AddWithValue("Serie" + serie + "_1", righe.Rows[j]["Piattelli1"]);
                    }
                }
                esegui_insert_access(cn, "risultati", comando);
            }

            // BATTERIE of the numbered series (the import reads each series' scores from Buoni<serie> and so on),
            // with the physical field as Campo, the time as hh.mm and the entries of places 1..6.
            batterie = MainWindow._controller.Seleziona("Select * from gestgaredb.batterie where idgara = @p0 order by ID", idgara);
            for (int i = 0; i < batterie.Rows.Count; i++)
            {
                // Batteries whose series is not an integer, which includes the 'A' and 'B'
                // shoot-offs stored in risultati, are not written here.
                if (!int.TryParse(batterie.Rows[i]["Serie"].ToString().Trim(), out int serie)) continue;
                comando = comando_access(annoArchivio, garaArchivio, null, null);
                comando.Parameters.AddWithValue("Giorno", batterie.Rows[i]["giorno"]);
                comando.Parameters.AddWithValue("Campo", batterie.Rows[i]["CampoFisico"]);
                comando.Parameters.AddWithValue("Batteria", batterie.Rows[i]["Batteria"]);
                comando.Parameters.AddWithValue("Squadra", batterie.Rows[i]["Squadra"]);
                comando.Parameters.AddWithValue("Serie", serie.ToString());
                // The time keeps its text form with the colon replaced, so "09:30" becomes
                // "09.30".
                comando.Parameters.AddWithValue("Orario", batterie.Rows[i]["orario"].ToString().Trim().Replace(":", "."));
                comando.Parameters.AddWithValue("Data", batterie.Rows[i]["data"]);
                // All six places default to 0 and an empty string, so a battery with fewer
                // shooters still fills every column.
                for (int j = 1; j <= 6; j++)
                {
                    comando.Parameters.AddWithValue("Progressivo" + j, 0);
                    comando.Parameters.AddWithValue("Reiscrizione" + j, "");
                }
                righe = MainWindow._controller.Seleziona("Select Posizione, Progressivo, reiscrizione from gestgaredb.batterie_posizione where idBatteria = @p0", batterie.Rows[i]["ID"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    // Positions outside 1..6 have no parameter and are skipped.
                    if (!comando.Parameters.Contains("Progressivo" + righe.Rows[j]["Posizione"])) continue;
                    comando.Parameters["Progressivo" + righe.Rows[j]["Posizione"]].Value = righe.Rows[j]["Progressivo"];
                    comando.Parameters["Reiscrizione" + righe.Rows[j]["Posizione"]].Value = righe.Rows[j]["reiscrizione"].ToString();
                }
                esegui_insert_access(cn, "batterie", comando);
            }

            // GRUPPICLASSIFICHE: the ranking groups with their category and qualification pairs in Cat1..50/Qua1..50.
            elenco = MainWindow._controller.Seleziona("Select * from gestgaredb.gruppi where IdGara = @p0 order by Gruppo", idgara);
            colonne = "Gruppo, Descrizione, TipoFinale".Split(',');
            for (int i = 0; i < elenco.Rows.Count; i++)
            {
                // Both parametri_access calls below receive the same DataTable. Categories and
                // qualifications are therefore taken from the same rows in the same order.
                comando = comando_access(annoArchivio, garaArchivio, elenco.Rows[i], colonne);
                righe = MainWindow._controller.Seleziona("Select Categoria, Qualifica from gestgaredb.gruppi_catqua where idgruppi = @p0", elenco.Rows[i]["id"]);
                parametri_access(comando, "Cat", righe, "Categoria", 50);
                parametri_access(comando, "Qua", righe, "Qualifica", 50);
                esegui_insert_access(cn, "gruppiclassifiche", comando);
            }

            // SEQUENZACAMPI: the fields of each series in Campo1..16, in the order of sequenzacampi_dett.
            elenco = MainWindow._controller.Seleziona("Select * from gestgaredb.sequenzacampi where idGara = @p0 order by N_Serie", idgara);
            colonne = "N_Serie, Giorno, MatPom".Split(',');
            for (int i = 0; i < elenco.Rows.Count; i++)
            {
                comando = comando_access(annoArchivio, garaArchivio, elenco.Rows[i], colonne);
                // The SQL keeps Progressivo within 1..16 and sorts it. If one Progressivo appears
                // twice, the Contains check keeps the first field.
                righe = MainWindow._controller.Seleziona("Select Progressivo, Campo from gestgaredb.sequenzacampi_dett where id_sequenzacampi = @p0 and Progressivo between 1 and 16 order by Progressivo", elenco.Rows[i]["id"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    if (!comando.Parameters.Contains("Campo" + righe.Rows[j]["Progressivo"])) comando.Parameters.AddWithValue("Campo" + righe.Rows[j]["Progressivo"], righe.Rows[j]["Campo"]);
                }
                esegui_insert_access(cn, "SequenzaCampi", comando);
            }

            // GRUPPISQUADRE: the squad groups with their category and qualification pairs (Cat1..50/Qua1..50) and the
            // number of squads of 1..6 members (Squadre_1..6).
            elenco = MainWindow._controller.Seleziona("Select * from gestgaredb.gruppisquadre where idgara = @p0 order by gruppo", idgara);
            colonne = "Gruppo, Descrizione, Squadra_Iniziale, Pettorale_Iniziale, MatPom, Isc2Giorno".Split(',');
            for (int i = 0; i < elenco.Rows.Count; i++)
            {
                comando = comando_access(annoArchivio, garaArchivio, elenco.Rows[i], colonne);
                righe = MainWindow._controller.Seleziona("Select Categoria, Qualifica from gestgaredb.gruppisquadre_catqua where idgruppisquadre = @p0", elenco.Rows[i]["id"]);
                parametri_access(comando, "Cat", righe, "Categoria", 50);
                parametri_access(comando, "Qua", righe, "Qualifica", 50);
                // Squad counts for 1..6 members all start at 0.
                for (int j = 1; j <= 6; j++)
                {
                    comando.Parameters.AddWithValue("Squadre_" + j, 0);
                }
                // The SQL limits N_Componenti to 1..6, the same range added above. The indexer on
                // the next line therefore always finds its parameter.
                righe = MainWindow._controller.Seleziona("Select N_Componenti, N_SQUADRE from gestgaredb.gruppisquadre_dett where IDGRUPPISQUADRE = @p0 and N_Componenti between 1 and 6", elenco.Rows[i]["id"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    comando.Parameters["Squadre_" + righe.Rows[j]["N_Componenti"]].Value = righe.Rows[j]["N_SQUADRE"];
                }
                esegui_insert_access(cn, "gruppisquadre", comando);
            }

            // CRITERISQUADRE: the team criteria of the competition's year and number, with the limits of groups 1..5
            // (Minimo/Massimo<n>) and the first two categories of each group (Cat1_<n>, Cat2_<n>).
            elenco = MainWindow._controller.Seleziona("Select * from gestgaredb.criterisquadre where Anno = @p0 and Gara = @p1 order by id", annoNumero, garaNumero);
            colonne = "N_Componenti, Flag_Inferiore, SoloCategorie, TotMinimoQua, N_Jolly, AccettaNumeroInferiore".Split(',');
            for (int i = 0; i < elenco.Rows.Count; i++)
            {
                comando = comando_access(annoArchivio, garaArchivio, elenco.Rows[i], colonne);
                // All five groups get zero limits and empty category slots, so groups with no rows
                // are still written.
                for (int j = 1; j <= 5; j++)
                {
                    comando.Parameters.AddWithValue("Minimo" + j, 0);
                    comando.Parameters.AddWithValue("Massimo" + j, 0);
                    comando.Parameters.AddWithValue("Cat1_" + j, "");
                    comando.Parameters.AddWithValue("Cat2_" + j, "");
                }
                // IDGruppo is limited to 1..5 in the SQL, so the Minimo and Massimo indexers below
                // always find their parameters.
                righe = MainWindow._controller.Seleziona("Select IDGruppo, Minimo, Massimo from gestgaredb.criteri_catqua_gruppi where IdCriterio = @p0 and IDGruppo between 1 and 5", elenco.Rows[i]["id"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    comando.Parameters["Minimo" + righe.Rows[j]["IDGruppo"]].Value = righe.Rows[j]["Minimo"];
                    comando.Parameters["Massimo" + righe.Rows[j]["IDGruppo"]].Value = righe.Rows[j]["Massimo"];
                }
                righe = MainWindow._controller.Seleziona("Select distinct IDGruppo, Categoria from gestgaredb.criteri_catqua_righe where IdCriterio = @p0 and IDGruppo between 1 and 5 order by IDGruppo", elenco.Rows[i]["id"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    // Each group's first distinct category goes to Cat1_n and its second to
                    // Cat2_n; any further ones are dropped. For example, group 2 with categories
                    // A, B and C sets Cat1_2 = A and Cat2_2 = B. The SQL sorts only by IDGruppo,
                    // so which two categories are kept depends on the order the rows come back in.
                    if (comando.Parameters["Cat1_" + righe.Rows[j]["IDGruppo"]].Value.ToString() == "") comando.Parameters["Cat1_" + righe.Rows[j]["IDGruppo"]].Value = righe.Rows[j]["Categoria"];
                    else if (comando.Parameters["Cat2_" + righe.Rows[j]["IDGruppo"]].Value.ToString() == "") comando.Parameters["Cat2_" + righe.Rows[j]["IDGruppo"]].Value = righe.Rows[j]["Categoria"];
                }
                esegui_insert_access(cn, "CriteriSquadre", comando);
            }

            // PREMI: each prize group with number and amount of the prizes of places 1..16 (NPre/ImpPre<n>) and the
            // categories (Cat1..50) and qualifications (Qua1..50, "SSS" for none) it is for.
            elenco = MainWindow._controller.Seleziona("Select * from gestgaredb.premi where IdGara = @p0 order by Gruppo", idgara);
            colonne = "Gruppo, Numero_Premi, Descrizione, Importo_Lordo, Ritenuta_Acconto, Reintegro, TipoFinale, ClaSpe".Split(',');
            for (int i = 0; i < elenco.Rows.Count; i++)
            {
                comando = comando_access(annoArchivio, garaArchivio, elenco.Rows[i], colonne);
                // Places are limited to 1..16. The Contains check keeps the first row of a
                // repeated place. A place with no row gets no NPre or ImpPre parameter.
                righe = MainWindow._controller.Seleziona("Select Progressivo, NumeroPremi, ImportoPremio from gestgaredb.premi_importi where IdPremi = @p0 and Progressivo between 1 and 16 order by Progressivo", elenco.Rows[i]["id"]);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    if (comando.Parameters.Contains("NPre" + righe.Rows[j]["Progressivo"])) continue;
                    comando.Parameters.AddWithValue("NPre" + righe.Rows[j]["Progressivo"], righe.Rows[j]["NumeroPremi"]);
                    comando.Parameters.AddWithValue("ImpPre" + righe.Rows[j]["Progressivo"], righe.Rows[j]["ImportoPremio"]);
                }
                // Categories and qualifications are read by two separate distinct queries, so Cat
                // n and Qua n are not a pair from the same row.
                righe = MainWindow._controller.Seleziona("Select distinct Categoria from gestgaredb.premi_catqua where IdPremi = @p0", elenco.Rows[i]["id"]);
                parametri_access(comando, "Cat", righe, "Categoria", 50);
                righe = MainWindow._controller.Seleziona("Select distinct Qualifica from gestgaredb.premi_catqua where IdPremi = @p0", elenco.Rows[i]["id"]);
                // At most 50 qualifications are written. An empty one becomes "SSS", the same
                // convention used for entries.
                for (int j = 0; j < righe.Rows.Count && j < 50; j++)
                {
                    comando.Parameters.AddWithValue("Qua" + (j + 1), righe.Rows[j]["Qualifica"].ToString().Trim() == "" ? "SSS" : righe.Rows[j]["Qualifica"]);
                }
                esegui_insert_access(cn, "premi", comando);
            }

            // SEQIMPOSTATA: the field groups in one row, the fields of group n in Seq<(n-1)*8+1>..Seq<n*8>.
            righe = MainWindow._controller.Seleziona("Select q.Grupposequenza, q.Progressivo, c.Campo from gestgaredb.seqimpostata s, gestgaredb.seqimpostata_sequenza q, gestgaredb.programma_campi c" +
                " where q.Id_SeqImpostata = s.id and c.idprogramma = s.IdGara and c.Sequenza = q.sequenza and s.IdGara = @p0 and q.Grupposequenza between 1 and 5 and q.Progressivo between 1 and 8", idgara);
            if (righe.Rows.Count > 0)
            {
                comando = comando_access(annoArchivio, garaArchivio, null, null);
                for (int j = 0; j < righe.Rows.Count; j++)
                {
                    // Groups take consecutive blocks of eight. For example, group 2, position 3
                    // gives (2 - 1) * 8 + 3 = 11, that is Seq11. The SQL limits groups to 1..5 and
                    // positions to 1..8, so names run from Seq1 to Seq40; a repeated position
                    // keeps its first field.
                    campoSequenza = "Seq" + ((Convert.ToInt32(righe.Rows[j]["Grupposequenza"]) - 1) * 8 + Convert.ToInt32(righe.Rows[j]["Progressivo"]));
                    if (!comando.Parameters.Contains(campoSequenza)) comando.Parameters.AddWithValue(campoSequenza, righe.Rows[j]["Campo"]);
                }
                esegui_insert_access(cn, "SeqImpostata", comando);
            }

            // TRACKING: the state of each day (squads composed, draw, shooting order), after Anno and Gara.
            elenco = MainWindow._controller.Seleziona("Select * from gestgaredb.tracking where IDGARA = @p0 order by GIORNO", idgara);
            colonne = "Giorno, Composizione_Squadre, Sorteggio, Ordine_Tiro".Split(',');
            for (int i = 0; i < elenco.Rows.Count; i++)
            {
                comando = comando_access(annoArchivio, garaArchivio, elenco.Rows[i], colonne);
                esegui_insert_access(cn, "tracking", comando);
            }
            cn.Close();
            MessageBox.Show("Elaborazione completata. Gara " + annoArchivio + " - " + garaArchivio + " scritta in C:\\GestGare\\GestGare.mdb");
        }

        private void bCrea_Click(object sender, RoutedEventArgs e)
        {

            
            // No selection gives SelectedIndex -1, which falls to the default message. Only
            // operation 0 shows lGG, tAnno and tGara; the other two hide them before running.
            switch (cbOperazione.SelectedIndex)
            {
                case 0:
                    lGG.Visibility = Visibility.Visible;
                    tAnno.Visibility = Visibility.Visible;
                    tGara.Visibility = Visibility.Visible;
                    ribalta(); break;
                case 1:
                    lGG.Visibility = Visibility.Hidden;
                    tAnno.Visibility = Visibility.Hidden;
                    tGara.Visibility = Visibility.Hidden;
                    copiagara();

                    break;
                case 2:
                    lGG.Visibility = Visibility.Hidden;
                    tAnno.Visibility = Visibility.Hidden;
                    tGara.Visibility = Visibility.Hidden;
                    // The label is updated before the check, so it also shows the result when
                    // nothing was chosen. importagara runs only when the trimmed text is not
                    // empty.
                    lCry.Content = SelezionaFileCry();
                    if (lCry.Content.ToString().Trim() != "")
                    {
                        importagara(lCry.Content.ToString().Trim());

                    }
                    break;

                default:
                    {
                        System.Windows.MessageBox.Show("Selezionare una funzione"); break;
                    }
            }
        }
        /// <summary>
        /// Writes the table as a nomeNodo element with one Record child per row and one child per
        /// column, named after the column. Null or empty tables write nothing and leave the
        /// progress bar unchanged, so the caller's increments add up only for tables that had rows.
        /// </summary>
        private void ScriviTabellaXml(XmlWriter writer, DataTable table, string nomeNodo, int value)
        {
            if (table == null || table.Rows.Count == 0)
                return;

            writer.WriteStartElement(nomeNodo);

            foreach (DataRow row in table.Rows)
            {
                writer.WriteStartElement("Record");

                foreach (DataColumn col in table.Columns)
                {
                    // DBNull columns are left out entirely, so a reader finds no element at all
                    // instead of an empty one.
                    if (row[col] == DBNull.Value) continue;


                    // A DateTime keeps only year, month and day, so any time part is lost. Every
                    // other value goes through Convert.ToString, which formats numbers in the
                    // current culture.
                    string valore =
                        row[col] is DateTime dt
                            ? dt.ToString("yyyy-MM-dd") : System.Convert.ToString(row[col]);

                    writer.WriteElementString(col.ColumnName, valore);
                }

                writer.WriteEndElement(); // Record
            }

            writer.WriteEndElement(); // Nodo finale
            DoEvents();
            // The bar advances by the caller's value once per non-empty table, after the whole
            // table is written.
            pbAvanzamento.Value = pbAvanzamento.Value + value;
        }
        /// <summary>
        /// Returns text ready to drop into a SQL statement. It gives NULL for missing values, 1/0
        /// for booleans, bare numbers when the text round-trips as a decimal, and otherwise an
        /// escaped string in single quotes.
        /// </summary>
        public static string FormatValue(string value)
        {
            // Null, empty and whitespace-only input all give the unquoted keyword NULL.
            if (string.IsNullOrWhiteSpace(value))
                return "NULL";

            // Bool in formato MySQL
            if (bool.TryParse(value, out bool b))
                return b ? "1" : "0";

            // Numerici
            if (decimal.TryParse(
                    value.Replace(",", "."),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out decimal dec)
                && dec.ToString(System.Globalization.CultureInfo.InvariantCulture) == value.Replace(",", "."))
                return dec.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Escape MySQL
            value = value.Replace("\\", "\\\\");
            // Backslashes are doubled and each single quote is doubled, so l'anno becomes
            // 'l''anno' once wrapped below.
            value = value.Replace("'", "''");

            return "'" + value + "'";
        }

        


    }
}
