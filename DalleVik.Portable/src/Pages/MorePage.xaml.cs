/*
 * A XAML-compiled Xamarin.Forms page that reports through IPageWithLogo whether to show a logo.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MorePage : ContentPage, IPageWithLogo
    {
        public MorePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only on iOS, false on every other platform.
        /// </summary>
        public bool ShowLogo => DeviceInfo.Platform == DevicePlatform.iOS;
    }
}
