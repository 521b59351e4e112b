/*
 * Defines a XAML data template for activity items and computes an image height from the screen
 * width.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityItemDataTemplate : DataTemplate
    {
        public ActivityItemDataTemplate () => InitializeComponent();
        /// <summary>
        /// The pixel width divided by density gives device-independent units, and two-thirds of
        /// that is used, e.g. 1080/3/1.5 = 240.
        /// </summary>
        public static double ImageHeight => DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 1.5;
    }
}
