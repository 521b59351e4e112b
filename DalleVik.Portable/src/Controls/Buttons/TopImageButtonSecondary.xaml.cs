/*
 * Places the image above the text, 5 units apart when AppConfig.AppSku is ORV and 2 otherwise, and
 * exposes a static default height of 75.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    public partial class TopImageButtonSecondary
    {
        public static double DefaultHeight = 75;

        public TopImageButtonSecondary()
        {
            InitializeComponent();
            var imageSpacing = AppConfig.AppSku == AppSku.ORV ? 5 : 2;
            button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, imageSpacing);
        }
    }
}
