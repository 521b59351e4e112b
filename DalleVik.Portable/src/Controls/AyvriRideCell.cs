/*
 * Builds a fixed-width grid cell that layers a background image with a flyover caption, a spinner
 * with a generating message, and an error message. It shows at most one of these groups at a time,
 * according to an AyvriState value read through bindings. Ready and Unknown both show the image
 * and caption, Loading shows the spinner and Error shows the message. A tap anywhere on the cell
 * passes AyvriLink to OpenAyvriLinkCommand. The bindable properties default to no command, an
 * empty link and Unknown, so a newly created cell starts in the image state.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class AyvriRideCell : Grid
    {
        /// <summary>
        /// All three properties default to TwoWay binding, so a value set on the cell can also flow
        /// back to the bound source.
        /// </summary>
        public static readonly BindableProperty OpenAyvriLinkCommandProperty =
            BindableProperty.Create(nameof(OpenAyvriLinkCommand),
                typeof(CommandEx),
                typeof(AyvriRideCell),
                null,
                BindingMode.TwoWay);

        public static readonly BindableProperty AyvriLinkProperty =
            BindableProperty.Create(nameof(AyvriLink),
                typeof(string),
                typeof(AyvriRideCell),
                string.Empty,
                BindingMode.TwoWay);

        public static readonly BindableProperty AyvriStateProperty =
            BindableProperty.Create(nameof(AyvriState),
                typeof(AyvriState),
                typeof(AyvriRideCell),
                AyvriState.Unknown,
                BindingMode.TwoWay);

        public AyvriRideCell()
        {
            BackgroundColor = ColorPalette.LightGray;
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Center;
            // The fixed width, together with IsClippedToBounds, crops the AspectFill image below
            // to the cell's bounds instead of letting it spill over neighbouring cells.
            WidthRequest = 120;
            IsClippedToBounds = true;

            // DownsampleToViewSize makes the image decode at the view's size rather than at the
            // full bitmap size.
            var image = new FFImageLoading.Forms.CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "FlyoverTrackBackground.jpg",
                Aspect = Aspect.AspectFill,
                HeightRequest = 100,
                DownsampleToViewSize = true
            };

            // Show image when the Ayvri state is Ready or when it is just initial state
            image.SetBinding(IsVisibleProperty,
                nameof(AyvriState),
                converter: new SourceToTargetTypeConverter<AyvriState, bool>(s =>
                    s == AyvriState.Ready || s == AyvriState.Unknown));


            var playIcon = new FFImageLoading.Forms.CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "PlayArrow.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                WidthRequest = 90,
                DownsampleToViewSize = true,
                BindingContext = this,
            };

            var videoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 4),
                Text = StringResources.FlyoverText,
                TextColor = Color.White,
                FontSize = FontHelper.BodyText,
                FontAttributes = FontAttributes.Bold
            };

            var videoLabelWrapper = new ContentView {Content = videoLabel};
            // The path names AyvriState but resolves against the wrapper's binding context, which
            // it inherits from the cell's context, not against the cell object itself.
            videoLabelWrapper.SetBinding(IsVisibleProperty,
                nameof(AyvriState),
                converter: new SourceToTargetTypeConverter<AyvriState, bool>(s =>
                    s == AyvriState.Ready || s == AyvriState.Unknown));

            // Starts hidden. The binding below then shows it only while the state is Loading.
            var loadingWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Spacing = 0
            };

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                WidthRequest = 25,
                HeightRequest = 25
            };

            // The resource text holds a literal backslash followed by n. Replace turns each such
            // two-character pair into a real line break, so a text like Generating, backslash-n,
            // 3D track shows on two lines. LineHeight 0.7 then tightens the spacing between them.
            var loadingLabel = new Label
            {
                Text = StringResources.AyvriRideCellGenerating3dTrack.Replace("\\n", Environment.NewLine),
                HorizontalTextAlignment = TextAlignment.Center,
                LineHeight = 0.7
            };

            loadingWrapper.Children.Add(loadingIndicator);
            loadingWrapper.Children.Add(loadingLabel);

            loadingWrapper.SetBinding(IsVisibleProperty,
                nameof(AyvriState),
                converter: new SourceToTargetTypeConverter<AyvriState, bool>(s =>
                    s == AyvriState.Loading));

            // Builds one label from two spans: the unavailable message, with the same backslash-n
            // replacement, followed by the bold retry prompt in the same text flow.
            var errorMessageLabelFormattedText = new FormattedString();
            var errorMessageLabelSpan = new Span
            {
                Text = StringResources.AyvriRideCell3dTrackUnavailable.Replace("\\n", Environment.NewLine),
                LineHeight = 0.8
            };
            errorMessageLabelFormattedText.Spans.Add(errorMessageLabelSpan);

            var errorMessageLabelSpanAction = new Span
            {
                Text = StringResources.AyvriRideCell3dTrackUnavailableRetry,
                FontAttributes = FontAttributes.Bold
            };
            errorMessageLabelFormattedText.Spans.Add(errorMessageLabelSpanAction);

            var errorMessageLabel = new Label
            {
                FormattedText = errorMessageLabelFormattedText,
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // Visible only in the Error state, which keeps it from overlapping the image or
            // spinner groups.
            errorMessageLabel.SetBinding(IsVisibleProperty, nameof(AyvriState),
                converter: new SourceToTargetTypeConverter<AyvriState, bool>(s =>
                    s == AyvriState.Error));

            // With no row or column set, all four children share the grid's single default cell
            // and overlap. Later children are drawn above earlier ones.
            Children.Add(image);
            Children.Add(videoLabelWrapper);
            Children.Add(loadingWrapper);
            Children.Add(errorMessageLabel);

            // The recognizer sits on the whole grid, so a tap in any state, including Loading or
            // Error, runs the command. With no command bound, the null-conditional call makes the
            // tap do nothing.
            var gr = new TapGestureRecognizer();
            gr.Tapped += (s, e) => OpenAyvriLinkCommand?.Execute(AyvriLink);
            GestureRecognizers.Add(gr);
        }

        public string AyvriLink
        {
            get => (string) GetValue(AyvriLinkProperty);

            set
            {
                // String equality compares contents, so assigning an equal link skips SetValue and
                // the change notification.
                if (AyvriLink == value)
                {
                    return;
                }

                SetValue(AyvriLinkProperty, value);
                OnPropertyChanged();
            }
        }

        public CommandEx OpenAyvriLinkCommand
        {
            get => (CommandEx) GetValue(OpenAyvriLinkCommandProperty);

            set
            {
                if (Equals(OpenAyvriLinkCommand, value))
                {
                    return;
                }

                SetValue(OpenAyvriLinkCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public AyvriState AyvriState
        {
            get => (AyvriState) GetValue(AyvriStateProperty);

            set
            {
                // Enum comparison by value means re-assigning the current state leaves the
                // bindings untouched.
                if (AyvriState == value)
                {
                    return;
                }

                SetValue(AyvriStateProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Layout.InvalidateLayout is protected. This public hiding method lets code outside the
        /// cell ask for its layout to be recomputed.
        /// </summary>
        public new void InvalidateLayout()
        {
            base.InvalidateLayout();
        }
    }
}
