/*
 * Holds the small data types that the Programma page and related windows bind to: selectable
 * name/flag pairs, a start/end time row, a filter view model, and a helper that builds a
 * brace-wrapped list of zeros. Most are nested inside the partial Programma class, while
 * FiltroItem and PremiViewModel sit directly in the namespace. ElementoIOL and FiltroItem
 * implement INotifyPropertyChanged so that WPF bindings refresh when their flags or times change;
 * the others are plain property or field bags. Three static strings on Programma hold state shared
 * by every instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace GestGareC_View
{
    public partial class Programma : Page, GestGareC_Controller.Interface1
        {
            /// <summary>
            /// Static, so one value is shared by all Programma instances and by any code that reads
            /// it; all three start as empty strings rather than null.
            /// </summary>
            public static string id_scelta_gruppo = "";
            public static string nuovoorainizio = "";
            public static string nuovoorafine = "";

            public class Item
            {
                public bool IsSelected { get; set; }
                public string Description { get; set; }
            }
            public class Elemento
            {
                public string Nome { get; set; }
                public bool Selezionato { get; set; }
            }
            /// <summary>
            /// Row with a selection flag and start/end time strings; each setter raises
            /// PropertyChanged only when the new value differs, so assigning the same value twice
            /// notifies once.
            /// </summary>
            public class ElementoIOL : INotifyPropertyChanged
            {
                private bool _selezionato;
                private string _inizio;
                private string _fine;

                public string Nome { get; set; }
                public bool Selezionato
                {
                    get => _selezionato;
                    set
                    {
                        if (_selezionato != value)
                        {
                            _selezionato = value;
                            OnPropertyChanged(nameof(Selezionato));
                        }
                    }
                }

                public string Inizio
                {
                    get => _inizio;
                    set
                    {
                        if (_inizio != value)
                        {
                            _inizio = value;
                            OnPropertyChanged(nameof(Inizio));
                        }
                    }
                }

                public string Fine
                {
                    get => _fine;
                    set
                    {
                        if (_fine != value)
                        {
                            _fine = value;
                            OnPropertyChanged(nameof(Fine));
                        }
                    }
                }

                public event PropertyChangedEventHandler PropertyChanged;
                protected void OnPropertyChanged(string propertyName)
                {
                    // The null-conditional call skips notification when nothing has subscribed
                    // yet.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        public class MyItem
    {
        public string Nome { get; set; }
        public bool IsSelected { get; set; }
    }
    public class GiornoData
    {
        public ObservableCollection<string> Giorni { get; set; }

        /// <summary>
        /// Builds a single entry holding one zero per day: 3 gives "{0, 0, 0}" and 0 gives "{}",
        /// while a negative count throws when the array is created.
        /// </summary>
        public GiornoData(int giorniDiDifferenza)
        {
            Giorni = new ObservableCollection<string>();

            // Crea una stringa con gli zeri separati da virgola
            string[] zeri = new string[giorniDiDifferenza];
            for (int i = 0; i < giorniDiDifferenza; i++)
            {
                zeri[i] = "0";
            }
            Giorni.Add("{" + string.Join(", ", zeri) + "}");
        }
    }
    /// <summary>
    /// Named list type for categoriequalifiche entries; it adds no members to List&lt;T&gt;.
    /// </summary>
    public class ccqq : List<categoriequalifiche> { }

    public class categoriequalifiche
    {
        public bool Selezionato;
        public string Nome;
    }
        }


    public class FiltroItem : INotifyPropertyChanged
    {
        public string Nome { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // Unlike ElementoIOL, this setter notifies on every assignment, even when the value is
            // unchanged.
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string nome = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));
        }
    }
    public class PremiViewModel
    {
        public ObservableCollection<FiltroItem> Qualifiche { get; set; }
        public ObservableCollection<FiltroItem> Categorie { get; set; }

        /// <summary>
        /// Both collections start empty, so bindings to them never see null.
        /// </summary>
        public PremiViewModel()
        {
            Qualifiche = new ObservableCollection<FiltroItem>();
            Categorie = new ObservableCollection<FiltroItem>();
        }
    }
    }
