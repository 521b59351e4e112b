/*
 * Code-behind with no logic; its constructor just builds the XAML-declared controls.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class ImprovedGpsFilteringSettingsPage
    {
        public ImprovedGpsFilteringSettingsPage()
        {
            InitializeComponent();
        }
    }
}
