/*
 * Puts the image left of the text with a 20-unit gap, set after the XAML loads so it replaces any
 * layout the markup gives.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SideImageToggleButtonSecondary
    {
        public SideImageToggleButtonSecondary()
        {
            InitializeComponent();
            ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
        }
    }
}
