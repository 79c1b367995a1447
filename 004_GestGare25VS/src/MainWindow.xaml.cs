/*
 * Drives several displays from one control window. At start it records every connected screen in
 * the shared clsINI.lstListaScreen, loads the language table and fills the language combo. Each
 * entry's ALERT value picks what its screen shows: 0 excluded, 1 FormVisClassifica, 2
 * FormVisOrdiniTiro, 3 FormVisMessaggistica. The user changes ALERT through the StatusMonitor
 * dialog. The Visualizza and setup buttons then close and reopen WinForms forms sized to the
 * matching screens, either all at once through VisualizzaTutto or for one screen through
 * VisualizzaMessaggistica. Open forms are kept in 33 fields, 11 per kind, indexed by list
 * position, which equals the screen's ID minus 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Security;
using System.Windows.Markup;
using GestGare25_VS.Class;
using GestGareC_Controller;
using GestGareC_Model;
using GestGare25_VS.Properties;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ComboBox = System.Windows.Controls.ComboBox;
using TabControl = System.Windows.Controls.TabControl;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Control = System.Windows.Forms.Control;
using Color = System.Drawing.Color;
using UserControl = System.Windows.Controls.UserControl;
using Cursors = System.Windows.Input.Cursors;
using System.Windows.Threading;

namespace GestGare25_VS
{
    public partial class MainWindow : Window
    {
        public enum OrderStatus { None, New, Processing, Shipped, Received }

        public List<string> Genders { get; set; }

        /// <summary>
        /// This file never assigns this value. cambiastato reads it after the StatusMonitor dialog
        /// closes and uses it as the selected monitor's new ALERT, status text and icon.
        /// </summary>
        public static int iStatus { get; set; }

        public MainWindow()
        {
            InitializeComponent();

            // This must run first: every handler below reads clsINI.lstListaScreen, and
            // carica_monitor fills it and binds it to the grid.
            carica_monitor();
            // If loading fails, an error message box is shown from inside the method, and the
            // window still finishes building.
            Load_TAB_SETTING_LINGUA();

            // The board texts are read from column App.iLingua of TAB_SETTING_LINGUA: 3 English, 4 Italian.
            cmbLingua.Items.Add("English");
            cmbLingua.Items.Add("Italiano");
            // The round trip through cmbLingua_SelectionChanged, which writes SelectedIndex + 3,
            // gives back the same value: 3 maps to index 0 and back to 3, and 4 maps to index 1
            // and back to 4.
            cmbLingua.SelectedIndex = App.iLingua - 3;
        }

        /// <summary>
        /// Builds one entry per screen in Screen.AllScreens order and binds the grid to the shared
        /// list. Every entry starts excluded (ALERT 0), with status text and icon built for state
        /// 0.
        /// </summary>
        private void carica_monitor()
        {
            //Questo codice mostra come usare la classe Screen per rilevare le dimensioni di un display.
            Mouse.OverrideCursor = Cursors.Wait;
            // i becomes each entry's ID, counting from 1. The first screen in Screen.AllScreens
            // gets ID 1 and the second gets ID 2, so ID - 1 is always the screen's index in that
            // array.
            int i = 1;

            // Entries are appended and the list is not cleared here, so each call adds one more
            // entry per screen.
            foreach (Screen item in Screen.AllScreens)
            {
                string Stype = "MONITOR SECONDARIO";
                // Both branches build the same entry. The primary screen differs only by its label
                // and its bold red text; every other screen gets normal black text.
                if (item.Primary)
                {
                    Stype = "MONITOR PRINCIPALE     ";
                    clsINI.lstListaScreen.Add(new clsINI.ListaScreen
                    {
                        ID = i,
                        DEVICE_NAME = Stype,
                        BOUNDS = item.Bounds.ToString(),
                        TYPE = item.DeviceName.ToString(),
                        PRIMAY_SCREEN = item.Primary.ToString(),
                        STATUS = clsFunction.SetStatusMonitor(0, App.iLingua),
                        ALERT = 0,
                        STATO = clsFunction.SetImageAlert16(0),
                        FONT_BOLD_T = "Bold",
                        FONT_COLOR_T = new SolidColorBrush(Colors.Red).ToString(),
                        WIDTH = item.Bounds.Width,
                        HEIGHT = item.Bounds.Height
                    });
                }
                else
                {
                    clsINI.lstListaScreen.Add(new clsINI.ListaScreen
                    {
                        ID = i,
                        DEVICE_NAME = Stype,
                        BOUNDS = item.Bounds.ToString(),
                        TYPE = item.DeviceName.ToString(),
                        PRIMAY_SCREEN = item.Primary.ToString(),
                        STATUS = clsFunction.SetStatusMonitor(0, App.iLingua),
                        ALERT = 0,
                        STATO = clsFunction.SetImageAlert16(0),
                        FONT_BOLD_T = "Normal",
                        FONT_COLOR_T = new SolidColorBrush(Colors.Black).ToString(),
                        WIDTH = item.Bounds.Width,
                        HEIGHT = item.Bounds.Height
                    });
                }
                i++;
            }

            // The grid shows the shared list directly. cambiastato resets this binding after
            // editing entries so the grid shows the new values.
            dbGridListMonitor.ItemsSource = clsINI.lstListaScreen;

            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Maps the combo position back to a language code: index 0 (English) gives 3 and index 1
        /// (Italiano) gives 4. The handlers show Italian messages only when App.iLingua is 4; any
        /// other value gives English.
        /// </summary>
        private void cmbLingua_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.iLingua = cmbLingua.SelectedIndex + 3;
        }

        /// <summary>
        /// The dialog is modal, and nothing in this window is reloaded after it closes.
        /// </summary>
        private void btnParametri_Click(object sender, RoutedEventArgs e)
        {
            ImpostazioniDataBase SpwinW = new ImpostazioniDataBase();
            SpwinW.ShowDialog();
        }

        #region visualizza
        /// <summary>
        /// Flags 1, 2 and 3 each enable one kind, so every open form of every kind is closed. Each
        /// monitor then gets a new form chosen by its current ALERT.
        /// </summary>
        private void btnVisualizza_Click(object sender, RoutedEventArgs e)
        {
            VisualizzaTutto(1, 2, 3);
        }

        private void btnVisualizzaClassifica_Click(object sender, RoutedEventArgs e)
        {
            // Only ranking forms are rebuilt. Forms of the other kinds stay open, even on a
            // monitor whose ALERT has since been set to 1.
            VisualizzaTutto(1, 0, 0);
        }

        private void btnVisualizzaOrdineTiro_Click(object sender, RoutedEventArgs e)
        {
            // Only draw-order forms are rebuilt. Ranking and messaging forms are left as they are.
            VisualizzaTutto(0, 2, 0);
        }

        private void btnVisualizzaMessaggistica_Click(object sender, RoutedEventArgs e)
        {
            // Three checks run in order: a row must be selected, its ALERT must be above 0, and it
            // must be exactly 3. Each failure shows a message, in Italian when App.iLingua is 4
            // and in English otherwise, then stops.
            if (dbGridListMonitor.SelectedIndex < 0)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Selezionare il monitor dalla lista", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                else
                    MessageBox.Show("Select the monitor from the list", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }
            int stato = ((clsINI.ListaScreen)dbGridListMonitor.SelectedItem).ALERT;
            if (stato <= 0)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Il Monitor è Escluso", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                else
                    MessageBox.Show("The monitor is not included", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }
            if (stato != 3)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Il Monitor non è selezionato per la messaggistica", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                else
                    MessageBox.Show("The Monitor is not selected for messaging", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }
            // ID - 1 turns the 1-based ID back into both the slot and the screen index. For
            // example, ID 2 gives slot M1 on Screen.AllScreens[1]. Only this monitor's messaging
            // form is replaced; all others stay open.
            VisualizzaMessaggistica(((clsINI.ListaScreen)dbGridListMonitor.SelectedItem).ID - 1);
        }
        #endregion

        private void btnStatus_Click(object sender, RoutedEventArgs e)
        {
            // The button and the grid double-click share cambiastato, so both apply the same
            // checks and updates.
            cambiastato();
        }

        private void dbGridListMonitor_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            cambiastato();
        }

        /// <summary>
        /// Lets the user pick a new state for the selected monitor and writes it into the shared
        /// list. No display form is opened or closed here; the new state takes effect at the next
        /// Visualizza or setup call.
        /// </summary>
        private void cambiastato()
        {
            if (dbGridListMonitor.SelectedIndex < 0)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Selezionare il monitor dalla lista", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                else
                    MessageBox.Show("Select the monitor from the list", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            else
            {
                // Do the check only when we have selected an item.
                int sid = ((clsINI.ListaScreen)dbGridListMonitor.SelectedItem).ID;
                // StatusMonitor is given the monitor's current ALERT value.
                int statoAttuale = ((clsINI.ListaScreen)dbGridListMonitor.SelectedItem).ALERT;
                StatusMonitor mySpWinW = new StatusMonitor(statoAttuale);
                bool? valueForSetAlert = mySpWinW.ShowDialog();
                // Only a false result cancels; true and null both apply the change. The dialog's
                // return value carries no state. The new state is read from the static iStatus
                // instead.
                if ((valueForSetAlert == null ? true : valueForSetAlert.Value))
                {
                    // The entry is found by ID rather than by the grid's selected index, and only
                    // the first match is changed.
                    for (int i = 0; i < clsINI.lstListaScreen.Count; i++)
                    {
                        if (clsINI.lstListaScreen[i].ID == sid)
                        {
                            // STATUS, ALERT and STATO are all derived from the same iStatus value,
                            // so the text, the numeric state and the icon stay consistent.
                            clsINI.lstListaScreen[i].STATUS = clsFunction.SetStatusMonitor(iStatus, 0);
                            clsINI.lstListaScreen[i].ALERT = iStatus;
                            clsINI.lstListaScreen[i].STATO = clsFunction.SetImageAlert16(iStatus);
                            break;
                        }
                    }
                    // Clearing ItemsSource, setting it again and then calling Refresh makes the
                    // grid re-read the entries that were edited in place.
                    dbGridListMonitor.ItemsSource = null;
                    dbGridListMonitor.ItemsSource = clsINI.lstListaScreen;
                    dbGridListMonitor.Items.Refresh();
                }
            }
        }

        #region SetupOrdineTiro
        private void btnSetupOrdineTiro_Click(object sender, RoutedEventArgs e)
        {
            ImpostazioniOrdineDiTiro mywin = new ImpostazioniOrdineDiTiro();
            bool? valueForSetAlert = mywin.ShowDialog();
            // On a true or null result, only the draw-order forms are rebuilt so they use the new
            // settings.
            if ((valueForSetAlert == null ? true : valueForSetAlert.Value))
            {
                VisualizzaTutto(0, 2, 0);
            }
        }

        /// <summary>
        /// These are slot fields for open display forms. The number is the entry's position in
        /// clsINI.lstListaScreen, from 0 to 10. C holds rankings, T holds draw order and M holds
        /// messaging. A field keeps its form after Close and changes only when a new form is opened
        /// in that slot.
        /// </summary>
        private FormVisClassifica myFormC0;
        private FormVisClassifica myFormC1;
        private FormVisClassifica myFormC2;
        private FormVisClassifica myFormC3;
        private FormVisClassifica myFormC4;
        private FormVisClassifica myFormC5;
        private FormVisClassifica myFormC6;
        private FormVisClassifica myFormC7;
        private FormVisClassifica myFormC8;
        private FormVisClassifica myFormC9;
        private FormVisClassifica myFormC10;
        private FormVisOrdiniTiro myFormT0;
        private FormVisOrdiniTiro myFormT1;
        private FormVisOrdiniTiro myFormT2;
        private FormVisOrdiniTiro myFormT3;
        private FormVisOrdiniTiro myFormT4;
        private FormVisOrdiniTiro myFormT5;
        private FormVisOrdiniTiro myFormT6;
        private FormVisOrdiniTiro myFormT7;
        private FormVisOrdiniTiro myFormT8;
        private FormVisOrdiniTiro myFormT9;
        private FormVisOrdiniTiro myFormT10;
        private FormVisMessaggistica myFormM0;
        private FormVisMessaggistica myFormM1;
        private FormVisMessaggistica myFormM2;
        private FormVisMessaggistica myFormM3;
        private FormVisMessaggistica myFormM4;
        private FormVisMessaggistica myFormM5;
        private FormVisMessaggistica myFormM6;
        private FormVisMessaggistica myFormM7;
        private FormVisMessaggistica myFormM8;
        private FormVisMessaggistica myFormM9;
        private FormVisMessaggistica myFormM10;

        /// <summary>
        /// Each parameter counts only when it holds its own number: Alert1 == 1, Alert2 == 2,
        /// Alert3 == 3; any other value leaves that kind alone. For example, (0, 2, 0) closes T0 to
        /// T10, then opens a FormVisOrdiniTiro only on entries whose ALERT is 2.
        /// </summary>
        private void VisualizzaTutto(int Alert1, int Alert2, int Alert3)
        {

            #region chiudo le videate
            // All the Close calls share one try. An exception from any of them is swallowed, the
            // closes after it are skipped, and the method goes on to open forms.
            try
            {
                if (Alert1 == 1)
                {
                    if (this.myFormC0 != null)
                        myFormC0.Close();
                    if (this.myFormC1 != null)
                        myFormC1.Close();
                    if (this.myFormC2 != null)
                        myFormC2.Close();
                    if (this.myFormC3 != null)
                        myFormC3.Close();
                    if (this.myFormC4 != null)
                        myFormC4.Close();
                    if (this.myFormC5 != null)
                        myFormC5.Close();
                    if (this.myFormC6 != null)
                        myFormC6.Close();
                    if (this.myFormC7 != null)
                        myFormC7.Close();
                    if (this.myFormC8 != null)
                        myFormC8.Close();
                    if (this.myFormC9 != null)
                        myFormC9.Close();
                    if (this.myFormC10 != null)
                        myFormC10.Close();
                }
                if (Alert2 == 2)
                {
                    if (this.myFormT0 != null)
                        myFormT0.Close();
                    if (this.myFormT1 != null)
                        myFormT1.Close();
                    if (this.myFormT2 != null)
                        myFormT2.Close();
                    if (this.myFormT3 != null)
                        myFormT3.Close();
                    if (this.myFormT4 != null)
                        myFormT4.Close();
                    if (this.myFormT5 != null)
                        myFormT5.Close();
                    if (this.myFormT6 != null)
                        myFormT6.Close();
                    if (this.myFormT7 != null)
                        myFormT7.Close();
                    if (this.myFormT8 != null)
                        myFormT8.Close();
                    if (this.myFormT9 != null)
                        myFormT9.Close();
                    if (this.myFormT10 != null)
                        myFormT10.Close();
                }
                if (Alert3 == 3)
                {
                    if (this.myFormM0 != null)
                        myFormM0.Close();
                    if (this.myFormM1 != null)
                        myFormM1.Close();
                    if (this.myFormM2 != null)
                        myFormM2.Close();
                    if (this.myFormM3 != null)
                        myFormM3.Close();
                    if (this.myFormM4 != null)
                        myFormM4.Close();
                    if (this.myFormM5 != null)
                        myFormM5.Close();
                    if (this.myFormM6 != null)
                        myFormM6.Close();
                    if (this.myFormM7 != null)
                        myFormM7.Close();
                    if (this.myFormM8 != null)
                        myFormM8.Close();
                    if (this.myFormM9 != null)
                        myFormM9.Close();
                    if (this.myFormM10 != null)
                        myFormM10.Close();
                }
            }
            catch (Exception)
            {

            }
            #endregion


            // Entries are visited in list order. i selects the slot field and ID - 1 selects the
            // screen; carica_monitor sets ID = i + 1, so both point at the same screen. Entries
            // beyond index 10 match no switch case and get no form.
            for (int i = 0; i < clsINI.lstListaScreen.Count; i++)
            {
                // Each entry is handled by at most one branch, the one matching its ALERT, and
                // only if that kind's flag is on. Entries with ALERT 0 open nothing.
                if (clsINI.lstListaScreen[i].ALERT == 1 && Alert1 == 1)
                {
                    // ID - 1 is the index into Screen.AllScreens.
                    int IDSRS = clsINI.lstListaScreen[i].ID - 1;
                    Screen[] sc;
                    // Screens are read again on every pass. A monitor that has been disconnected
                    // since start-up gives IDSRS >= Length and is skipped instead of indexing past
                    // the array.
                    sc = Screen.AllScreens;
                    if (IDSRS >= sc.Length)
                        continue;

                    switch (i)
                    {
                        case 0:
                            myFormC0 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            // FormStartPosition.Manual makes WinForms keep the Bounds set next, so
                            // the form covers exactly this screen's rectangle instead of a
                            // position chosen by the system.
                            myFormC0.StartPosition = FormStartPosition.Manual;
                            myFormC0.Bounds = sc[IDSRS].Bounds;
                            // Show is non-modal, so the loop goes on to the next monitor and the
                            // main window stays usable while the forms are open.
                            myFormC0.Show();
                            break;
                        case 1:
                            myFormC1 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC1.StartPosition = FormStartPosition.Manual;
                            myFormC1.Bounds = sc[IDSRS].Bounds;
                            myFormC1.Show();
                            break;
                        case 2:
                            myFormC2 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC2.StartPosition = FormStartPosition.Manual;
                            myFormC2.Bounds = sc[IDSRS].Bounds;
                            myFormC2.Show();
                            break;
                        case 3:
                            myFormC3 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC3.StartPosition = FormStartPosition.Manual;
                            myFormC3.Bounds = sc[IDSRS].Bounds;
                            myFormC3.Show();
                            break;
                        case 4:
                            myFormC4 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC4.StartPosition = FormStartPosition.Manual;
                            myFormC4.Bounds = sc[IDSRS].Bounds;
                            myFormC4.Show();
                            break;
                        case 5:
                            myFormC5 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC5.StartPosition = FormStartPosition.Manual;
                            myFormC5.Bounds = sc[IDSRS].Bounds;
                            myFormC5.Show();
                            break;
                        case 6:
                            myFormC6 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC6.StartPosition = FormStartPosition.Manual;
                            myFormC6.Bounds = sc[IDSRS].Bounds;
                            myFormC6.Show();
                            break;
                        case 7:
                            myFormC7 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC7.StartPosition = FormStartPosition.Manual;
                            myFormC7.Bounds = sc[IDSRS].Bounds;
                            myFormC7.Show();
                            break;
                        case 8:
                            myFormC8 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC8.StartPosition = FormStartPosition.Manual;
                            myFormC8.Bounds = sc[IDSRS].Bounds;
                            myFormC8.Show();
                            break;
                        case 9:
                            myFormC9 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC9.StartPosition = FormStartPosition.Manual;
                            myFormC9.Bounds = sc[IDSRS].Bounds;
                            myFormC9.Show();
                            break;
                        case 10:
                            myFormC10 = new FormVisClassifica(clsINI.lstListaScreen[i].ID);
                            myFormC10.StartPosition = FormStartPosition.Manual;
                            myFormC10.Bounds = sc[IDSRS].Bounds;
                            myFormC10.Show();
                            break;
                    }
                }
                else if (clsINI.lstListaScreen[i].ALERT == 2 && Alert2 == 2)
                {

                    // This branch follows the same steps as the ranking branch, with
                    // FormVisOrdiniTiro and the T fields.
                    int IDSRS = clsINI.lstListaScreen[i].ID - 1;
                    Screen[] sc;
                    sc = Screen.AllScreens;
                    if (IDSRS >= sc.Length)
                        continue;

                    switch (i)
                    {
                        case 0:
                            myFormT0 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT0.StartPosition = FormStartPosition.Manual;
                            myFormT0.Bounds = sc[IDSRS].Bounds;
                            myFormT0.Show();
                            break;
                        case 1:
                            myFormT1 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT1.StartPosition = FormStartPosition.Manual;
                            myFormT1.Bounds = sc[IDSRS].Bounds;
                            myFormT1.Show();
                            break;
                        case 2:
                            myFormT2 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT2.StartPosition = FormStartPosition.Manual;
                            myFormT2.Bounds = sc[IDSRS].Bounds;
                            myFormT2.Show();
                            break;
                        case 3:
                            myFormT3 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT3.StartPosition = FormStartPosition.Manual;
                            myFormT3.Bounds = sc[IDSRS].Bounds;
                            myFormT3.Show();
                            break;
                        case 4:
                            myFormT4 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT4.StartPosition = FormStartPosition.Manual;
                            myFormT4.Bounds = sc[IDSRS].Bounds;
                            myFormT4.Show();
                            break;
                        case 5:
                            myFormT5 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT5.StartPosition = FormStartPosition.Manual;
                            myFormT5.Bounds = sc[IDSRS].Bounds;
                            myFormT5.Show();
                            break;
                        case 6:
                            myFormT6 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT6.StartPosition = FormStartPosition.Manual;
                            myFormT6.Bounds = sc[IDSRS].Bounds;
                            myFormT6.Show();
                            break;
                        case 7:
                            myFormT7 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT7.StartPosition = FormStartPosition.Manual;
                            myFormT7.Bounds = sc[IDSRS].Bounds;
                            myFormT7.Show();
                            break;
                        case 8:
                            myFormT8 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT8.StartPosition = FormStartPosition.Manual;
                            myFormT8.Bounds = sc[IDSRS].Bounds;
                            myFormT8.Show();
                            break;
                        case 9:
                            myFormT9 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT9.StartPosition = FormStartPosition.Manual;
                            myFormT9.Bounds = sc[IDSRS].Bounds;
                            myFormT9.Show();
                            break;
                        case 10:
                            myFormT10 = new FormVisOrdiniTiro(clsINI.lstListaScreen[i].ID);
                            myFormT10.StartPosition = FormStartPosition.Manual;
                            myFormT10.Bounds = sc[IDSRS].Bounds;
                            myFormT10.Show();
                            break;
                    }
                }
                else if (clsINI.lstListaScreen[i].ALERT == 3 && Alert3 == 3)
                {

                    // This branch follows the same steps as the ranking branch, with
                    // FormVisMessaggistica and the M fields.
                    int IDSRS = clsINI.lstListaScreen[i].ID - 1;
                    Screen[] sc;
                    sc = Screen.AllScreens;
                    if (IDSRS >= sc.Length)
                        continue;

                    switch (i)
                    {
                        case 0:
                            myFormM0 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM0.StartPosition = FormStartPosition.Manual;
                            myFormM0.Bounds = sc[IDSRS].Bounds;
                            myFormM0.Show();
                            break;
                        case 1:
                            myFormM1 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM1.StartPosition = FormStartPosition.Manual;
                            myFormM1.Bounds = sc[IDSRS].Bounds;
                            myFormM1.Show();
                            break;
                        case 2:
                            myFormM2 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM2.StartPosition = FormStartPosition.Manual;
                            myFormM2.Bounds = sc[IDSRS].Bounds;
                            myFormM2.Show();
                            break;
                        case 3:
                            myFormM3 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM3.StartPosition = FormStartPosition.Manual;
                            myFormM3.Bounds = sc[IDSRS].Bounds;
                            myFormM3.Show();
                            break;
                        case 4:
                            myFormM4 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM4.StartPosition = FormStartPosition.Manual;
                            myFormM4.Bounds = sc[IDSRS].Bounds;
                            myFormM4.Show();
                            break;
                        case 5:
                            myFormM5 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM5.StartPosition = FormStartPosition.Manual;
                            myFormM5.Bounds = sc[IDSRS].Bounds;
                            myFormM5.Show();
                            break;
                        case 6:
                            myFormM6 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM6.StartPosition = FormStartPosition.Manual;
                            myFormM6.Bounds = sc[IDSRS].Bounds;
                            myFormM6.Show();
                            break;
                        case 7:
                            myFormM7 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM7.StartPosition = FormStartPosition.Manual;
                            myFormM7.Bounds = sc[IDSRS].Bounds;
                            myFormM7.Show();
                            break;
                        case 8:
                            myFormM8 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM8.StartPosition = FormStartPosition.Manual;
                            myFormM8.Bounds = sc[IDSRS].Bounds;
                            myFormM8.Show();
                            break;
                        case 9:
                            myFormM9 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM9.StartPosition = FormStartPosition.Manual;
                            myFormM9.Bounds = sc[IDSRS].Bounds;
                            myFormM9.Show();
                            break;
                        case 10:
                            myFormM10 = new FormVisMessaggistica(clsINI.lstListaScreen[i].ID);
                            myFormM10.StartPosition = FormStartPosition.Manual;
                            myFormM10.Bounds = sc[IDSRS].Bounds;
                            myFormM10.Show();
                            break;
                    }
                }
            }
        }
        #endregion

        #region SetupMessaggistica
        private void btnSetupMessaggistica_Click(object sender, RoutedEventArgs e)
        {
            ImpostazioniMessaggistica mywin = new ImpostazioniMessaggistica();
            bool? valueForSetAlert = mywin.ShowDialog();
            if ((valueForSetAlert == null ? true : valueForSetAlert.Value))
            {
                // Only the messaging forms are rebuilt with the new settings. Ranking and
                // draw-order forms stay open.
                VisualizzaTutto(0, 0, 3);
            }
        }

        /// <summary>
        /// NumMonitor is zero-based (ID - 1) and serves as both the form slot and the
        /// Screen.AllScreens index. The form receives NumMonitor + 1, which is the monitor's ID
        /// again. Values outside 0 to 10 match no case, and a screen no longer connected is
        /// skipped, so nothing happens.
        /// </summary>
        private void VisualizzaMessaggistica(int NumMonitor)
        {
            Screen[] sc;
            sc = Screen.AllScreens;
            if (NumMonitor >= sc.Length)
                return;
            switch (NumMonitor)
            {
                case 0:
                    // ALERT is not checked here; btnVisualizzaMessaggistica does that before
                    // calling. Only this slot is closed before reopening, so repeated calls for
                    // one monitor replace its form instead of stacking new ones.
                    if (this.myFormM0 != null)
                        myFormM0.Close();
                    myFormM0 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM0.StartPosition = FormStartPosition.Manual;
                    myFormM0.Bounds = sc[NumMonitor].Bounds;
                    myFormM0.Show();
                    break;
                case 1:
                    if (this.myFormM1 != null)
                        myFormM1.Close();
                    myFormM1 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM1.StartPosition = FormStartPosition.Manual;
                    myFormM1.Bounds = sc[NumMonitor].Bounds;
                    myFormM1.Show();
                    break;
                case 2:
                    if (this.myFormM2 != null)
                        myFormM2.Close();
                    myFormM2 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM2.StartPosition = FormStartPosition.Manual;
                    myFormM2.Bounds = sc[NumMonitor].Bounds;
                    myFormM2.Show();
                    break;
                case 3:
                    if (this.myFormM3 != null)
                        myFormM3.Close();
                    myFormM3 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM3.StartPosition = FormStartPosition.Manual;
                    myFormM3.Bounds = sc[NumMonitor].Bounds;
                    myFormM3.Show();
                    break;
                case 4:
                    if (this.myFormM4 != null)
                        myFormM4.Close();
                    myFormM4 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM4.StartPosition = FormStartPosition.Manual;
                    myFormM4.Bounds = sc[NumMonitor].Bounds;
                    myFormM4.Show();
                    break;
                case 5:
                    if (this.myFormM5 != null)
                        myFormM5.Close();
                    myFormM5 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM5.StartPosition = FormStartPosition.Manual;
                    myFormM5.Bounds = sc[NumMonitor].Bounds;
                    myFormM5.Show();
                    break;
                case 6:
                    if (this.myFormM6 != null)
                        myFormM6.Close();
                    myFormM6 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM6.StartPosition = FormStartPosition.Manual;
                    myFormM6.Bounds = sc[NumMonitor].Bounds;
                    myFormM6.Show();
                    break;
                case 7:
                    if (this.myFormM7 != null)
                        myFormM7.Close();
                    myFormM7 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM7.StartPosition = FormStartPosition.Manual;
                    myFormM7.Bounds = sc[NumMonitor].Bounds;
                    myFormM7.Show();
                    break;
                case 8:
                    if (this.myFormM8 != null)
                        myFormM8.Close();
                    myFormM8 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM8.StartPosition = FormStartPosition.Manual;
                    myFormM8.Bounds = sc[NumMonitor].Bounds;
                    myFormM8.Show();
                    break;
                case 9:
                    if (this.myFormM9 != null)
                        myFormM9.Close();
                    myFormM9 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM9.StartPosition = FormStartPosition.Manual;
                    myFormM9.Bounds = sc[NumMonitor].Bounds;
                    myFormM9.Show();
                    break;
                case 10:
                    if (this.myFormM10 != null)
                        myFormM10.Close();
                    myFormM10 = new FormVisMessaggistica(NumMonitor + 1);
                    myFormM10.StartPosition = FormStartPosition.Manual;
                    myFormM10.Bounds = sc[NumMonitor].Bounds;
                    myFormM10.Show();
                    break;
            }
        }
        #endregion

        #region SetupClassifica
        /// <summary>
        /// Opens the ranking settings dialog modally and waits for it to close.
        /// </summary>
        private void btnSetupClassifica_Click(object sender, RoutedEventArgs e)
        {
            ImpostazioniClassifiche mywin = new ImpostazioniClassifiche();
            bool? valueForSetAlert = mywin.ShowDialog();
            if ((valueForSetAlert == null ? true : valueForSetAlert.Value))
            {
                // Only the ranking forms are rebuilt. Draw-order and messaging forms stay as they
                // are.
                VisualizzaTutto(1, 0, 0);
            }
        }
        #endregion

        /// <summary>
        /// The method is static, so it needs no window instance; the constructor calls it once.
        /// </summary>
        public static void Load_TAB_SETTING_LINGUA()
        {
            // DataSet.Clear removes the rows of tables already in dsLingua but keeps the tables
            // themselves. The newly loaded table is then added next to them.
            App.dsLingua.Clear();
            try
            {
                // The connection and the query both run inside the try. Any failure shows the
                // exception text in a WinForms message box, leaves dataViewLingua unchanged and
                // leaves dsLingua cleared.
                UserController.ConnessioneDB_VS();
                string strCmd = "  SELECT * FROM visgare.TAB_SETTING_LINGUA order by ID";
                DataTable dtLingua = UserController.EseguiQuery_VS(strCmd);
                App.dsLingua.Tables.Add(dtLingua);
                // The query orders rows by ID. The default view wraps this same table, so the view
                // reflects exactly the rows just loaded.
                App.dataViewLingua = dtLingua.DefaultView;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message.ToString(), "Load Table DB TAB_SETTING_LINGUA", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }
    }
}
