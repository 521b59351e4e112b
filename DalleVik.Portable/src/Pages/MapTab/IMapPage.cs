using System.ComponentModel;

namespace DalleVik.Portable.Pages.MapTab
{
    /// <summary>The map tab's page as its controller watches it: loaded once its lazy initialization is done.</summary>
    public interface IMapPage : ILazyInitializeAsync, INotifyPropertyChanged
    {
    }
}
