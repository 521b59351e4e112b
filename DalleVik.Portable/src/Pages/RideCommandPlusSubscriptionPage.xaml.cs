/*
 * Code-behind for a page whose constructor only loads its XAML-defined layout.
 */
namespace DalleVik.Portable.Pages
{
    public partial class RideCommandPlusSubscriptionPage : PageBase
    {
        public RideCommandPlusSubscriptionPage()
        {
            InitializeComponent();
        }
    }
}
