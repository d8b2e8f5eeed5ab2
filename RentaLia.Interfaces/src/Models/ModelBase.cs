/*
 * Gives every model one change-notifying setter, so each property stays a single line.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RentaLia.Interfaces.Models
{
    /// <summary>Bindable model: Set stores a value and raises PropertyChanged when it changes.</summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the type's default equality: writing "5" over "5" returns false and
            // raises nothing, so bindings see only real changes. CallerMemberName fills in the
            // calling property's name.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
