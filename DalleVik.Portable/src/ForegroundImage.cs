/*
 * Builds a full-width Xamarin.Forms image that serves as either a top or a bottom foreground band,
 * sized by the configured app SKU and the device dimensions. The constructor works out both band
 * heights, scales the top height by device width against a 375-unit reference width, then runs one
 * initializer; the top band is shifted up by the bottom band's height.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class ForegroundImage : Image
    {
        public ForegroundImage(double deviceWidth, double deviceHeight, bool isTopImage = true)
        {
            int mapboxImageWidth = 375;
            double topBarHeight = GetTopImageHeight();
            double bottomBarHeight = GetBottomImageHeight(deviceHeight);

            var widthRatio = deviceWidth / mapboxImageWidth;
            // With a 750-wide device the ratio is 2, so a top height of 71 becomes 142; Ceiling
            // rounds fractional results up.
            var heightTop = Math.Ceiling(topBarHeight * widthRatio);

            if (isTopImage)
                InitializeAsTopImage(bottomBarHeight, heightTop, deviceWidth);
            else
                InitializeAsBottomImage(bottomBarHeight, deviceWidth);
        }

        double GetBottomImageHeight(double deviceHeight)
        {
            if (AppConfig.AppSku == AppSku.ORV)
                return 110;

            if (AppConfig.AppSku == AppSku.GO)
            {
                double minHeight = 140;
                // The height is 21% of device height, but never below 140: an 800-high device
                // gives 168, while a 600-high one gives 126, so 140 is used.
                var dynamicHeight = Math.Ceiling(deviceHeight * 0.21);
                return Math.Max(minHeight, dynamicHeight);
            }

            return 120;
        }

        double GetTopImageHeight()
        {
            if (AppConfig.AppSku == AppSku.GO)
                return 130;

            if (AppConfig.AppSku == AppSku.GEM)
                return 81;

            return 71;
        }

        void InitializeAsBottomImage(double heightBottom, double width)
        {
            Source = ImageSource.FromResource("DalleVik.Portable.Resources.ForegroundBottom.jpg");
            BackgroundColor = Color.White;
            VerticalOptions = LayoutOptions.End;
            WidthRequest = width;
            Aspect = Aspect.AspectFill;
            HeightRequest = heightBottom;
            IsOpaque = true;
        }

        void InitializeAsTopImage(double heightBottom, double heightTop, double width)
        {
            Source = ImageSource.FromResource($"DalleVik.Portable.Resources.ForegroundTop.png");
            Aspect = Aspect.Fill;
            VerticalOptions = LayoutOptions.End;

            WidthRequest = width;
            HeightRequest = heightTop;
            // Both bands are bottom-aligned, so moving up by the bottom height less one unit
            // places this band just above the bottom band in the same layout, overlapping it by
            // one unit.
            TranslationY = 1 - heightBottom;
        }
    }
}
