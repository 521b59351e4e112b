/*
 * Code-behind whose constructor only loads the compiled XAML layout; the page adds no logic of its
 * own.
 */
using DalleVik.Portable.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGeofenceSpeedLimitPage : ContentPage
    {
        public AddGeofenceSpeedLimitPage() => InitializeComponent();
    }
}
