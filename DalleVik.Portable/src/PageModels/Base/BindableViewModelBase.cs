using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalleVik.Portable.PageModels.Base
{
    /// <summary>
    /// Provides a base implementation for bindable view model classes.
    /// </summary>
    public abstract class BindableViewModelBase : IBindableViewModel
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event so to notify observers of the property state change..
        /// </summary>
        /// <param name="propertyName">The property changed.</param>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> property) => RaisePropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);

        protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The handler is read once, so an unsubscribe between the check and the call cannot
            // invoke null. The name defaults to the calling member.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
