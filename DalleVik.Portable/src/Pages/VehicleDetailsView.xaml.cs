/*
 * Code-behind for a XAML content view whose constructor only loads its compiled markup through
 * InitializeComponent.
 */
using DalleVik.Portable.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleDetailsView : ContentView
    {
        public VehicleDetailsView()
        {
            InitializeComponent();
        }
    }
}
