using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalleVik.Portable.Models;

public abstract class BindableBase: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// When called from a property setter, the setter's name is filled in automatically.
    /// </summary>
    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
