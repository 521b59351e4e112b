using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Garage
{
	public partial class GarageMaintenanceTabControl : ContentView
	{
	}
}
