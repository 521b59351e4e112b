/*
 * Creates a view model from a runtime type and returns it as T.
 */
using System;

namespace DalleVik.Portable.PageModels
{
    public interface IViewModelFactory
    {
        T CreateViewModel<T>(Type viewModelType) where T : ViewModelBase;
    }
}
