/*
 * Android renderer for every Xamarin.Forms TabbedPage, registered by the assembly attribute, which
 * restyles the action bar that holds the tabs. On each draw it colours the bar, styles or hides
 * the title, and gives tabs the icons of their pages, looked up by name among the drawable
 * resources. Whenever a page property changes, it moves tab captions into content descriptions, so
 * tabs show icons only, and it recolours the tab strip. A message subscription hides the action
 * bar in landscape and shows it in portrait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using DalleVik.Portable;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using ListView = Android.Widget.ListView;
using Orientation = Android.Widget.Orientation;
using Task = System.Threading.Tasks.Task;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TabbedPage), typeof(DalleVik.Droid.CustomTabRenderer))]

namespace DalleVik.Droid
{
    public class CustomTabRenderer : TabbedRenderer, IEnableLogger, IMessenger
    {
        /// <summary>
        /// Maps a tab position to a drawable resource id. Entries are added once and kept, so later
        /// draws only fill in positions that are missing.
        /// </summary>
        private readonly Dictionary<int, int> icons = new Dictionary<int, int>();

        public CustomTabRenderer()
        {
            // Orientation messages arrive through SubscribeOnMainThread. Landscape hides the bar
            // after a 500 ms delay, while portrait shows it at once.
            this.SubscribeOnMainThread<OrientationChangeMessage>(async msg =>
            {
                var activity = Context as Activity;

                if (msg.IsLandscape) {
                    await Task.Delay(500);
                    activity.ActionBar.Hide();
                } else
                    activity.ActionBar.Show();

                this.Log().Debug("CustomTabRenderer handling orientation change to {0}", msg.IsPortrait ? "Portrait" : "Landscape");
            });
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            var activity = Context as Activity;
            // Runs on every draw, so the background is applied again each time rather than once.
            activity.ActionBar.SetBackgroundDrawable(new ColorDrawable(ColorPalette.NavBarBackground.ToAndroid()));

            if (activity.ActionBar != null && !string.IsNullOrEmpty(activity.ActionBar.Title))
            {
                // Lowercased so that the map check matches the title in any capitalisation.
                string pageTitle = activity.ActionBar.Title.ToLower();
                activity.ActionBar.SetIcon(new ColorDrawable(ColorPalette.Transparent.ToAndroid()));
                activity.ActionBar.SetDisplayShowTitleEnabled(true);
                // Pages other than map get their title in the RegularBold asset font. The map
                // page, and every page in the CorporateRider SKU, show the logo instead of a
                // title.
                if (pageTitle != "map" && AppConfig.AppSku != AppSku.CorporateRider)
                {
                    var title = new SpannableString(activity.ActionBar.Title);
                    // The span's family name is the asset file name without its .otf suffix, e.g.
                    // X.otf becomes X.
                    var fontName = CustomFontFamily.RegularBold.Replace(".otf", string.Empty);
                    var font = Typeface.CreateFromAsset(Forms.Context.Assets, CustomFontFamily.RegularBold);
                    var t = new CustomTypefaceSpan(fontName, font);
                    // The span covers the whole title, and ExclusiveExclusive keeps text inserted
                    // at either end from taking the font.
                    title.SetSpan(t, 0, title.Length(), SpanTypes.ExclusiveExclusive);
                    activity.ActionBar.TitleFormatted = title;
                }
                else
                {
					activity.ActionBar.SetDisplayUseLogoEnabled(true);
					activity.ActionBar.SetDisplayShowTitleEnabled(false);
				}
            }

            // Icons are looked up before they are applied, so newly added pages get theirs on this
            // same draw.
            GetIcons();
            SetIcons(activity);

            base.DispatchDraw(canvas);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                var activity = Context as Activity;
                var actionBar = activity.ActionBar;

                // Moves each tab's caption into its content description and blanks the visible
                // text. This leaves icon-only tabs whose label is still available to accessibility
                // services.
                for (var i = 0; i < actionBar.TabCount; i++)
                {
                    var tab = actionBar.GetTabAt(i);
                    tab.SetContentDescription(tab.Text);
                    tab.SetText(string.Empty);
                }

                var background = new ColorDrawable(ColorPalette.TabBarBackground.ToAndroid());
                // Has its own try so that a failure here still lets SetLogo run; any other error
                // in this method is logged instead of thrown.
                try
                {
                    actionBar.SetStackedBackgroundDrawable(background);
                }
                catch { }

                SetLogo(activity);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex);
            }
        }

        private void GetIcons()
        {
            if (Element == null)
                return;

            int count = 0;
            foreach (var page in Element.Children)
            {
                if (icons.ContainsKey(count))
                    continue;

                // Pages with no icon get no entry, so SetIcons leaves their tabs alone.
                if ((string)page.Icon != string.Empty && page.Icon != null)
                    icons.Add(count, ResourceIdFromString((string)page.Icon));

                count++;
            }
        }

        /// <summary>
        /// Returns 0 when no drawable matches. Example: Home.PNG is lowercased to home.png and
        /// stripped to home, then compared with the generated Resource.Drawable field names in
        /// lower case.
        /// </summary>
        private int ResourceIdFromString(string name)
        {
            name = name.ToLower()
                       .Replace(".png", string.Empty)
                       .Replace(".jpg", string.Empty)
                       .Replace(".jpeg", string.Empty)
                       .Replace(".gif", string.Empty)
                       .Replace(".ico", string.Empty);

            Type type = typeof(Resource.Drawable);
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                if (field.Name.ToLower() == name)
                    return (int)field.GetValue(null);
            }

            return 0;
        }

        private void SetIcons(Activity activity)
        {
            if (activity != null && activity.ActionBar != null)
            {
                for (int i = 0; i < activity.ActionBar.TabCount; i++)
                {
                    if (!icons.ContainsKey(i))
                        continue;

                    var tab = activity.ActionBar.GetTabAt(i);
                    // Only tabs without an icon are set, so repeated draws do not replace icons.
                    if (tab.Icon == null)
                    {
                        tab.SetIcon(icons[i]);
                    }
                }
            }
        }

        private void SetLogo(Activity activity)
        {
            if (activity == null)
                return;

            // Turns off any custom action bar view and shows the home area, where the logo appears
            // when logo display is enabled.
            activity.ActionBar.SetDisplayShowCustomEnabled(false);
            activity.ActionBar.SetDisplayShowHomeEnabled(true);
        }
    }
}
