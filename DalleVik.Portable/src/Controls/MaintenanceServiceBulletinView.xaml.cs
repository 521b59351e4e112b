/*
 * Code-behind for a Grid whose content is defined in XAML and loaded by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
	public partial class MaintenanceServiceBulletinView : Grid
	{
		public MaintenanceServiceBulletinView()
		{
			InitializeComponent();
		}
	}
}
