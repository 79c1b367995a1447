/*
 * Shows the society's competitions on a WPF page. On load it sets the Italian culture, fills the
 * header labels from the first settings row, shows a logo if the image file exists, fills the
 * specialty filter and loads the list. CaricaGare builds one SQL query from the description text
 * box, the specialty combo and the ordering combo. It runs the query through MainWindow's static
 * controller and refills the bound Gare collection in place. Double-clicking a competition writes
 * its year and number into MainWindow's static fields and the shared Glo object, then navigates to
 * the Programma page.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using GestGareC_Controller;
using GestGareC_Model;
using System.Windows.Controls.Primitives;
using System.Threading;

using System.Globalization;
using System.ServiceProcess;

using System.IO.Ports;
using static System.Net.Mime.MediaTypeNames;

using System.Resources;
using GestGareC_View.Resources;

namespace GestGareC_View
{
	public partial class Cruscotto : System.Windows.Controls.Page
	{
		Glo glo = MainWindow.glo;
		public Cruscotto()
		{
			InitializeComponent();
			Gare = new ObservableCollection<Gara>(); // Inizializza la collezione
			DataContext = this; // Imposta il DataContext per il binding
		} // Nuovo metodo per impostare il controller

		/// <summary>
		/// Stores an instance controller, while the methods shown read and query through the static
		/// MainWindow._controller.
		/// </summary>
		public void SetController(UserController controller)
		{
			_controller = controller;
		}
		public ObservableCollection<Gara> Gare { get; set; }

		private UserController _controller; // Riferimento al controller

		/// <summary>
		/// One display row of the list, with every value kept as a trimmed string and the dates
		/// already formatted as dd/MM/yyyy by the query. Ga holds the competition number, and
		/// Descrizione joins year, number and name, e.g. "2024 12 - Trofeo".
		/// </summary>
		public class Gara
		{ 
			public string Anno { get; set; }
			public string Ga { get; set; }
			public string Descrizione { get; set; }
			public string Specialita { get; set; }
			public string DataInizioGara { get; set; }
			public string DataFineGara { get; set; }
			public string TipoGara { get; set; }
			public string NumeroPiattelli { get; set; }
			public string Iscritti { get; set; }
		}
		void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// The short date pattern is changed on the same culture object after it is assigned,
			// so the change still applies to the current thread.
			CultureInfo culture = new CultureInfo("it");
			System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
			lFiltraperSpecialità.Content = Resource.Filtra_per_Specialita___;
			lOrdinaper.Content = Resource.Ordina_per___;
			lCercaperdescrizionegara.Content = Resource.Cerca_per_descrizione_gara___;

			// Leggo le impostazioni della società
			DataTable impostazioni;
			// Expects at least one settings row: Rows[0] on an empty table throws here, before the
			// try block below, so the exception leaves the handler.
			impostazioni = MainWindow._controller.LeggiImpostazioni();
			lCodiceSocieta.Content = Convert.ToString(impostazioni.Rows[0]["Codice_Societa"]);
			lNomeSocieta.Content = Convert.ToString(impostazioni.Rows[0]["Nome1"]);
			lIndirizzo.Content = Convert.ToString(impostazioni.Rows[0]["Indirizzo"]);
			lCapSocieta.Content = Convert.ToString(impostazioni.Rows[0]["Cap"]);
			lLocalitaSocieta.Content = Convert.ToString(impostazioni.Rows[0]["Localita"]) + "  (" + Convert.ToString(impostazioni.Rows[0]["Provincia"]) + ")";

			// The empty catch covers the logo, the specialty list and the first load, so any
			// failure there leaves the page partly filled with no message.
			try
			{
				string percorsofileimmaginelogo = @"C:\GestGare25\Loghi\Logo_Fitav_New.png";
				if (System.IO.File.Exists(percorsofileimmaginelogo))
				{
					BitmapImage imageSource = new BitmapImage();
					imageSource.BeginInit();
					imageSource.UriSource = new Uri(percorsofileimmaginelogo, UriKind.RelativeOrAbsolute);
					imageSource.EndInit();
					iLogo.Source = imageSource;
				}

				string sqlspe;
				DataTable spe;
				
				sqlspe = "select * from gestgaredb.tabspecialita order by Descrizione";
				spe = MainWindow._controller.EseguiQuery(sqlspe);
				// "Tutte" sits at index 0 and means no filter, which is why CaricaGare tests
				// SelectedIndex > 0. The other items are "code - description", so the code can be
				// split back out on '-' and must not itself contain '-'.
				cbSpecialita.Items.Add("Tutte");
				for (int i = 0; i < spe.Rows.Count; i++)
				{
					cbSpecialita.Items.Add(spe.Rows[i][0].ToString().Trim() + " - " + spe.Rows[i][1].ToString().Trim());
				}

				CaricaGare();
			}
			catch
			{

			}
		}

		private void CaricaGare()
		{
			string sqlBase;
			// CaricaGare reads columns 0 to 8 by position, so their order must not change. SP is
			// an extra tenth column used only by HAVING: selecting "TR - Trap" gives
			// Split('-')[0].Trim() = "TR" and HAVING SP = 'TR'. The description text passes
			// through Safe before going into the LIKE pattern. With no ordering chosen (-1) or
			// index 0 the list sorts by start date descending, otherwise by year descending, with
			// ties by number descending.
			sqlBase = "SELECT Anno, Gara, Denominazione1 'Descrizione', \r\n " +
				  "(Select Descrizione from tabspecialita b where a.Specialita = b.Codice) 'Specialita', \r\n " +
				  "date_format(Data_Inizio,'%d/%m/%Y') 'Data Inizio Gara', date_format(Data_Fine,'%d/%m/%Y') 'Data Fine Gara', \r\n " +
				  "IF(Gara_Scorrere = 'S', 'Gara a Scorrere','Gara a Sorteggio') 'Tipo Gara', Piattelli_Ind 'Numero Piattelli',\r\n" +
				  "(select count(*) from iscrizioni b where a.ID = b.IDGara) 'Iscritti', Specialita as 'SP'\r\n" +
				  "FROM programma a where Annullata = 0 and Denominazione1 like '%" + MainWindow._controller.Safe(tDenominazioneGara.Text) + "%'\r\n" +
				  (cbSpecialita.SelectedIndex > 0 ? " HAVING SP = '" + cbSpecialita.Items[cbSpecialita.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "' " : "") + " \r\n" +
				  (cbOrdinamento.SelectedIndex <= 0 ? "   order by Data_Inizio DESC, gara desc " : "  order by anno DESC, gara desc ");

			DataTable tabellagare;
			tabellagare = MainWindow._controller.EseguiQuery(sqlBase);

			// Clearing and refilling the same ObservableCollection updates the bound view without
			// resetting the DataContext.
			Gare.Clear();
			for (int i = 0; i < tabellagare.Rows.Count; i++)
			{
				Gare.Add(new Gara
				{
					Anno = tabellagare.Rows[i][0].ToString().Trim(),
					Ga = tabellagare.Rows[i][1].ToString().Trim(),
					Descrizione = tabellagare.Rows[i][0].ToString().Trim() + " " + tabellagare.Rows[i][1].ToString().Trim() + " - " + tabellagare.Rows[i][2].ToString().Trim(),
					Specialita = tabellagare.Rows[i][3].ToString().Trim(),
					DataInizioGara = tabellagare.Rows[i][4].ToString().Trim(),
					DataFineGara = tabellagare.Rows[i][5].ToString().Trim(),
					TipoGara = tabellagare.Rows[i][6].ToString().Trim(),
					NumeroPiattelli = tabellagare.Rows[i][7].ToString().Trim(),
					Iscritti = tabellagare.Rows[i][8].ToString().Trim(),
				});
			}
		}

		/// <summary>
		/// Column 4 is taken as dd/MM/yyyy and rebuilt as yyyy-MM-dd for parsing, e.g. "05/03/2024"
		/// becomes "2024-03-05". The background then follows whether today is after, on or before
		/// that date. Any cast or parse failure leaves the default background.
		/// </summary>
		private void dgGareInCorso_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			try
			{
				string data;
				data = ((DataRowView)e.Row.DataContext).Row.ItemArray[4].ToString();

				DateTime dataingara = DateTime.Parse(data.Split('/')[2] + "-" + data.Split('/')[1] + "-" + data.Split('/')[0]).Date;
				DateTime datadioggi = DateTime.Now.Date;

				if (datadioggi > dataingara)
				{
					// Lo facciamo diventare azzurro
					e.Row.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#3F8692"));
				}
				if (datadioggi == dataingara)
				{
					e.Row.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#2C3E50"));
				}
				if (datadioggi < dataingara)
				{
					e.Row.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#3C7080"));
				}
			}
			catch { }
		}
		/// <summary>
		/// Acts only when the element under the mouse sits directly inside a DataGridCell and
		/// exactly one row is selected, so headers and empty space are ignored.
		/// </summary>
		private void dgGareInCorso_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			IInputElement element = e.MouseDevice.DirectlyOver;

			if (element != null && element is FrameworkElement)
			{
				if (((FrameworkElement)element).Parent is DataGridCell)
				{
					var grid = sender as DataGrid;
					if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
					{
						var rowView = grid.SelectedItem as DataRowView;
						if (rowView != null)
						{
							var row = rowView.Row;

							string manifestazionegaraselezionata = row.ItemArray[0].ToString().Trim();
							// Column 0 is the year and column 1 the number. Convert.ToInt32 throws
							// on non-numeric text, and the catch below covers only IOException
							// from navigation.
							MainWindow.garaselezionata = Convert.ToInt32(row.ItemArray[1].ToString().Trim());
							MainWindow.annoselezionato = Convert.ToInt32(row.ItemArray[0].ToString().Trim());
							MainWindow.glo.anno = Convert.ToInt32(row.ItemArray[0].ToString().Trim());
							MainWindow.glo.gara = Convert.ToInt32(row.ItemArray[1].ToString().Trim());
							Uri UriPaginaProgramma = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
							try
							{
								if (UriPaginaProgramma.IsWellFormedOriginalString())
								{
									NavigationService.Navigate(UriPaginaProgramma);
									// The flag is set only when the navigation request has been
									// issued.
									MainWindow.aggiorna_tree = 1;
								}
							}
							catch (IOException f)
							{
								System.Windows.MessageBox.Show(f.Message);
							}
						}
					}
				}
			}
		}
		private void dgGareInCorso_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { }
		/// <summary>
		/// Follows the same path as the grid double-click but reads the bound Gara object, so Ga
		/// and Anno must hold numeric strings.
		/// </summary>
		private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ListBox listBox = sender as ListBox;
			Gara selectedGara = listBox?.SelectedItem as Gara;

			if (selectedGara != null)
			{
				string manifestazionegaraselezionata = selectedGara.Anno;
				MainWindow.garaselezionata = Convert.ToInt32(selectedGara.Ga);
				MainWindow.annoselezionato = Convert.ToInt32(selectedGara.Anno);
				MainWindow.glo.anno = Convert.ToInt32(selectedGara.Anno);
				MainWindow.glo.gara = Convert.ToInt32(selectedGara.Ga);
				Uri UriPaginaProgramma = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
				try
				{
					if (UriPaginaProgramma.IsWellFormedOriginalString())
					{
						NavigationService.Navigate(UriPaginaProgramma);
						MainWindow.aggiorna_tree = 1;
					}
				}
				catch (IOException f)
				{
					System.Windows.MessageBox.Show(f.Message);
				}
			}
		}

		/// <summary>
		/// Every change of specialty re-runs the full query.
		/// </summary>
		private void cbSpecialita_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CaricaGare();
		}

		private void tDenominazioneGara_KeyDown(object sender, KeyEventArgs e)
		{
			// The list reloads on every key; the reload is queued so that the query reads the
			// text after the key just pressed has been applied.
			Dispatcher.BeginInvoke(new Action(CaricaGare), System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// Backspace gets its own queued reload in the tunnelling event, so deletions also refresh
		/// the list once the character has been removed.
		/// </summary>
		private void tDenominazioneGara_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Back)
			{
				Dispatcher.BeginInvoke(new Action(CaricaGare), System.Windows.Threading.DispatcherPriority.Background);
			}
		}
	}
		
}
