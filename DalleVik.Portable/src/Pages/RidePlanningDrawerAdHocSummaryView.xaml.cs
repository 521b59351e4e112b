/*
 * Code-behind for the ad-hoc ride planning summary, which only loads its XAML layout.
 */
using DalleVik.Portable.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class RidePlanningDrawerAdHocSummaryView : StackLayout
    {
        public RidePlanningDrawerAdHocSummaryView()
        {
            InitializeComponent();
        }
    }
}
