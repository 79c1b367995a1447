/*
 * Log viewer that browses a chosen root folder whose subfolders hold .log or .txt files. The user
 * picks a subfolder, then a file, and its lines are read on a background thread into numbered
 * RigaLog items. A substring search filters those lines in the background after a typing pause.
 * Separate cancellation sources for loading and filtering let each new request cancel the previous
 * one, and results are checked for cancellation after each await so a stale run never overwrites a
 * newer one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace GestGareC_View
{
    /// <summary>
    /// One line of a loaded file with its 1-based position, kept so filtered results still show
    /// their original line numbers.
    /// </summary>
    public class RigaLog
    {
        public int NumeroRiga { get; set; }
        public string Testo { get; set; } = string.Empty;
    }

    public partial class LogElfipa : Window
    {
        /// <summary>
        /// Only files with these extensions, compared case-insensitively, appear in the file list.
        /// </summary>
        private static readonly string[] EstensioniLog = { ".log", ".txt" };

        /// <summary>
        /// Set only by the folder dialog; null until a root is chosen.
        /// </summary>
        private string? _cartellaRadice;
        /// <summary>
        /// The complete, unfiltered lines of the current file, which the filter reads. An empty
        /// list means nothing is loaded and makes ApplicaFiltroAsync return at once.
        /// </summary>
        private List<RigaLog> _tutteLeRighe = new();
        /// <summary>
        /// Restarted on every keystroke, so the filter runs only once typing pauses for 300 ms.
        /// </summary>
        private readonly DispatcherTimer _debounceRicerca;
        private CancellationTokenSource? _ctsCaricamento;
        private CancellationTokenSource? _ctsFiltro;

        public LogElfipa()
        {
            InitializeComponent();
            _debounceRicerca = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _debounceRicerca.Tick += DebounceRicerca_Tick;
        }

        // ============================================================
        // Cartelle: radice e date
        // ============================================================
        private void DebounceRicerca_Tick(object? sender, EventArgs e)
        {
            // Stopping makes the timer fire once per pause instead of repeating every 300 ms.
            _debounceRicerca.Stop();
            _ = ApplicaFiltroAsync();
        }
        private void BtnScegliCartella_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog
            {
                Description = "Seleziona la cartella radice dei log"
            })
            {
                // A cancelled dialog keeps the previous root and lists.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                _cartellaRadice = dialog.SelectedPath;
            }
            TxtCartella.Text = _cartellaRadice;
            CaricaElencoDate();
        }

        private void CaricaElencoDate()
        {
            // Both lists are cleared first, so a missing or invalid root leaves them empty.
            ListDate.ItemsSource = null;
            ListFile.ItemsSource = null;

            if (string.IsNullOrEmpty(_cartellaRadice) || !Directory.Exists(_cartellaRadice))
                return;

            try
            {
                // Names are sorted by descending ordinal comparison, so folders '9' and '10' list
                // as '9' before '10'.
                var date = Directory.GetDirectories(_cartellaRadice)
                    .Select(Path.GetFileName)
                    .Where(nome => !string.IsNullOrEmpty(nome))
                    .OrderByDescending(nome => nome, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                ListDate.ItemsSource = date;
                TxtStato.Text = $"Trovate {date.Count:N0} cartelle-data.";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this,
                    "Errore durante la lettura della cartella:\n" + ex.Message,
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ListDate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListFile.ItemsSource = null;

            // There is no selection when the list has just been reset, and then the handler stops
            // after clearing the files.
            if (ListDate.SelectedItem is not string dataSelezionata || string.IsNullOrEmpty(_cartellaRadice))
                return;

            string cartellaData = Path.Combine(_cartellaRadice, dataSelezionata);
            if (!Directory.Exists(cartellaData)) return;

            try
            {
                var file = Directory.GetFiles(cartellaData)
                    .Where(f => EstensioniLog.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                    .Select(Path.GetFileName)
                    .Where(nome => !string.IsNullOrEmpty(nome))
                    .OrderBy(nome => nome!, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                ListFile.ItemsSource = file;
                TxtStato.Text = $"{file.Count:N0} file di log in {dataSelezionata}.";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this,
                    "Errore durante la lettura dei file:\n" + ex.Message,
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void ListFile_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            await ApriFileSelezionatoAsync();
        }

        private async void BtnApriSelezionato_Click(object sender, RoutedEventArgs e)
        {
            await ApriFileSelezionatoAsync();
        }

        private async Task ApriFileSelezionatoAsync()
        {
            // A file can only be selected within the current date, since ListFile is reset
            // whenever the date changes.
            if (ListDate.SelectedItem is not string dataSelezionata ||
                ListFile.SelectedItem is not string nomeFile ||
                string.IsNullOrEmpty(_cartellaRadice))
            {
                System.Windows.MessageBox.Show(this,
                    "Seleziona prima una data e poi un file dall'elenco.",
                    "Nessun file selezionato", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string percorsoCompleto = Path.Combine(_cartellaRadice, dataSelezionata, nomeFile);
            await CaricaFileAsync(percorsoCompleto);
        }

        // ============================================================
        // Selezione di un file direttamente da disco (fuori dalla struttura)
        // ============================================================
        private async void BtnApriFileSingolo_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Seleziona il file di log",
                Filter = "File di testo/log (*.log;*.txt)|*.log;*.txt|Tutti i file (*.*)|*.*"
            };
            if (dialog.ShowDialog(this) != true) return;
            await CaricaFileAsync(dialog.FileName);
        }
        // ============================================================
        // Caricamento asincrono delle righe dal file
        // ============================================================
        private async Task CaricaFileAsync(string percorso)
        {
            // Cancelling the previous source makes any read still running throw at its next line
            // and discard its result.
            if (_ctsCaricamento != null) _ctsCaricamento.Cancel();
            _ctsCaricamento = new CancellationTokenSource();
            var token = _ctsCaricamento.Token;

            // Disabling the whole window blocks further input until the finally block re-enables
            // it, even on error.
            this.IsEnabled = false;
            TxtPercorso.Text = percorso;
            TxtStato.Text = "Caricamento in corso...";

            ListRighe.ItemsSource = null;
            // Cleared up front so a filter tick during loading finds no lines and does nothing.
            _tutteLeRighe = new List<RigaLog>();

            try
            {
                // The file is read on the thread pool so the UI stays responsive for large logs.
                List<RigaLog> righe = await Task.Run(() => LeggiRigheDaFile(percorso, token), token);
                if (token.IsCancellationRequested) return;

                _tutteLeRighe = righe;
                ListRighe.ItemsSource = _tutteLeRighe;
                TxtStato.Text = $"Caricate {_tutteLeRighe.Count:N0} righe da: {Path.GetFileName(percorso)}";

                // Reapplies the current search so the new file opens already filtered.
                if (!string.IsNullOrEmpty(TxtRicerca.Text))
                    await ApplicaFiltroAsync();
            }
            catch (OperationCanceledException)
            {
                // Annullato: nessun messaggio.
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this,
                    "Errore durante la lettura del file:\n" + ex.Message,
                    "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
                TxtStato.Text = "Errore durante il caricamento.";
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private static List<RigaLog> LeggiRigheDaFile(string percorso, CancellationToken token)
        {
            var risultato = new List<RigaLog>();

            // FileShare.ReadWrite allows opening logs that another process still has open for
            // writing; the buffer is 1 << 20 = 1,048,576 bytes.
            using var stream = new FileStream(percorso, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 1 << 20);
            using var lettore = new StreamReader(stream);

            int numero = 0;
            string? riga;
            // ReadLine strips line terminators, and numbering starts at 1 because numero is
            // incremented before each add.
            while ((riga = lettore.ReadLine()) != null)
            {
                token.ThrowIfCancellationRequested();
                numero++;
                risultato.Add(new RigaLog { NumeroRiga = numero, Testo = riga });
            }

            return risultato;
        }

        // ============================================================
        // Ricerca testuale e filtro
        // ============================================================
        private void TxtRicerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stop followed by Start restarts the full 300 ms interval.
            _debounceRicerca.Stop();
            _debounceRicerca.Start();
        }
        private void Filtro_Cambiato(object sender, RoutedEventArgs e)
        {
            // Applies the filter immediately, without the debounce delay.
            _ = ApplicaFiltroAsync();
        }

        private void BtnPulisci_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text goes through TextChanged and the debounce, which ends in the
            // unfiltered view.
            TxtRicerca.Text = string.Empty;
        }

        private async Task ApplicaFiltroAsync()
        {
            if (_tutteLeRighe.Count == 0) return;

            // Cancelling the running filter causes its loop to throw, and the catch below absorbs
            // that.
            if (_ctsFiltro != null) _ctsFiltro.Cancel();
            _ctsFiltro = new CancellationTokenSource();
            var token = _ctsFiltro.Token;

            // Search text and case option are read here on the UI thread because WPF controls
            // cannot be accessed from the background task.
            string termine = TxtRicerca.Text;
            bool caseSensitive = ChkCaseSensitive.IsChecked == true;

            // An empty term shows the full list without any background work.
            if (string.IsNullOrEmpty(termine))
            {
                ListRighe.ItemsSource = _tutteLeRighe;
                TxtStato.Text = $"{_tutteLeRighe.Count:N0} righe (nessun filtro)";
                return;
            }

            TxtStato.Text = "Filtro in corso...";

            try
            {
                StringComparison comparazione = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                // The local copy keeps the task on the list as it is now, even if a new load
                // replaces _tutteLeRighe meanwhile.
                var tutteLeRighe = _tutteLeRighe;

                List<RigaLog> filtrate = await Task.Run(() =>
                {
                    var risultato = new List<RigaLog>();
                    foreach (var r in tutteLeRighe)
                    {
                        token.ThrowIfCancellationRequested();
                        // This is a substring match; for example, 'err' matches 'ERROR: timeout'
                        // only when case-insensitive, since Ordinal requires identical characters.
                        if (r.Testo.IndexOf(termine, comparazione) >= 0) risultato.Add(r);
                    }
                    return risultato;
                }, token);

                // A result whose run was superseded while awaiting is dropped, leaving the newer
                // filter's output in place.
                if (token.IsCancellationRequested) return;

                ListRighe.ItemsSource = filtrate;
                TxtStato.Text = $"{filtrate.Count:N0} righe corrispondenti su {_tutteLeRighe.Count:N0}";
            }
            catch (OperationCanceledException)
            {
                // Filtro sostituito.
            }
        }
    }
}
