/*
 * Marker for view models that raise PropertyChanged; it adds no members of its own.
 */
using System.ComponentModel;

namespace DalleVik.Portable.PageModels.Base
{
    public interface IBindableViewModel : INotifyPropertyChanged
    {
    }
}
