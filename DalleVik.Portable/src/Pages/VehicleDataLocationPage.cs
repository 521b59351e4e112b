/*
 * Sets up a XAML-compiled page that loads its markup, then blanks the back-button label shown on
 * pages pushed above it.
 */
namespace DalleVik.Portable.Pages
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class VehicleDataLocationPage : global::DalleVik.Portable.PageBase
	{
		public VehicleDataLocationPage()
		{
			InitializeComponent();
			 
			global::Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);
		}
	}
}
