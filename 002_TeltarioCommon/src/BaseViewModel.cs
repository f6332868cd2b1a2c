/*
 * Base class for view models that raises PropertyChanged for a named property, so bindings reread
 * that property's value.
 */
using System.ComponentModel;

namespace Teltario.Common
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
