using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace GestGareC_View
{
    public partial class Programma
    {
        /// <summary>
        /// Mette nella pagina i controlli che Programma.Controlli crea nel codice, nell'ordine in cui li dichiara:
        /// ogni scheda (TabItem) va in tabMain, salvo quelle dei TabControl interni (premi in tab, impostazioni
        /// online e finali in TabVarie, iscrizioni online in tbIscrizioniOnLine); ogni altro controllo va nella
        /// scheda che lo precede; quelli prima di tabMain e i pulsanti Leggi/Memorizza/Cancella gara stanno in
        /// testa alla pagina.
        /// </summary>
        private void ComponiPagina()
        {
            WrapPanel testa = new WrapPanel();
            WrapPanel corrente = testa;
            foreach (FieldInfo campo in typeof(Programma).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                FrameworkElement controllo = campo.GetValue(this) as FrameworkElement;
                if (controllo == null || controllo.Parent != null || controllo == tabMain) continue;
                if (controllo is TabItem scheda)
                {
                    corrente = new WrapPanel();
                    scheda.Header = scheda.Name = campo.Name;
                    scheda.Content = new ScrollViewer { Content = corrente };
                    if (scheda == TabPremi2 || scheda == TabPremiRiservati)
                        tab.Items.Add(scheda);
                    else if (scheda == ImpOnLine || scheda == TipiFinali)
                        TabVarie.Items.Add(scheda);
                    else if (scheda == TabGenerale || scheda == TabSviluppoBatterie || scheda == TabOperatività)
                        tbIscrizioniOnLine.Items.Add(scheda);
                    else
                        tabMain.Items.Add(scheda);
                }
                else if (controllo == bLeggiGara || controllo == bMemorizza || controllo == bCancellaGara || tabMain.Items.Count == 0)
                    testa.Children.Add(controllo);
                else
                    corrente.Children.Add(controllo);
            }
            // Le liste di Elemento/ElementoIOL si spuntano: una casella legata a Selezionato con il testo di Nome.
            FrameworkElementFactory casella = new FrameworkElementFactory(typeof(CheckBox));
            casella.SetBinding(ContentControl.ContentProperty, new Binding("Nome"));
            casella.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Selezionato") { Mode = BindingMode.TwoWay });
            listCategorie.ItemTemplate = listQualifiche.ItemTemplate = listClaSpe.ItemTemplate = lvSequenze.ItemTemplate = new DataTemplate { VisualTree = casella };
            DockPanel.SetDock(testa, Dock.Top);
            Content = new DockPanel { Children = { testa, tabMain } };
        }
    }
}
