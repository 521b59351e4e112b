using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Utilities
{
    public static class PageUtilities
    {
        /// <summary>
        /// Calls the action on the object and on its binding context, each when it is a T.
        /// </summary>
        public static void InvokeObjectAndContextAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }

            if (view is BindableObject bindable && bindable.BindingContext is T context && !ReferenceEquals(context, view))
            {
                action(context);
            }
        }
    }
}
