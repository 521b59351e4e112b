/*
 * Code-behind for a XAML-defined content view; its constructor does nothing but load the compiled
 * markup through InitializeComponent.
 */
using DalleVik.Portable.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UseVehicleDisplayControl : ContentView
    {
        public UseVehicleDisplayControl ()
        {
            InitializeComponent ();
		}
	}
}
