/*
 * A shortcut over the Markup Bind call that targets IsVisible, so a view's visibility binds with
 * only a path and an optional converter. It returns the view, so calls chain.
 */
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public static class IsVisibleBindExtensions
    {
        /// <summary>
        /// Binds IsVisible to the given path.
        /// </summary>
        public static T Bind<T>(this T view, string isVisibleProperty, IValueConverter converter = null) where T : VisualElement
            => view.Bind(VisualElement.IsVisibleProperty, isVisibleProperty, converter: converter);
    }
}
