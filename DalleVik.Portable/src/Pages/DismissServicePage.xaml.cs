/*
 * Page code-behind whose constructor only loads the layout declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class DismissServicePage : PageBase
    {
        public DismissServicePage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
