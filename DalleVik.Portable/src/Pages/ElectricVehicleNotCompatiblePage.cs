/*
 * Builds the Battery screen shown when a linked vehicle is not supported, placing a picture of an
 * incompatible vehicle and an apology message on one AbsoluteLayout by proportional position. Both
 * pieces keep their natural size, and each time the page appears it asks the page model to connect
 * to the link if no connection is open.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using XLabs;

namespace DalleVik.Portable.Pages
{
    // This page is if the user's vehicle is linked but is a vehicle we don't have information about yet
    public class ElectricVehicleNotCompatiblePage : ContentPageBase
    {
        /// <summary>
        /// Kept so OnAppearing can reach the page model after construction.
        /// </summary>
        ElectricVehicleNotCompatiblePageModel pageModel;

        public ElectricVehicleNotCompatiblePage(ElectricVehicleNotCompatiblePageModel pageModel)
        {
            this.pageModel = pageModel;

            Title = "Battery";
            BackgroundPlates = DalleVik.Portable.Background.GetEVDashboardCloudPlates();
            Padding = new Thickness(0);

            var imgv = new Image
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.IncompatibleVehicle.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 200
            };

            var imgLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children = {
                    imgv,
                }
            };

            var labelInstructions = new Label()
            {
                Text =
                    "Sorry, your vehicle doesn't support battery monitoring.",
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(
                    NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Center,
            };

            var instructionsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 20),
                Children = {
                    labelInstructions
                }
            };

            var rootLayout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };

            AbsoluteLayout.SetLayoutFlags(imgLayout, AbsoluteLayoutFlags.PositionProportional);
            // Only the position is proportional, so with a 600 tall root and a 200 tall picture
            // its top sits at 0.2 × (600 − 200) = 80, horizontally centred.
            AbsoluteLayout.SetLayoutBounds(imgLayout, new Rectangle(
                    0.5,
                    0.2,
                    AbsoluteLayout.AutoSize,
                    AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(instructionsLayout, AbsoluteLayoutFlags.PositionProportional);
            // The block keeps its measured size; if it is 80 tall on a 600 tall root its top is at
            // 0.9 × (600 − 80) = 468, leaving 52 below it on top of its own 20 bottom padding.
            AbsoluteLayout.SetLayoutBounds(instructionsLayout, new Rectangle(
                    0.5,
                    0.9,
                    AbsoluteLayout.AutoSize,
                    AbsoluteLayout.AutoSize));

            // The message block is added last, so it is drawn over the picture where the two
            // overlap.
            rootLayout.Children.Add(imgLayout);
            rootLayout.Children.Add(instructionsLayout);

            Content = rootLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so coming back to this page retries the connection
            // whenever the handler reports it is not connected.
            pageModel.AttemptLinkConnection();
        }
    }
}
