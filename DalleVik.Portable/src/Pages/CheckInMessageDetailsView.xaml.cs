/*
 * Grid code-behind whose constructor only loads its compiled XAML, which defines the check-in
 * message details.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInMessageDetailsView : Grid
	{
		public CheckInMessageDetailsView ()
		{
			InitializeComponent();
        }
    }
}
