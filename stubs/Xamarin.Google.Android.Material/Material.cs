// Stands in for Google's Material Components for Android (MaterialButton, BottomNavigationView and its menu/item views, NavigationBarView).
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Google.Android.Material.Button
{
    [Register("com/google/android/material/button/MaterialButton", DoNotGenerateAcw = true)]
    public class MaterialButton : AndroidX.AppCompat.Widget.AppCompatButton
    {
        public MaterialButton(Context context) : base(context) { }
        protected MaterialButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int CornerRadius { get; set; }
        public int StrokeWidth { get; set; }
        public int IconPadding { get; set; }
        public int IconSize { get; set; }
        public global::Android.Graphics.Drawables.Drawable Icon { get; set; }
        public global::Android.Content.Res.ColorStateList IconTint { get; set; }
        public global::Android.Content.Res.ColorStateList StrokeColor { get; set; }
        public global::Android.Content.Res.ColorStateList RippleColor { get; set; }
        public global::Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
    }
}

namespace Google.Android.Material.Navigation
{
    [Register("com/google/android/material/navigation/NavigationBarView", DoNotGenerateAcw = true)]
    public abstract class NavigationBarView : global::Android.Widget.FrameLayout
    {
        protected NavigationBarView(Context context) : base(context) { }
        public IMenu Menu { get; } = new NavigationBarMenu();
        /// <summary>
        /// A plain value here: setting it neither checks a menu item nor calls the item-selected
        /// listener, as Material's NavigationBarView does.
        /// </summary>
        public int SelectedItemId { get; set; }
        public global::Android.Content.Res.ColorStateList ItemIconTintList { get; set; }
        public global::Android.Content.Res.ColorStateList ItemTextColor { get; set; }

        public interface IOnItemSelectedListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}

namespace Google.Android.Material.Navigation
{
    public sealed class NavigationBarMenu : Java.Lang.Object, IMenu
    {
        public System.Collections.Generic.IList<AndroidX.AppCompat.View.Menu.MenuItemImpl> VisibleItems { get; } = new System.Collections.Generic.List<AndroidX.AppCompat.View.Menu.MenuItemImpl>();
        public int Size() => VisibleItems.Count;
    }
}

namespace Google.Android.Material.BottomNavigation
{
    [Register("com/google/android/material/bottomnavigation/BottomNavigationView", DoNotGenerateAcw = true)]
    public class BottomNavigationView : Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context) { }
    }

    [Register("com/google/android/material/bottomnavigation/BottomNavigationMenuView", DoNotGenerateAcw = true)]
    public class BottomNavigationMenuView : global::Android.Views.ViewGroup
    {
        public BottomNavigationMenuView(Context context) : base(context) { }
        /// <summary>
        /// Does nothing here; in Material it rebuilds the item views from the menu.
        /// </summary>
        public void UpdateMenuView() { }
    }

    [Register("com/google/android/material/bottomnavigation/BottomNavigationItemView", DoNotGenerateAcw = true)]
    public class BottomNavigationItemView : global::Android.Widget.FrameLayout
    {
        public BottomNavigationItemView(Context context) : base(context) { }
        /// <summary>
        /// Empty here, as is SetChecked; in Material these change the item's label mode and checked
        /// state.
        /// </summary>
        public void SetShifting(bool shifting) { }
        public IMenuItem ItemData { get; set; }
        public void SetChecked(bool @checked) { }
    }
}

namespace Google.Android.Material.Internal { internal static class NamespaceMarker { } }
