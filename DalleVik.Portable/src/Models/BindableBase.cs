/*
 * Base for observable models: setters in derived types call SetProperty, which stores the new
 * value and raises PropertyChanged with the calling property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalleVik.Portable.Models;

public abstract class BindableBase: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Sets the field and raises PropertyChanged when the value differs; returns whether it did.
    /// </summary>
    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        // This uses the type's default equality, so for a reference type without an Equals
        // override a different instance always counts as a change.
        if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storage, value))
        {
            return false;
        }

        storage = value;
        RaisePropertyChanged(propertyName);
        return true;
    }
}
