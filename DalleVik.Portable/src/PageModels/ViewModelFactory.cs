using System;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// View model factory.
    /// </summary>
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly Func<Type, object> iocResolver;

        /// <summary>
        /// Initialises a new instance of the <see cref="ViewModelFactory"/> class.
        /// </summary>
        public ViewModelFactory(Func<Type, object> iocResolver)
        {
            this.iocResolver = iocResolver;
        }

        public T CreateViewModel<T>(Type viewModelType)
            where T : ViewModelBase
        {
            // The as cast yields null rather than throwing when the resolved object is not a T.
            return iocResolver(viewModelType) as T;
        }
    }
}
