/*
 * Italian page that turns an IOL licence on or off through the gestgaredb.LicenzaIOL table. On
 * load it sets the thread culture to Italian with a dd/MM/yyyy short date and fills the labels
 * from resource strings. The store button either runs licenza, which asks for a code through
 * PasswordBoxDialog and writes an encrypted marker row when the code matches, or deletes every row
 * of the table. All database work goes through the static MainWindow._controller.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per IOL.xaml
    /// </summary>
    public partial class IOL : Page
    {
        public IOL()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The pattern is changed after the culture is assigned, and it still takes effect
            // because the thread holds this same object.
            cultureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            TabAbilitazione.Header = global::GestGareC_View.Resources.Resource.Abilitazione;
            chAbilita.Content = global::GestGareC_View.Resources.Resource.Abilita;
            bMemorizza.Content = global::GestGareC_View.Resources.Resource.Memorizza;
            TabCanalidiPagamento.Header = global::GestGareC_View.Resources.Resource.Canali_di_Pagamento;

        }

        private void licenza()
        {
            string q = "Select * from gestgaredb.LicenzaIOL";
            System.Data.DataTable dt = MainWindow._controller.EseguiQuery(q);
            // An empty table means no licence yet; a row whose decrypted value is not
            // LICENZAVALIDA leads to the same prompt in the else branch.
            if (dt.Rows.Count == 0)
            {
                MessageBox.Show("ATTENZIONE == Inserire codice di licenza");
                PasswordBoxDialog f = new PasswordBoxDialog("Inserire il codice di licenza", "string");
                f.ShowDialog();
                // An empty result ends the method with no message and no insert.
                if (PasswordBoxDialog.risultato != "")
                {
                    string dd = DateTime.Now.ToString("dd");
                    // The expected code is built from today's two-digit day: on the 07th it is
                    // HS0SAV7, on the 23rd HS2SAV3.
                    if (PasswordBoxDialog.risultato != "HS" + dd.Substring(0, 1) + "SAV" + dd.Substring(1, 1))
                    {
                        MessageBox.Show("Licenza non valida!");
                        return;
                    }
                    else
                    {
                        // Apostrophes in the encrypted text are backslash-escaped because the
                        // value is concatenated straight into the SQL string literal.
                        q = "insert into gestgaredb.licenzaiol values ('" + MainWindow._controller.cripta("LICENZAVALIDA", "<ENCRYPTION_KEY>").Replace("'", "\\'") + "')";
                        MainWindow._controller.EseguiQueryGenerica(q);
                    }
                }
            }
            else
            {
                string va = MainWindow._controller.decripta(dt.Rows[0][0].ToString().Trim(), "<ENCRYPTION_KEY>");
                if (va != "LICENZAVALIDA")
                {
                    PasswordBoxDialog f = new PasswordBoxDialog("Inserire il codice di licenza", "string");
                    f.ShowDialog();
                    if (PasswordBoxDialog.risultato != "")
                    {
                        string dd = DateTime.Now.ToString("dd");
                        if (PasswordBoxDialog.risultato != "HS" + dd.Substring(0, 1) + "SAV" + dd.Substring(1, 1))
                        {
                            MessageBox.Show("Licenza non valida!");
                            return;
                        }
                        else
                        {
                            q = "insert into gestgaredb.LicenzaIOL values ('" + MainWindow._controller.cripta("LICENZAVALIDA", "<ENCRYPTION_KEY>").Replace("'", "\\'") + "')";
                            MainWindow._controller.EseguiQueryGenerica(q);
                        }
                    }
                    
                }
            }
        }
        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            if (chAbilita.IsChecked == true)
                licenza();
            else
            {
                // Removing every row puts the table back in its empty state, so enabling again
                // asks for a code.
                string q = "delete from gestgaredb.LicenzaIOL ";
                MainWindow._controller.EseguiQueryGenerica(q);
            }
            // Shown in every case, including after licenza has rejected the code.
            MessageBox.Show("Elaborazione completata");
        }
    }
}
