/*
 * Builds a static placeholder screen shown when no vehicle is in the garage, telling the user to
 * add one. The constructor does all the work: it picks values by SKU and platform, creates a
 * dimming overlay, an arrow, an add-vehicle image, a tree backdrop and a message label, then
 * places them in an AbsoluteLayout. That layout becomes the page content, and nothing on the page
 * changes after construction.
 */
using DalleVik.Portable.PageModels;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class EmptyGaragePage : ContentPageBase, IEnableLogger
    {
        private XLabs.Platform.Device.IDisplay display;

        public EmptyGaragePage(EmptyGaragePageModel egpm, XLabs.Platform.Device.IDisplay display)
        {
            this.display = display;
            Title = StringResources.MaintenanceTabTitle.SkuCasing ();

            BackgroundPlates = SkuData.OnSku<BackgroundPlate[]>(
                () => DalleVik.Portable.Background.GetBackgroundStandard(),
                () => BackgroundPlates = DalleVik.Portable.Background.GetEVDashboardCloudPlates());

            Padding = new Thickness(0);

            // The display width feeds only the tree-offset choice below.
            var width = this.display.DipWidth();

            // Create Child Components

            var backgroundTrees = new Image()
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.Trees.png"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                TranslationY = Device.OnPlatform(150, 100, 100)
            };

            // Device.OnPlatform takes its arguments in iOS, Android, WinPhone order, so the trees
            // start 150 units down on iOS and 100 elsewhere. Wider displays override this with 250
            // on every platform, pushing the trees further toward the bottom.
            if (width > 700)
            {
                backgroundTrees.TranslationY = 250;
            }

            var addVehicleImage = new Image ()
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.AddVehicle.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var arrowImage = new Image()
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.GarageArrow.png"),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };

            var aScreenFill = new BoxView ()
            {
                Color = ColorPalette.Black,
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var messageLabel = new Label()
            {
                Text = "Please open your garage and add a vehicle to continue.",
                FontAttributes = SkuData.OnSku(() => FontAttributes.Bold, () => FontAttributes.None),
                FontSize = SkuData.OnSku(() => Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                         () => Device.GetNamedSize(NamedSize.Large, typeof(Label))),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Center,
                WidthRequest = 300
            };

            // End Create Child Components

            // Create Layout

            var layout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };

            // With AbsoluteLayoutFlags.All, every bounds value is a proportion of the layout. Here
            // (0, 0, 1, 1) stretches the overlay over the whole page.
            AbsoluteLayout.SetLayoutFlags(aScreenFill, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(aScreenFill, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(arrowImage, AbsoluteLayoutFlags.All);
            // The arrow is one fifth of the layout's width and height, placed near the top-left at
            // 10% across and 5% down the free space.
            AbsoluteLayout.SetLayoutBounds(arrowImage, new Rectangle(.1, .05, .2, .2));

            AbsoluteLayout.SetLayoutFlags(addVehicleImage, AbsoluteLayoutFlags.All);
            // An x of .5 centres the image horizontally, and its width and height are half of the
            // layout's.
            AbsoluteLayout.SetLayoutBounds(addVehicleImage, new Rectangle(.5, .08, .5, .5));

            AbsoluteLayout.SetLayoutFlags(backgroundTrees, AbsoluteLayoutFlags.All);
            // The trees span the full layout, and a y of 1 anchors them to the bottom edge. Their
            // TranslationY then shifts them down from that spot.
            AbsoluteLayout.SetLayoutBounds(backgroundTrees, new Rectangle(0, 1, 1, 1));

            AbsoluteLayout.SetLayoutFlags(messageLabel, AbsoluteLayoutFlags.PositionProportional);
            // Only the position is proportional, centred horizontally at 90% down. The size comes
            // from the label's own measurement, and its 300 width request caps the wrap width.
            AbsoluteLayout.SetLayoutBounds(messageLabel, new Rectangle(.5, .90, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // End layout creation

            // Add Components to Layout.

            if(AppConfig.AppSku != AppSku.GEM) {
                // Children added later draw on top. Adding the overlay first keeps it under
                // everything else, and the GEM SKU gets no dimming at all.
                layout.Children.Add(aScreenFill);
            }
            layout.Children.Add(arrowImage);
            layout.Children.Add(addVehicleImage);
            layout.Children.Add(backgroundTrees);
            layout.Children.Add(messageLabel);

            Content = layout;
        }
    }
}
