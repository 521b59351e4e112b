/*
 * Builds the event-details page on PageBase, loading its layout and controls from XAML in the
 * constructor.
 */
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public partial class CreateEventDetailsPage : PageBase
    {
        public CreateEventDetailsPage ()
		{
			InitializeComponent ();
		}
    }
}
