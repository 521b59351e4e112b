/*
 * Grid layout whose content comes entirely from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	public partial class TrailItemDescriptionOnlyTemplate : Grid
	{
		public TrailItemDescriptionOnlyTemplate ()
		{
			// Without this call the XAML-declared children are never built.
			InitializeComponent ();
		}
	}
}
