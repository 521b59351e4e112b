/*
 * Code-behind for a XAML page based on PageBase; it only loads its build-time-compiled markup.
 */
using DalleVik.Portable.Controls;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommunityPolicyPage : PageBase
	{
		public CommunityPolicyPage()
		{
			InitializeComponent();
		}
	}
}
