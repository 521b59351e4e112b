// Stands in for AndroidX AppCompat (AppCompatActivity, Toolbar, AppCompat widgets): plain subclasses of the Mono.Android stand-in views.
using System;
using Android.Content;
using Android.Runtime;

namespace AndroidX.AppCompat.App
{
    [Register("androidx/appcompat/app/AppCompatActivity", DoNotGenerateAcw = true)]
    public class AppCompatActivity : Android.App.Activity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Not in AndroidX's AppCompatActivity; nothing sets it here, so it is null.
        /// </summary>
        public Widget.Toolbar Toolbar { get; private set; }
    }
}

namespace AndroidX.AppCompat.Widget
{
    [Register("androidx/appcompat/widget/Toolbar", DoNotGenerateAcw = true)]
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Android.Graphics.Drawables.Drawable NavigationIcon { get; set; }
        public Android.Graphics.Drawables.Drawable Logo { get; set; }
        /// <summary>
        /// Ignores the resource id and leaves NavigationIcon as it was; AndroidX sets that icon.
        /// </summary>
        public void SetNavigationIcon(int resId) { }
        /// <summary>
        /// The listener is stored but never called; AndroidX calls it when the navigation button is
        /// tapped.
        /// </summary>
        public void SetNavigationOnClickListener(IOnClickListener listener) => navigationClick = listener;
        IOnClickListener navigationClick;
    }

    [Register("androidx/appcompat/widget/AppCompatTextView", DoNotGenerateAcw = true)]
    public class AppCompatTextView : Android.Widget.TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
        protected AppCompatTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("androidx/appcompat/widget/AppCompatButton", DoNotGenerateAcw = true)]
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    [Register("androidx/appcompat/view/menu/MenuItemImpl", DoNotGenerateAcw = true)]
    public sealed class MenuItemImpl : Java.Lang.Object, Android.Views.IMenuItem
    {
        public MenuItemImpl(int itemId, string title) { ItemId = itemId; Title = title; }
        public int ItemId { get; }
        public string Title { get; set; }
        public bool IsChecked { get; set; }
        public global::Android.Graphics.Drawables.Drawable Icon { get; private set; }
        public Android.Views.IMenuItem SetIcon(global::Android.Graphics.Drawables.Drawable icon) { Icon = icon; return this; }
        public Android.Views.IMenuItem SetIcon(int iconRes) => SetIcon(global::Android.Content.Res.Resources.System.GetDrawable(iconRes));
    }
}
