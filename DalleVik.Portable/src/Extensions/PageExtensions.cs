/*
 * Attached bindable bool that lets any Page say whether the bottom tab bar is shown. It reads as
 * true on a page that never sets it.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public static class PageExtensions
    {
        public static readonly BindableProperty IsBottomTabBarVisibleProperty =
            BindableProperty.CreateAttached("IsBottomTabBarVisible", typeof(bool), typeof(PageExtensions), true);

        public static bool GetIsBottomTabBarVisible(this Page page) => (bool)page.GetValue(IsBottomTabBarVisibleProperty);

        public static void SetIsBottomTabBarVisible(this Page page, bool value) => page.SetValue(IsBottomTabBarVisibleProperty, value);
    }
}
