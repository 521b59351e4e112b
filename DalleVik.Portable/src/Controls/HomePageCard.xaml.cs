/*
 * A card view that sizes its width from the screen when created and exposes a two-way bindable
 * loading flag.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Models;
using Xamarin.Essentials;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageCard : ContentView
    {
        public HomePageCard()
        {

            InitializeComponent();

            // Converts pixels to device-independent units, e.g. 1080 px at density 3 gives 360,
            // then 100 less leaves 260.
            var width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            width -= 100;

            // Screens still 420 units or wider after that cut lose 120 more.
            if (width >= 420)
            {
                width -= 120;
            }

            WidthRequest = width;
        }

        public static readonly BindableProperty IsLoadingProperty =
            BindableProperty.Create(nameof(IsLoading),
            typeof(bool),
            typeof(HomePageCard), false, BindingMode.TwoWay);
      
        public bool IsLoading
        {
               get { return (bool)GetValue(IsLoadingProperty); }
               set
               {
                // An unchanged value skips SetValue and the change notification.
                if (IsLoading == value)
                    return;
                    SetValue(IsLoadingProperty, value);
                    OnPropertyChanged();
                }
        }
    }
}
