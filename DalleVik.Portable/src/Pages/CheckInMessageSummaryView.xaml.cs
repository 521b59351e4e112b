/*
 * StackLayout code-behind whose constructor only loads its compiled XAML, which defines the
 * check-in message summary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInMessageSummaryView : StackLayout
	{
		public CheckInMessageSummaryView ()
		{
			InitializeComponent();
        }
    }
}
