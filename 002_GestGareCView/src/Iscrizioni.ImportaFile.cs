using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.Odbc;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Controls;
using GestGareC_Controller;

namespace GestGareC_View
{
    public partial class Iscrizioni : Page, Interface1
    {
        private void tCognome_Nome_KeyDown(object sender, KeyEventArgs e)
        {
            if (tCognome_Nome.Text.Length < 3) return;
            dgFiltroTiratori.Visibility = Visibility.Visible;
            var specialita = MainWindow._controller.Safe(codice_specialita + "");
            DataTable tab = MainWindow._controller.EseguiQuery("select Cognome_Nome 'Tiratore', Tessera,"+
                "DATE_FORMAT(Data_Nascita,'%d/%m/%Y') 'Data di Nascita', " +
                "(select Categoria from quariza.tiratoririga b where a.Tessera = b.Tessera " +
                "and Specialita = '" + specialita + "' limit 0,1) 'Categoria', \r\n " +
                "(select Qualifica from quariza.tiratoririga b where a.Tessera = b.Tessera " +
                "and Specialita = '" + specialita + "' limit 0,1) 'Qualifica' ,\r\n" +
                "a.Societa 'Codice Soc', b.ragionesociale 'Descrizione Soc', " +
                "(select d.Regione from quariza.comuni c, quariza.province d where c.Provincia = d.codice and \r\n" +
                "c.CodiceIstat = b.codiceistat limit 0,1) 'Regione', a.Anno, a.Sesso \r\n" +
                "from quariza.tiratoritestata a, quariza.societa b where Cognome_Nome like '" +
                tCognome_Nome.Text.Replace(@"\", @"\\").Replace("'", @"\'") + "%' and a.Societa = b.codice and " +
                "a.Tessera like '%" + MainWindow._controller.Safe(tTessera.Text) + "%' order by Cognome_Nome");
            if (tab == null) return;
            dgFiltroTiratori.ItemsSource = tab.DefaultView;
        }

        public string SelezionaFileCry()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "File GG25 (*.csv)|*.csv|Tutti i file (*.*)|*.*";
            openFileDialog.Title = "Seleziona il file iscritti (.csv)";

            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                return openFileDialog.FileName;
            }

            return "";
        }

        private void bImportaFileToolbar_Click(object sender, RoutedEventArgs e)
        {
            //Selezionare e caricare il file csv
            var file = SelezionaFileCry();
            if (file == "") return;
            int i = 0;
            importazione = true;

            //Caricare ogni riga nei controlli usati anche dagli iscritti
            foreach (var line in File.ReadLines(file))
            {
                i++;
                if (i == 1) continue;
                try
                {

                if (MainWindow.glo.mixedTeam == 0)
                {
                    string[] elementi = line.Split(';');
                    var nome = elementi[1];
                    tCognome_Nome.Text = elementi[1].ToUpper() + " " + elementi[0];
                    tTessera.Text = elementi[6];
                    string sesso = "M";
                    if (elementi[2].Split(' ')[1] != "Men") sesso = "W";
                    for (int j = 0; j < cCategoria.Items.Count; j++)
                    {
                        if (cCategoria.Items[j].ToString().Trim().Split('-')[0].Trim() == sesso)
                        {
                            cCategoria.SelectedIndex = j;
                            break;
                        }
                    }
                    dtpDataNascita.SelectedDate = Convert.ToDateTime(elementi[8]);
                    tbibNumber.Text = elementi[6];
                    for (int j = 0; j < cCodNaz.Items.Count; j++)
                    {
                        if (cCodNaz.Items[j].ToString().Trim().Split('-')[0].Trim() == elementi[5])
                        {
                            cCodNaz.SelectedIndex = j;
                            break;
                        }
                    }
                    _02_ScriviIscrizioni(bImportaFileToolbar, new RoutedEventArgs());
                    var comando = "select * from gestgaredb.iscrizioni order by id desc limit 0,1";
                    var tabellaId = MainWindow._controller.EseguiQuery(comando);
                    comando = "insert into `gestgaredb`.`iscrizioni_cognome_nome` values (" +
                    tabellaId.Rows[0][0].ToString().Trim() + " , '" +
                    MainWindow._controller.Safe(nome.Substring(0, 1).ToUpper() + nome.Substring(1).ToLower()) +
                    "' , '" + MainWindow._controller.Safe(elementi[0].ToUpper()) + "')";
                    MainWindow._controller.EseguiQueryGenerica(comando);
                }
                else //MixedTeam
                {
                    #region MixedTeam
                    string[] elementi = line.Split(';');

                    var nome = elementi[1];
                    tCognome_Nome.Text = elementi[1].ToUpper() + " " + elementi[0];
                    tTessera.Text = elementi[6];
                    string sesso = elementi[7] == "F" ? "W" : "M";
                    for (int j = 0; j < cCategoria.Items.Count; j++)
                    {
                        if (cCategoria.Items[j].ToString().Trim().Split('-')[0].Trim() == sesso)
                        {
                            cCategoria.SelectedIndex = j;
                            break;
                        }
                    }
                    dtpDataNascita.SelectedDate = Convert.ToDateTime(elementi[8]);
                    tbibNumber.Text = elementi[6];
                    for (int j = 0; j < cCodNaz.Items.Count; j++)
                    {
                        if (cCodNaz.Items[j].ToString().Trim().Split('-')[0].Trim() == elementi[4])
                        {
                            cCodNaz.SelectedIndex = j;
                            break;
                        }
                    }
                    cSquadra.Text = elementi[5];
                    tCatSquadra.Text = "A";
                    _02_ScriviIscrizioni(bImportaFileToolbar, new RoutedEventArgs());
                    var comando = "select * from gestgaredb.iscrizioni order by id desc limit 0,1";
                    var tabellaId = MainWindow._controller.EseguiQuery(comando);
                    comando = "insert into `gestgaredb`.`iscrizioni_cognome_nome` values (" +
                    tabellaId.Rows[0][0].ToString().Trim() + " , '" +
                    MainWindow._controller.Safe(nome.Substring(0, 1).ToUpper() + nome.Substring(1).ToLower()) +
                    "' , '" + MainWindow._controller.Safe(elementi[0].ToUpper()) + "')";
                    MainWindow._controller.EseguiQueryGenerica(comando);
                    #endregion
                }
                }
                catch (Exception ex)
                {
                    MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Iscrizioni", "bImportaFileToolbar_Click", "Riga " + i.ToString() + ": " + ex.Message);
                }
            }
            importazione = false;
            MessageBox.Show("Importazione terminata");
        }

        public partial class ClassificheSpeciali : INotifyPropertyChanged
        {
#if DOPPIONE // stesso campo compilato in Iscrizioni.ClassificheSpeciali.cs
            private bool _isSelected;
#endif

            public string Nome { get; set; }
        }
    }
}
