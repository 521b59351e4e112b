/*
 * Sets up a tabbed page with a light gray background that, on Android, shows its tabs at the
 * bottom, turns off swiping between tabs and keeps neighbouring tab pages loaded.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using TP = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage;

namespace DalleVik.Portable.Pages
{
    public class BottomTabbedPage : ExtendedTabbedPage
    {
        public BottomTabbedPage() : base()
        {
            BackgroundColor = ColorPalette.LightGray;
            
            TP.SetToolbarPlacement(On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            TP.DisableSwipePaging(On<Xamarin.Forms.PlatformConfiguration.Android>());
            // Keeps up to five pages on each side of the current tab loaded, so switching tabs
            // doesn't rebuild them.
            TP.SetOffscreenPageLimit(On<Xamarin.Forms.PlatformConfiguration.Android>(), 5);
        }
    }
}
