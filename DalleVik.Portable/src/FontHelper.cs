/*
 * Central font sizes: fixed values, two that depend on the app SKU, and three that pick among
 * Large, Medium, Small and Micro by device width. The width is read once from the
 * DeviceInformationServiceBase in AppIoC and cached in a static for all later calls.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public static class FontHelper
    {
        //Standard Font sizes
        public static double DeviceWidthLarge { get { return GetSizeByDeviceWidth(Large, Large, Medium); } }
        /// <summary>
        /// On a 375-wide device DeviceWidthMedium gives Medium (20), on 320 it gives Small (16),
        /// and above 414 it gives Large (24).
        /// </summary>
        public static double DeviceWidthMedium { get { return GetSizeByDeviceWidth(Large, Medium, Small); } }
        public static double DeviceWidthSmall { get { return GetSizeByDeviceWidth(Medium, Small, Micro); } }

        public static double Large { get { return 24; } }
        public static double Medium { get { return 20; } }
        public static double Small { get { return 16; } }
        public static double Micro { get { return 14; } }
        public static double Nano { get { return 12; } }
        
        //Custom font sizes

        public static double TitleText { get { return 18; } }
        public static double BodyText { get { return 16; } }
        public static double LabelText { get { return 14; } }
        public static double ButtonText { get { return 18; } }
        /// <summary>
        /// IND builds get 16 and all others get 12.
        /// </summary>
        public static double SegmentText { get { return AppConfig.AppSku == AppSku.IND ? 16 : 12; } }
        public static double NavBarTitleText { get { return 18; } }
        public static double SideDrawerBrandButtonText {get { return 18; } }
        public static double SideDrawerGlobalButtonText { get { return 17; } }
        public static double RideStatsCardRidesText { get { return 46; } }
        public static double RideStatsCardBottomText { get { return 28; } }
        public static double HomePageNicknameText { get { return AppConfig.AppSku == AppSku.IND ? 38 : 34; } }
        public static double PincodeEntryText { get { return 42; } }
        public static double WelcomeDeckTitleText { get { return 20; } }

        public static double GetSizeByDeviceWidth(double wideDeviceSize, double normalSize, double narrowDeviceSize)
        {
            var deviceWidth = GetDeviceWidth();

            // Widths above 320 up to and including 414 count as normal, so exactly 320 is narrow
            // and exactly 414 is normal.
            var isWide = deviceWidth > 414;
            var isNarrow = deviceWidth <= 320;

            if (isWide)
            {
                return wideDeviceSize;
            }
            else if (isNarrow)
            {
                return narrowDeviceSize;
            }
            else
            {
                return normalSize;
            }
        }

        private static double? deviceWidth;

        private static double GetDeviceWidth()
        {
            // The first call needs DeviceInformationServiceBase registered in AppIoC. After that
            // the cached width is reused, so later changes to the dimensions are not seen.
            if (deviceWidth == null)
            {

                var deviceInformationService = AppIoC.Resolve<DeviceInformationServiceBase>();

                deviceWidth = deviceInformationService.SmallerDimension();
            }

            return (double)deviceWidth;
        }
    }
}
