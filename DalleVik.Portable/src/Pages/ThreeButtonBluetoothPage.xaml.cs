/*
 * Tells the page model it was handed whether the page is on screen, setting its visibility flag as
 * the page appears or disappears, and records a screen view with the analytics service each time
 * the page appears.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeButtonBluetoothPage : PageBase
    {
        ThreeButtonBluetoothPageModel pageModel;

        public ThreeButtonBluetoothPage(ThreeButtonBluetoothPageModel pageModel)
        {
            this.pageModel = pageModel;
            InitializeComponent();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The flag is cleared after the base handler runs, so the model can tell the page is
            // no longer on screen.
            pageModel.IsPageVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            pageModel.IsPageVisible = true;
            App.Localytics.TagScreen("Three button bluetooth Page");
        }
    }
}
