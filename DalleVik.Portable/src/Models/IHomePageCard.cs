/*
 * A home page card that notifies property changes and initializes asynchronously. It exposes
 * visibility, loading state, sort order and a tap command.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace DalleVik.Portable.Models
{
    public interface IHomePageCard : INotifyPropertyChanged, IInitializeAsync
    {
        bool IsVisible { get; }
        bool IsLoading { get; }
        int OrderIndex { get; }
        ICommand TappedCommand { get; }
    }
}
