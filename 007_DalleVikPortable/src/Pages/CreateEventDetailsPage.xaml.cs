using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Helpers;
using DalleVik.Portable.Helpers.Extensions;
using DalleVik.Portable.Helpers.StringResourceHelpers;
using DalleVik.Portable.Model.Events;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	[XamlFilePath("Pages/CommunityTab/CreateEventDetailsPage.xaml")]
	public partial class CreateEventDetailsPage : PageBase
    {
        public CreateEventDetailsPage ()
		{
			// Loads the XAML layout; saving, adding and removing content run through commands on
			// the BindingContext.
			InitializeComponent ();
		}
    }
}
