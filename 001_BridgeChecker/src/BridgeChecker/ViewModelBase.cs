using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BridgeChecker
{
    /// <summary>
    /// Base of the bindable settings classes: Set stores a new value and raises PropertyChanged
    /// when it differs from the old one.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
