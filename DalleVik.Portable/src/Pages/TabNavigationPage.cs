/*
 * Defines attached boolean properties that any Page can carry, read and written through static
 * Get/Set pairs in the usual Xamarin.Forms attached-property pattern.
 */
using DalleVik.Portable.Effects;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public static class TabNavigationPage
    {
        /// <summary>
        /// Defaults to false, so a page never marked returns false from the getter.
        /// </summary>
        public static readonly BindableProperty TabChangedPopToRootProperty =
            BindableProperty.CreateAttached("TabChangedPopToRoot", typeof(bool), typeof(Page), false);

        public static bool GetTabChangedPopToRoot(Page page)
        {
            // Unboxes the stored value; because the property is declared bool with a bool default,
            // an unset page yields false.
            return (bool)page.GetValue(TabChangedPopToRootProperty);
        }

        public static void SetTabChangedPopToRoot(Page page, bool value)
        {
            page.SetValue(TabChangedPopToRootProperty, value);
        }

        /// <summary>
        /// A separate BindableProperty instance, so its value is stored apart from the one above.
        /// </summary>
        public static readonly BindableProperty TabChangedPopToRootOnModalPagesProperty =
            BindableProperty.CreateAttached("TabChangedPopToRoot", typeof(bool), typeof(Page), false);

        public static bool GetTabChangedPopToRootOnModalPages(Page page)
        {
            return (bool)page.GetValue(TabChangedPopToRootOnModalPagesProperty);
        }

        public static void SetTabChangedPopToRootOnModalPages(Page page, bool value)
        {
            page.SetValue(TabChangedPopToRootOnModalPagesProperty, value);
        }
    }
}
