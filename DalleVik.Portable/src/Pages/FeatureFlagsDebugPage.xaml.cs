/*
 * Code-behind whose constructor only loads the page's XAML-declared layout.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class FeatureFlagsDebugPage
    {
        public FeatureFlagsDebugPage()
        {
            InitializeComponent();
        }
    }
}
