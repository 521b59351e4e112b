/*
 * Sets up a secondary button with its image left of the text, 2 units apart, and exposes a shared
 * static default height of 30.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SideImageButtonSecondary
    {
        public static double DefaultHeight = 30;

        public SideImageButtonSecondary()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named button from XAML.
            button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 2);
        }
    }
}
