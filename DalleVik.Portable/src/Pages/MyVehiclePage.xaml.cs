/*
 * Page code-behind whose only work is loading its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class RCPMyVehiclePage : PageBase
    {
        public RCPMyVehiclePage()
        {
            // Builds the controls declared in the matching XAML markup.
            InitializeComponent();
        }
    }
}
