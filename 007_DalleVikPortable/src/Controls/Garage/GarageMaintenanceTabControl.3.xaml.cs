using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Garage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GarageMaintenanceTabControl : ContentView
	{
	}
}
