/*
 * Builds the card shown when there are no rides: a shadowed frame holding a three-row grid with a
 * title, a description and a record-ride button. The constructor stores the feature service and
 * then builds the whole tree at once, so the description is chosen a single time from the
 * motorcycle flag. The button gets no data of its own. Its command, toggle state and text all bind
 * to properties of whatever binding context the view inherits.
 */
namespace DalleVik.Portable.Pages
{
    using DalleVik.Portable.Controls;
    using DalleVik.Portable.Controls.Buttons;
    using DalleVik.Portable.Converters;
    using Xamarin.Forms;

    public class EmptyRidesView : ContentView
    {
        public const int ViewButtonHeight = 52;
        public const int ViewContentHeight = 200;
        public const int ViewPadding = 15;
        /// <summary>
        /// Read only while the content is built; later changes to the feature flags do not reach an
        /// already built view.
        /// </summary>
        private IFeatureService featureService;

        public EmptyRidesView(IFeatureService featureService)
        {
            // Must be assigned before SetViewContent, because CreateFrameContent calls
            // IsMotorcycleEnabled on it and would throw a NullReferenceException otherwise.
            this.featureService = featureService;
            SetViewContent();
        }

        private void SetViewContent()
        {
            this.Content = CreateFrameContent();
        }

        /// <summary>
        /// The grid's third row is fixed at buttonHeight, and the two star rows split the remaining
        /// height evenly. The 82 in that third row is the 52-unit button plus the 15-unit top and
        /// bottom margins of its container: 52 + 15 + 15 = 82.
        /// </summary>
        private CustomFrame CreateFrameContent()
        {
            const int padding = 15;
            const int frameMarginContainer = 15;
            const int viewHeight = 200;
            const int buttonHeight = 82;

            // End alignment pushes the card to the bottom of its parent; the margin leaves 13 on
            // each side and 15 below, with nothing above.
            var customFrame = new CustomFrame
            {
                Margin = new Thickness(13, 0, 13, 15),
                HasShadow = true,
                IsClippedToBounds = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            var grid = new Grid
            {
                Margin = 0,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = ColorPalette.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(buttonHeight)
                    }
                }
            };
            var titleLabel = new Label
            {
                Text = StringResources.EmptyRidesViewTitle.SkuCasing(),
                HeightRequest = 54,
                FontSize = FontHelper.Large,
                Margin = new Thickness(0, 0, 0, 6),
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = CustomFontFamily.Bolder
            };
            // Evaluated once per view, so the motorcycle wording appears only if the flag was on
            // when this view was constructed.
            string description = featureService.IsMotorcycleEnabled() ? StringResources.EmptyRidesViewDescriptionMotorcycle : StringResources.EmptyRidesViewDescription;

            // format the string for new lines since it is not in seperate resource files
            description = description.Replace(@"\n", "\n");
            var descriptionLabel = new Label
            {
                Margin = 0,
                FontSize = FontHelper.Medium,
                FontFamily = CustomFontFamily.None,
                Text = description,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // A 15-unit margin on every side surrounds the button, which is what makes the fixed
            // third row 82 high.
            var recordRideContainer = new CustomFrame
            {
                Margin = new Thickness(frameMarginContainer, frameMarginContainer, frameMarginContainer, frameMarginContainer),
                FrameContent = CreateRecordRideButton(),
            };

            // Everything sits in column 0; rows 0, 1 and 2 hold the title, the description and the
            // button in that order.
            grid.Children.Add(titleLabel, 0, 0);
            grid.Children.Add(descriptionLabel, 0, 1);
            grid.Children.Add(recordRideContainer, 0, 2);
            customFrame.FrameContent = grid;

            return customFrame;
        }

        private Button CreateRecordRideButton()
        {
            const int buttonHeight = 52;
            var button = new ToggleButtonPrimary()
            {
                HeightRequest = buttonHeight,
                FontSize = FontHelper.Large,
                CornerRadius = 0,
                StyleId = "btnTrackMyRide"
            };

            // These bindings resolve against the inherited binding context, which is expected to
            // expose TrackOrStopMyRideCommand and a bool IsRecording.
            button.SetBinding(Button.CommandProperty, "TrackOrStopMyRideCommand");
            button.SetBinding(ToggleButtonPrimary.IsToggledProperty, "IsRecording");
            // The converter maps IsRecording true to the stop text and false to the start text, so
            // label and toggle state always follow the same property.
            button.SetBinding(Button.TextProperty, "IsRecording", converter: new SourceToTargetTypeConverter<bool, string>(recording => recording ? StringResources.RecordRideButtonStopText.SkuCasing() : StringResources.RecordRideButtonStartText.SkuCasing()));
            return button;
        }
    }
}
