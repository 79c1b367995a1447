/*
 * Routes double-clicks on the menu_tree entries to the page, window, external program or action
 * behind each entry, choosing by the clicked item's Header text. An item nested under another
 * TreeViewItem is a per-race entry: its Tag is split into annoselezionato and garaselezionata,
 * which are stored in the window's fields and passed to LeggiGara before the matching page is
 * shown in pagine. A top-level entry is a general command, and many of them first check a flag on
 * lic, stopping with a message when it is false. BtnEsci_Click reuses the same handler by
 * selecting the "Esci" item and calling it directly. DoEvents flushes pending dispatcher work, and
 * the Activated and Deactivated handlers dim the window while it is inactive.
 */
using GestGareC_Controller;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Interface1
    {
        /// <summary>
        /// Reads menu_tree.SelectedItem rather than sender or e, so whatever item is selected when
        /// the handler runs decides the action. BtnEsci_Click depends on this. Nothing happens when
        /// no item is selected, or when the selection is not a TreeViewItem.
        /// </summary>
        private void menu_tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as cast yields null both for an empty selection and for a selected object that
            // is not a TreeViewItem.
            TreeViewItem _treeViewItem = menu_tree.SelectedItem as TreeViewItem;

            if (_treeViewItem != null)
            {
                // Parent is a TreeViewItem only for nested entries. A root entry's logical parent
                // is the TreeView itself, so the cast gives null and control goes to the
                // general-command switch further down.
                TreeViewItem _parent = _treeViewItem.Parent as TreeViewItem;

                if (_parent != null)
                {
                    // Header is an object, so each string case matches only when Header is a
                    // string with exactly that text, including case, spaces and accents. Renaming
                    // an entry where the tree is built silently disables its action, and any
                    // header that matches no case does nothing.
                    switch (_treeViewItem.Header)
                    {
                        case "Programma":

                            // The Tag must read "<number> <number>", with the value for
                            // annoselezionato first. For example, Tag "2024 7" splits into
                            // ["2024","7"], giving garaselezionata = 7 and annoselezionato = 2024.
                            // A null Tag, a single token or a double space ("2024  7" gives an
                            // empty second element) throws here. That happens outside the try
                            // below, so the exception leaves the handler.
                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            // LeggiGara runs only after both fields are set and before any
                            // navigation, so the page is requested with the new race already
                            // loaded through these fields.
                            LeggiGara(annoselezionato, garaselezionata);

                            // Relative resource address of the form
                            // "AssemblyName;component/Page.xaml", pointing to a XAML page compiled
                            // into the GestGareC_View assembly. Every navigating case in this
                            // handler builds its address the same way.
                            var uriProgramma = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
                            try
                            {
                                // When the string is not well formed, nothing is shown and no
                                // message appears.
                                if (uriProgramma.IsWellFormedOriginalString())
                                {
                                    // Uri equality compares the relative strings. If the requested
                                    // page is already current, its content is reloaded with
                                    // Refresh instead of being navigated to again, so a second
                                    // double-click on the same entry reloads it.
                                    if (pagine.CurrentSource == uriProgramma)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriProgramma);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Same sequence as "Programma": parse the Tag, load the race, then show or
                        // reload Iscrizioni.xaml.
                        case "Iscrizioni":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriIscrizioni = new Uri("GestGareC_View;component/Iscrizioni.xaml", UriKind.Relative);
                            try
                            {
                                if (uriIscrizioni.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriIscrizioni)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriIscrizioni);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Same sequence, targeting ComposizioneSquadre.xaml.
                        case "Composizione Squadre":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriComposizioneSqaudre = new Uri("GestGareC_View;component/ComposizioneSquadre.xaml", UriKind.Relative);
                            try
                            {
                                if (uriComposizioneSqaudre.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriComposizioneSqaudre)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriComposizioneSqaudre);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Unlike the other per-race entries, this one opens a separate window
                        // instead of navigating pagine, and shows a wait cursor while it does.
                        case "Situazione Squadre":
                            // The wait cursor covers the Tag parsing, LeggiGara and the
                            // construction of the new window.
                            Cursor = Cursors.Wait;
                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);
                            // A new SitSquadreGriglia is created on every double-click, so
                            // repeated clicks open several independent windows.
                            SitSquadreGriglia sitSquadrePage = new SitSquadreGriglia();
                            // Show is non-modal and returns at once, so the arrow cursor comes
                            // back as soon as the window appears, not when it closes.
                            sitSquadrePage.Show();
                            Cursor = Cursors.Arrow;
                            break;

                        // Same parse-load-navigate sequence, targeting Risultati.xaml.
                        case "Risultati":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriRisultati = new Uri("GestGareC_View;component/Risultati.xaml", UriKind.Relative);
                            try
                            {
                                if (uriRisultati.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriRisultati)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriRisultati);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Same sequence, targeting FineGara.xaml.
                        case "Fine Gara":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriFineGara = new Uri("GestGareC_View;component/FineGara.xaml", UriKind.Relative);
                            try
                            {
                                if (uriFineGara.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriFineGara)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriFineGara);
                                    }
                                }

                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Same sequence, targeting Stampe.xaml.
                        case "Stampe":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriStampe = new Uri("GestGareC_View;component/Stampe.xaml", UriKind.Relative);
                            try
                            {
                                if (uriStampe.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriStampe)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriStampe);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Same sequence, targeting Classifiche.xaml.
                        case "Classifiche":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriClassifiche = new Uri("GestGareC_View;component/Classifiche.xaml", UriKind.Relative);
                            try
                            {
                                if (uriClassifiche.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriClassifiche)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriClassifiche);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Same sequence, targeting Premi.xaml.
                        case "Premi":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriPremi = new Uri("GestGareC_View;component/Premi.xaml", UriKind.Relative);
                            try
                            {
                                if (uriPremi.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriPremi)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriPremi);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // The header text differs from the page name: this entry loads the race
                        // and then shows FinePremi.xaml.
                        case "Consuntiva Premi":

                            garaselezionata = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[1]);
                            annoselezionato = Convert.ToInt32(_treeViewItem.Tag.ToString().Split(' ')[0]);
                            LeggiGara(annoselezionato, garaselezionata);

                            var uriPremiConsultati = new Uri("GestGareC_View;component/FinePremi.xaml", UriKind.Relative);
                            try
                            {
                                if (uriPremiConsultati.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriPremiConsultati)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriPremiConsultati);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;
                    }
                }
                else
                {
                    // Top-level entries. None of these cases reads the Tag or calls LeggiGara, so
                    // they work on whatever race fields were left by earlier clicks.
                    switch (_treeViewItem.Header)
                    {
                        case "Home Page":
                            // License gate. When lic.gg is false, a message is shown and return
                            // leaves the whole handler, so nothing is navigated.
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uri = new Uri("GestGareC_View;component/Cruscotto.xaml", UriKind.Relative);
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
                                    // resetPie runs after both Navigate and Refresh, but only when
                                    // the address is well formed.
                                    resetPie();
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        case "Cerca Gara":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var assem = typeof(RicercaGara).Assembly;

                            var uriRicercaGara = new Uri("GestGareC_View;component/RicercaGara.xaml", UriKind.Relative);
                            try
                            {
                                if (uriRicercaGara.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriRicercaGara)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriRicercaGara);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Uses the same Programma.xaml page as the per-race "Programma" entry. The
                        // difference is the state set up before navigating.
                        case "Nuova Gara":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var assem2 = typeof(RicercaGara).Assembly;

                            var uriNuova = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
                            try
                            {
                                if (uriNuova.IsWellFormedOriginalString())
                                {
                                    // garaselezionata is set to 0 before the page is shown, and
                                    // LeggiGara is not called. annoselezionato keeps the value
                                    // from the last per-race click. This reset is what separates
                                    // this entry from opening an existing race on the same page.
                                    garaselezionata = 0;
                                    if (pagine.CurrentSource == uriNuova)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriNuova);
                                    }
                                    // Like "Home Page", this entry calls resetPie after showing
                                    // its page.
                                    resetPie();
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // This entry and the next two ("Diagnostica", "Impostazioni") have no
                        // license check, so they open whatever the lic flags hold.
                        case "Duplica Gara":

                            var uriDuplica = new Uri("GestGareC_View;component/DG.xaml", UriKind.Relative);
                            try
                            {
                                if (uriDuplica.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriDuplica)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriDuplica);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        case "Diagnostica":

                            var uriDiagnostica = new Uri("GestGareC_View;component/Errori.xaml", UriKind.Relative);
                            try
                            {
                                if (uriDiagnostica.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriDiagnostica)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriDiagnostica);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        case "Impostazioni":

                            var uriImpostazioni = new Uri("GestGareC_View;component/Impostazioni.xaml", UriKind.Relative);
                            try
                            {
                                if (uriImpostazioni.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriImpostazioni)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriImpostazioni);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Gated on lic.gg, like "Home Page", "Cerca Gara" and "Nuova Gara".
                        case "Tabelle":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriTabelle = new Uri("GestGareC_View;component/Tabelle.xaml", UriKind.Relative);
                            try
                            {
                                if (uriTabelle.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriTabelle)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriTabelle);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Gated on lic.gg, then shows or reloads Schemi.xaml.
                        case "Schemi":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriSchemi = new Uri("GestGareC_View;component/Schemi.xaml", UriKind.Relative);
                            try
                            {
                                if (uriSchemi.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriSchemi)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriSchemi);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Gated on lic.gg, then shows or reloads AllineaQuariza.xaml.
                        case "Allinea Quariza":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriAllineaQuariza = new Uri("GestGareC_View;component/AllineaQuariza.xaml", UriKind.Relative);
                            try
                            {
                                if (uriAllineaQuariza.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriAllineaQuariza)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriAllineaQuariza);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Gated on lic.gg, then shows or reloads MonitorCampi.xaml.
                        case "Monitor Campi":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriMonitorCampi = new Uri("GestGareC_View;component/MonitorCampi.xaml", UriKind.Relative);
                            try
                            {
                                if (uriMonitorCampi.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriMonitorCampi)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriMonitorCampi);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Gated on lic.gg, then shows or reloads GestioneCentraline.xaml.
                        case "Gestione Centraline":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriCentraline = new Uri("GestGareC_View;component/GestioneCentraline.xaml", UriKind.Relative);
                            try
                            {
                                if (uriCentraline.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriCentraline)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriCentraline);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Opens a new, non-modal LogElfipa window on every double-click, with no
                        // license check. Several copies can be open at once.
                        case "Log Elfipa":
                            LogElfipa logElfipaView = new LogElfipa();
                            logElfipaView.Show();
                            break;

                        // Same as "Log Elfipa": a new LogBatterie window each time, with no
                        // license check.
                        case "Log Batterie":
                            LogBatterie logBatterieView = new LogBatterie();
                            logBatterieView.Show();

                            break;

                        case "Gestione Live":
                            // Gated on lic.live instead of lic.gg. A false value shows its own
                            // message and leaves the handler.
                            if (!lic.live)
                            {
                                MessageBox.Show("Attenzione! Modulo Live non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriGestioneLive = new Uri("GestGareC_View;component/GestioneLive.xaml", UriKind.Relative);
                            try
                            {
                                if (uriGestioneLive.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriGestioneLive)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriGestioneLive);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        case "GestPremi":
                            // Gated on lic.gp. The page shown is GP.xaml.
                            if (!lic.gp)
                            {
                                MessageBox.Show("Attenzione! Modulo GestPremi non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriGG = new Uri("GestGareC_View;component/GP.xaml", UriKind.Relative);
                            try
                            {
                                if (uriGG.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriGG)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriGG);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        case "IOL":
                            // Gated on lic.iol before IOL.xaml is shown.
                            if (!lic.iol)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriIol = new Uri("GestGareC_View;component/IOL.xaml", UriKind.Relative);
                            try
                            {
                                if (uriIol.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriIol)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriIol);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Gated on lic.gg, then shows or reloads Utilita.xaml.
                        case "Utilità":
                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriUtilita = new Uri("GestGareC_View;component/Utilita.xaml", UriKind.Relative);
                            try
                            {
                                if (uriUtilita.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriUtilita)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriUtilita);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Starts an external executable from a fixed absolute path. If the file
                        // does not exist, the case does nothing and shows no message. The handler
                        // does not wait for the started process.
                        case "GestGare VS":

                            if (System.IO.File.Exists(@"C:\GestGare25\GestGare25 VS.exe"))
                            {
                                Process process = new Process();
                                string _path = _controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                                process.StartInfo.FileName = @"C:\GestGare25\GestGare25 VS.exe";
                                process.Start();
                            }
                            break;

                        // Same pattern as "GestGare VS", launching a different executable from the
                        // same folder when it exists.
                        case "VS25 - Vis. Classifiche":

                            if (System.IO.File.Exists(@"C:\GestGare25\GGVS25.exe"))
                            {
                                Process process = new Process();
                                string _path = _controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                                process.StartInfo.FileName = @"C:\GestGare25\GGVS25.exe";
                                process.Start();
                            }
                            break;

                        // Gated on lic.gg, then shows or reloads PiuGare.xaml.
                        case "Classifica su più gare":

                            if (!lic.gg)
                            {
                                MessageBox.Show("Attenzione! Modulo GestGare25 non abilitato. Chiamare Ixbelix per abilitazione");
                                return;
                            }

                            var uriClassificheMultipla = new Uri("GestGareC_View;component/PiuGare.xaml", UriKind.Relative);
                            try
                            {
                                if (uriClassificheMultipla.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriClassificheMultipla)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriClassificheMultipla);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // No license check here or in the "Assistenza" and "Moduli Installati"
                        // cases below.
                        case "Stampe Giochi del Mediterraneo":

                            var uriGiochiMediterraneo = new Uri("GestGareC_View;component/StampeGiochi.xaml", UriKind.Relative);
                            try
                            {
                                if (uriGiochiMediterraneo.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriGiochiMediterraneo)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriGiochiMediterraneo);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        // Shows or reloads Assistenza.xaml with no gate.
                        case "Assistenza":

                            var uriAssistenza = new Uri("GestGareC_View;component/Assistenza.xaml", UriKind.Relative);
                            try
                            {
                                if (uriAssistenza.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriAssistenza)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriAssistenza);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;
                         // Shows or reloads ModuliInstallatiPage.xaml with no gate.
                         case "Moduli Installati":

                            var uriModuliInstallati = new Uri("GestGareC_View;component/ModuliInstallatiPage.xaml", UriKind.Relative);
                            try
                            {
                                if (uriModuliInstallati.IsWellFormedOriginalString())
                                {
                                    if (pagine.CurrentSource == uriModuliInstallati)
                                    {
                                        pagine.NavigationService.Refresh();
                                    }
                                    else
                                    {
                                        pagine.Navigate(uriModuliInstallati);
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            break;

                        case "Manuale":

                            // The relative file name is resolved against the process's current
                            // working directory, not the executable's folder, so the manual is
                            // found only when the working directory contains it.
                            bool result = ApriPdf("Manuale.pdf");
                            if (!result)
                            {
                                MessageBox.Show("Errore nell'apertura del file");
                            }
                            
                            break;

                        case "Esci":
                            MessageBoxResult ris;
                            // Asks for confirmation with a Yes/No box. Any answer other than Yes
                            // leaves the window open.
                            ris = MessageBox.Show("Vuoi chiudere GG25?", "ATTENZIONE", MessageBoxButton.YesNo);
                            if (ris == MessageBoxResult.Yes) this.Close();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a file with the program the operating system associates with it, returning false
        /// instead of throwing when the file is missing or cannot be launched. Diagnostic text goes
        /// to Console output only; callers decide what the user sees.
        /// </summary>
        public static bool ApriPdf(string percorso)
        {
            // File.Exists returns false rather than throwing for a null, empty or inaccessible
            // path, so those inputs also end here with false.
            if (!File.Exists(percorso))
            {
                Console.WriteLine("File non trovato: " + percorso);
                return false;
            }

            try
            {
                // UseShellExecute is set explicitly because shell execution is what lets a
                // document, rather than an executable, be opened by its associated application,
                // and the default for this property differs between .NET Framework and .NET Core.
                Process.Start(new ProcessStartInfo
                {
                    FileName = percorso,
                    UseShellExecute = true
                });
                // true means the launch request succeeded, not that a viewer actually displayed
                // the document.
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Console.WriteLine("Impossibile aprire il file: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes the exit button behave exactly like double-clicking the "Esci" menu entry,
        /// including the confirmation dialog, by reusing menu_tree_MouseDoubleClick.
        /// </summary>
        private void BtnEsci_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem itemEsci = null;

            // Only the top-level items are searched. An "Esci" nested under another item would not
            // be found, and then the button does nothing.
            foreach (var item in menu_tree.Items)
            {
                // Items that are not TreeViewItem instances are skipped. Header.ToString() is
                // compared, so a null Header on a TreeViewItem checked before the match would
                // throw.
                if (item is TreeViewItem tvi && tvi.Header.ToString() == "Esci")
                {
                    itemEsci = tvi;
                    break;
                }
            }

            if (itemEsci != null)
            {
                // Selecting the item must come before the call, because the handler reads
                // menu_tree.SelectedItem and ignores its event arguments. The selection stays on
                // "Esci" even if the user answers No.
                itemEsci.IsSelected = true;
                // Synthetic event arguments with timestamp 0, built only to satisfy the handler's
                // signature. The handler does not read them.
                MouseButtonEventArgs doubleClickArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = itemEsci
                };
                // Called directly, so no routed event is raised and no other MouseDoubleClick
                // listeners run.
                menu_tree_MouseDoubleClick(menu_tree, doubleClickArgs);
            }
        }


		/// <summary>
		/// Processes all dispatcher work queued above Background priority, such as pending
		/// rendering and input, before returning. Any event handler may run re-entrantly during the
		/// call.
		/// </summary>
		public static void DoEvents()
		{
			DispatcherFrame frame = new DispatcherFrame();
			// The callback is queued at Background priority, so it runs only after higher-priority
			// pending operations. Setting Continue to false is what ends the nested frame.
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f)
			{
				((DispatcherFrame)f).Continue = false;

				// The delegate's return value is unused by the dispatcher here, so null is
				// returned.
				return null;
			}), frame);
			// PushFrame blocks and runs a nested message loop on the current thread until the
			// queued callback clears Continue.
			Dispatcher.PushFrame(frame);
		}

        /// <summary>
        /// Restores full opacity whenever the window becomes the active window again.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            this.Opacity = 1;
        }

        /// <summary>
        /// Dims the window to half opacity while another window has focus, pairing with
        /// Window_Activated.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Opacity = 0.5;
        }

    }

}
