/*
 * Selectable, named item for data binding. IsSelected raises PropertyChanged through
 * OnPropertyChanged only when its value actually changes. Nome raises no notification, so a bound
 * view won't reflect later changes to it.
 */
using GestGareC_Controller;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel; //riguarda INotifyPropertyChanged
using Microsoft.Win32;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;

namespace GestGareC_View
{
    public class TipoGara : INotifyPropertyChanged
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public string Nome { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string nome)
        {
            // The null-conditional invoke makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));
        }
    }
}
