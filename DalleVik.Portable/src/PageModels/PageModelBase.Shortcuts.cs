/*
 * Property-change helpers and alert shortcuts for page models. The setters, expression-based or
 * CallerMemberName-based, raise PropertyChanged only on a real change. The alerts log any attached
 * exception before showing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The property setters and alerts the newer page models call on their base.
    /// </summary>
    public abstract partial class PageModelBase
    {
        public const string PresentPageAsModalNavParam = nameof(PresentPageAsModalNavParam);

        /// <summary>
        /// The lambda body must be a member access such as () =&gt; Title; any other body fails the
        /// cast with InvalidCastException.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // When the values are equal by the type's default comparer, the field is left alone,
            // nothing is raised and false is returned.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(Expression<Func<T>> property, ref T field, T value)
            => SetProperty(ref field, value, ((MemberExpression)property.Body).Member.Name);

        /// <summary>
        /// A missing title or message falls back on the generic navigation error strings.
        /// </summary>
        protected Task HandleNavigationError(string title = null, string message = null, Exception ex = null)
            => DisplayAlert(title ?? StringResources.GenericErrorTitle, message ?? StringResources.GenericNavigationError, ex: ex);

        protected Task DisplayAlert(string title, string message, string positiveButton = null, string negativeButton = null, Exception ex = null)
        {
            // The exception is logged with the message before the alert; the alert task is
            // returned, not awaited here.
            if (ex != null)
                this.Log().Error(ex, message);
            return DialogService.AlertAsync(message, title, positiveButton);
        }
    }
}
