/*
 * Sets the width of a wrap panel of vehicle icons so that one row holds a fixed number of
 * truck-sized icons with their margins, three instead of five on small screens.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{

    public partial class RideAreaVehiclePanel : WrapPanel
    {
        public RideAreaVehiclePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recomputes the width on every added child, but the result depends only on the screen's
        /// smaller dimension, not on the child or how many children there are.
        /// </summary>
        protected override void OnAdded(View view)
        {
            base.OnAdded(view);

            double defaultCarSize = 22;
            double carSize = 30;
            int defaultCountOfTruckIconsPerRow = 18;
            // Scales the car size by 18/22: 30 * 18 / 22 ≈ 24.55.
            double truckSize = (carSize * defaultCountOfTruckIconsPerRow) / defaultCarSize;
            int iconMargin = 8;
            int defaultMaxCountOfIconsPerReferenceScreenSize = 5;

            // Resolved from the container on each add rather than kept in a field.
            var deviceInformationService = AppIoC.Resolve<Services.DeviceInformationServiceBase>();
            // A smaller side of 375 or less gets three icons instead of five.
            if (deviceInformationService.SmallerDimension() <= 375)
            {
                defaultMaxCountOfIconsPerReferenceScreenSize = 3;
            }

            // (24.55 + 8) * 5 ≈ 162.7 wide, or ≈ 97.6 with three icons.
            double visibleWidth = (truckSize + iconMargin)* defaultMaxCountOfIconsPerReferenceScreenSize;
            WidthRequest = visibleWidth;
        }
    }
}
