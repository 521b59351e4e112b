/*
 * Page class deriving from PageBase whose constructor only loads its XAML-generated layout.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class RideCommandPlusActivationPage : PageBase
    {
        public RideCommandPlusActivationPage()
        {
            InitializeComponent();
        }
    }
}
