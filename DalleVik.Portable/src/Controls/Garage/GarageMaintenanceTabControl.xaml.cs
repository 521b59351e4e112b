/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Garage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GarageMaintenanceTabControl : ContentView
	{ 
		public GarageMaintenanceTabControl()
		{
			// Builds the XAML-declared children; otherwise the view stays empty.
			InitializeComponent ();
		}
	}
}
