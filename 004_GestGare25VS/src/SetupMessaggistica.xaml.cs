/*
 * Edits the text of one message per title. The combo lists the titles, and choosing one loads its
 * text into txtTesto; Save writes that text back. Every query goes through Esegui, which binds @ID
 * to the combo's current selection, so the selected title decides which row is read or written.
 * The titles themselves are edited in the Supporto dialog, after which the combo is reloaded.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using GestGareC_Controller;
using MySql.Data.MySqlClient;

namespace GestGare25_VS
{
    /// <summary>
    /// Testo dei messaggi: ogni titolo di visgare.TAB_CONFIGURAZIONE_MESSAGGISTICA ha il suo messaggio
    /// in visgare.SETUP_MESSAGGISTICA, che ImpostazioniMessaggistica assegna ai monitor.
    /// </summary>
    public partial class SetupMessaggistica : Window
    {
        /// <summary>
        /// This is true while the combo is being rebound, so that SelectionChanged does not query
        /// with a selection that is only partly set.
        /// </summary>
        private bool inCarica = false;

        public SetupMessaggistica()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any language code other than 4 switches the captions to English; 4 keeps the
            // captions from the markup.
            if (App.iLingua != 4)
            {
                Title = "Messaging Setup";
                lblTipologia.Content = "Message title:";
                lblTesto.Content = "Message text:";
                btnOK.Content = "Save";
                btnChiudi.Content = "Close";
            }
            cmbTabSupport_Loaded();
        }

        private void cmbTabSupport_Loaded()
        {
            inCarica = true;
            UserController.ConnessioneDB_VS();
            DataTable dtTab = UserController.EseguiQuery_VS("SELECT T1.ID as ID, T1.DESCRIZIONE AS TIPOLOGIA FROM visgare.TAB_CONFIGURAZIONE_MESSAGGISTICA T1 ORDER BY T1.DESCRIZIONE");
            cmbTabSupport.ItemsSource = dtTab.DefaultView;
            cmbTabSupport.DisplayMemberPath = "TIPOLOGIA";
            cmbTabSupport.SelectedValuePath = "ID";
            // inCarica is cleared before the index is set, so selecting item 0 fires
            // SelectionChanged and loads that title's text. With no titles the index is -1, the
            // handler returns on the null value, and txtTesto keeps its previous text.
            inCarica = false;
            cmbTabSupport.SelectedIndex = dtTab.Rows.Count > 0 ? 0 : -1;
        }

        private void cmbTabSupport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inCarica || cmbTabSupport.SelectedValue == null) return;
            DataTable dt = Esegui("select TESTO from visgare.SETUP_MESSAGGISTICA where ID_TAB_CONFIGURAZIONE_MESSAGGISTICA=@ID", null);
            txtTesto.Text = dt.Rows.Count > 0 ? dt.Rows[0]["TESTO"].ToString() : "";
        }

        private void btnTipologia_Click(object sender, RoutedEventArgs e)
        {
            bool? flag = new Supporto("TAB_CONFIGURAZIONE_MESSAGGISTICA", App.iLingua == 4 ? "Titoli Messaggi" : "Message Titles").ShowDialog();
            // The combo is reloaded unless the dialog returned false, and the reload selects the
            // first title again.
            if (flag.GetValueOrDefault() || !flag.HasValue) cmbTabSupport_Loaded();
        }

        /// <summary>
        /// Aggiorna il messaggio del titolo scelto, o lo crea se il titolo non ne ha ancora uno.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cmbTabSupport.SelectedValue == null) return;
            try
            {
                // Existence is checked first so that each title keeps a single message row. An
                // existing row is updated; otherwise a new row is inserted.
                if (Esegui("select ID from visgare.SETUP_MESSAGGISTICA where ID_TAB_CONFIGURAZIONE_MESSAGGISTICA=@ID", null).Rows.Count > 0)
                    Esegui("update visgare.SETUP_MESSAGGISTICA set TESTO=@TESTO where ID_TAB_CONFIGURAZIONE_MESSAGGISTICA=@ID", txtTesto.Text);
                else
                    Esegui("insert into visgare.SETUP_MESSAGGISTICA (ID_TAB_CONFIGURAZIONE_MESSAGGISTICA, TESTO) values (@ID, @TESTO)", txtTesto.Text);
                MessageBox.Show(App.iLingua == 4 ? "Salvataggio Effettuato!" : "Saving made!", App.iLingua == 4 ? "Informazione" : "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Save DB SETUP_MESSAGGISTICA", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Esegue la query con @ID = titolo scelto e, se dato, @TESTO.
        /// </summary>
        private DataTable Esegui(string Query, string Testo)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(UserController.glo.connectionString))
            using (MySqlDataAdapter da = new MySqlDataAdapter(Query, conn))
            {
                // Fill runs the update and insert statements as well as the selects, and for those
                // it returns an empty table. The adapter opens and closes the connection itself.
                da.SelectCommand.Parameters.AddWithValue("@ID", cmbTabSupport.SelectedValue);
                if (Testo != null) da.SelectCommand.Parameters.AddWithValue("@TESTO", Testo);
                da.Fill(dt);
            }
            return dt;
        }
    }
}
