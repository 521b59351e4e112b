/*
 * Defines a ControlTemplate whose content comes from its paired XAML, compiled at build time.
 */
namespace DalleVik.Portable.Controls.VehicleHealth
{
	using System.Runtime.CompilerServices;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Xamarin.Forms.Internals;
    
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GaugesValuesControlTemplate : ControlTemplate
	{	
		public GaugesValuesControlTemplate()
		{
			// Builds the template from the XAML markup.
			InitializeComponent();
		}
	}
}
