/*
 * Adds a selectable flag to the nested ClassificheSpeciali class so bound views are notified.
 * PropertyChanged fires only when IsSelected actually changes, so assigning the current value
 * again raises no event.
 */
using GestGareC_Controller;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel; //riguarda INotifyPropertyChanged
using System.Security.Policy;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Iscrizioni.xaml
    /// </summary>
    public partial class Iscrizioni : Page, Interface1
    {
        public partial class ClassificheSpeciali : INotifyPropertyChanged
        {
            private bool _isSelected;
            public bool IsSelected
            {
                get => _isSelected;
                set { if (_isSelected != value) { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); } }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

    }
}
