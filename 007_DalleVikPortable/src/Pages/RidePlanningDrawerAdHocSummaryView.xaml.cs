using DalleVik.Portable.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlFilePath("Pages/MapTab/TopDrawerView/RidePlanningDrawerAdHocSummaryView.xaml")]
    public partial class RidePlanningDrawerAdHocSummaryView : StackLayout
    {
        /// <summary>
        /// All content comes from XAML; the inherited binding context must supply
        /// CurrentPointOnPlannedRide and MoreMenuTappedCommand.
        /// </summary>
        public RidePlanningDrawerAdHocSummaryView()
        {
            InitializeComponent();
        }
    }
}
