/*
 * An entity action toggle button that only loads its own XAML over the secondary toggle button.
 */
using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityActionToggleButton : ToggleButtonSecondary
    {
        public EntityActionToggleButton()
		{
			InitializeComponent();
		}
    }
}
