/*
 * Code-behind for a Grid whose layout comes from compiled XAML and is built when the constructor
 * calls InitializeComponent.
 */
using DalleVik.Portable.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrailItemDescriptionAndIconTemplate : Grid
	{
		public TrailItemDescriptionAndIconTemplate()
		{
			InitializeComponent();
		}
    }
}
