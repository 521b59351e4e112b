/*
 * Page whose constructor builds its controls from the paired XAML markup.
 */
namespace DalleVik.Portable.Pages
{
    public partial class RideCommandPlusManageSubscriptionPage : PageBase
    {
        public RideCommandPlusManageSubscriptionPage()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
