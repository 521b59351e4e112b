/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using DalleVik.Portable.PageModels.Maintenance;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	public partial class CompleteServicePage : PageBase
	{

		public CompleteServicePage()
		{
			// Elements named in the XAML stay null until this runs.
			InitializeComponent();
		}
	}
}
