/*
 * Builds the XAML view, binds it to the injected page model, and sets the title from string
 * resources.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	public partial class LicenseAgreementPage : PageBase
	{
		public LicenseAgreementPage(LicenseAgreementPageModel pageModel)
		{
			InitializeComponent();
			// Bindings declared in the XAML resolve against this page model.
			BindingContext = pageModel;
			Title = StringResources.LicenseAgreementPageTitle.SkuCasing();
		}
	}
}
