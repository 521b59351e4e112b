/*
 * Code-behind for a compiled XAML content view; the constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GaugesValuesDefaultView : ContentView
	{
        public GaugesValuesDefaultView()
		{
			InitializeComponent();
		}
	}
}
