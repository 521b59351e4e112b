using DalleVik.Portable.Services;

// ReSharper disable once CheckNamespace
namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Drawer view model base.
    /// </summary>
    public class DrawerViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DalleVik.Portable.PageModels.DrawerViewModelBase"/> class.
        /// </summary>
        public DrawerViewModelBase()
        {
            // Logs the concrete type name, because GetType returns the derived type; for example,
            // "NoBottomDrawerViewModel.base.ctor".
            UsageLoggerService.Log(GetType().Name + ".base.ctor");
        }

        /// <summary>
        ///  Do any clean-up that is needed when the drawers are closed.
        /// </summary>
        public virtual void CleanUpDrawer()
        {
        }
    }
}
