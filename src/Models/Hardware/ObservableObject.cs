/*
 * Base class for bindable models. Derived property setters call SetField, which stores a value and
 * raises PropertyChanged under the caller's property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace HWiNFO_Monitor.Models.Hardware
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // An unchanged value returns false and raises no event, so listeners see only real
            // changes.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;

            this.OnPropertyChanged(propertyName);

            return true;
        }
    }
}
