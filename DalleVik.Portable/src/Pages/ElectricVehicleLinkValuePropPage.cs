/*
 * Builds the Battery screen shown to electric vehicle owners who are not linked, entirely in code,
 * and hands the page model's commands to its buttons through name-based bindings. A title row with
 * an icon and a Learn More button, a centred picture and a bottom block with a message and a
 * button are placed on one AbsoluteLayout by proportional bounds. Each time the page appears it
 * asks the page model to connect to the link if no connection is open.
 */
using System.Linq;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using XLabs;

namespace DalleVik.Portable.Pages
{
    // This Page if for electric vehicle owners who are not linked. 
    public class ElectricVehicleLinkValuePropPage : ContentPageBase
    {
        /// <summary>
        /// Kept so OnAppearing can reach the page model after construction.
        /// </summary>
        ElectricVehicleLinkValuePropPageModel pageModel;

        public ElectricVehicleLinkValuePropPage(ElectricVehicleLinkValuePropPageModel pageModel)
        {
            this.pageModel = pageModel;

            Title = "Battery";
            BackgroundPlates = DalleVik.Portable.Background.GetEVDashboardCloudPlates();
            Padding = new Thickness(0);

            var learnMoreButton = new Button()
            {
                BackgroundColor = ColorPalette.Transparent,
                TextColor = ColorPalette.Black,
                Text = "Learn More",
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(
                    NamedSize.Medium, typeof(Label)),
            };
            // nameof only supplies the property name as a string, so renaming the command keeps
            // the binding path in step; the path itself is resolved at run time against the
            // button's inherited BindingContext.
            learnMoreButton.SetBinding(Button.CommandProperty, nameof(pageModel.NavigateToUrlCommand));

            // HeightRequest 25 caps the icon's height, and AspectFit scales it to that height
            // without changing its proportions.
            var libraryImage = new Image
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.IconExitAppBlack.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 25
            };

            var titleLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    libraryImage,
                    learnMoreButton
                }
            };

            var imgv = new Image
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.Link.png"),
                Aspect = Aspect.AspectFit,
            };

            var imgLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    imgv,
                }
            };

            // XAlign and YAlign centre the text within the label's own area, which is expanded to
            // fill its share of the bottom block.
            var labelInstructions = new Label()
            {
                Text =
                    "Your vehicle requires the Contoso Link to connect.",
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(
                    NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,

            };
            var bottomButton = new Button
            {
                Text = "I have a Link in my GEM",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(
                    NamedSize.Large, typeof(Button)),
            };

            // Bound by name in the same way as the Learn More button, so this button runs
            // OpenConnectLinkPage from whatever object the binding context supplies.
            bottomButton.SetBinding(Button.CommandProperty, nameof(pageModel.OpenConnectLinkPage));

            var instructionsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10, 10, 10, 20),
                Children = {
                    labelInstructions,
                    bottomButton
                }
            };

            var rootLayout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };

            // With PositionProportional flags, position is a proportion of the root layout; the
            // image block is placed at 80% across and half way down.
            AbsoluteLayout.SetLayoutFlags(imgLayout, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(imgLayout, new Rectangle(
                    0.8,
                    0.5,
                    AbsoluteLayout.AutoSize,
                    AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(titleLayout, AbsoluteLayoutFlags.PositionProportional);
            // A proportional position of y counts against the space left after the child's size,
            // so with a 600 tall root and a 40 tall title row the row's top sits at 0.2 × (600 −
            // 40) = 112, and x 0.5 centres it.
            AbsoluteLayout.SetLayoutBounds(titleLayout, new Rectangle(
                    0.5,
                    0.2,
                    AbsoluteLayout.AutoSize,
                    AbsoluteLayout.AutoSize));

            // With All flags the size is proportional too: a 600 tall root gives the block full
            // width and 0.3 × 600 = 180 height, and y 1.0 puts its top at 600 − 180 = 420, flush
            // with the bottom.
            AbsoluteLayout.SetLayoutFlags(instructionsLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(instructionsLayout, new Rectangle(
                    0.5,
                    1.0,
                    1.0,
                    0.3));

            // Children added later are drawn over earlier ones, so where they overlap the
            // instructions block covers the picture and the title row.
            rootLayout.Children.Add(titleLayout);
            rootLayout.Children.Add(imgLayout);
            rootLayout.Children.Add(instructionsLayout);

            Content = rootLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called on every appearance, not just the first, so returning to this page retries
            // the connection whenever the handler reports it is not connected.
            pageModel.AttemptLinkConnection();
        }
    }
}
