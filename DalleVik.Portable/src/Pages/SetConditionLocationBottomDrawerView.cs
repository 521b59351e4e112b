/*
 * Builds a drawer for rating riding conditions at a map spot. A rating and comment form, a loading
 * spinner and an error message share one grid cell, and bindings to PopupState switch between
 * them. Rating changes, and the keyboard closing, publish a SetLocationMarkerMessage through the
 * event hub so the map marker shows the rating band. When the keyboard opens, the marker is hidden
 * and the bottom padding grows. DrawerHeight follows the measured height. Bindings resolve against
 * the inherited BindingContext, while the injected view model is read directly for IsClosing,
 * Rating and its change events.
 */
using System.ComponentModel;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class SetConditionLocationBottomDrawerView : BottomDrawerView
    {
        private const int TabBarHeightAdjustment = 50;

        IKeyboardService _keyboardService;
        IEventHub _eventHub;
        SetConditionLocationBottomDrawerViewModel _viewModel;

        const int ViewPadding = 15;

        public SetConditionLocationBottomDrawerView(
            DeviceInformationServiceBase deviceService,
            IKeyboardService keyboardService,
            SetConditionLocationBottomDrawerViewModel viewModel,
            IEventHub eventHub) : base(deviceService)
        {
            _keyboardService = keyboardService;
            _viewModel = viewModel;
            _eventHub = eventHub;
            AddContentToLayout();
        }

        private void AddContentToLayout()
        {
            BackgroundColor = ColorPalette.Transparent;
            Padding = ViewPadding;

            var layout = new StackLayout { Spacing = 10, BackgroundColor = ColorPalette.Transparent };

            var innerLayout = new StackLayout
            {
                Spacing = 15,
                BackgroundColor = ColorPalette.LightBackground,
                Padding = ViewPadding
            };
            innerLayout.Children.Add(new Label { Text = StringResources.SetConditionMovePin, HorizontalTextAlignment = TextAlignment.Center });

            var ratingView = new RidingConditionsRatingView();
            // Both bindings are TwoWay, so edits made in the rating view flow back into the
            // source's Rating and Description.
            ratingView.SetBinding(RidingConditionsRatingView.RatingProperty, "Rating", BindingMode.TwoWay);
            ratingView.SetBinding(RidingConditionsRatingView.CommentProperty, "Description", BindingMode.TwoWay);
            // Every rating change redraws the map marker for the new band through ShowPin.
            ratingView.RatingChanged += (sender, rating) => ShowPin(rating);
            innerLayout.Children.Add(ratingView);

            // The form is hidden by opacity rather than IsVisible, so it keeps occupying the cell
            // and the grid keeps the form's size while the spinner or error message shows.
            innerLayout.SetBinding(OpacityProperty, "PopupState", converter: new SourceToTargetTypeConverter<RidingConditionsPopupState, int>(state => state == RidingConditionsPopupState.Rating ? 1 : 0));

            // All three children share the single cell and overlap. PopupState decides which one
            // shows: Rating shows the form, Submitting the spinner, Error the message.
            var innerLayoutGrid = new Grid
            {
                BackgroundColor = ColorPalette.LightBackground,
                Children = {
                    innerLayout,
                    CreateLoadingSpinner(),
                    CreateErrorPageStackLayout()
                }
            };

            // A padding of 1 on a divider-coloured background shows as a one-unit border around
            // the content grid.
            var innerLayoutContainer = new ContentView
            {
                Content = innerLayoutGrid,
                Padding = 1,
                BackgroundColor = ColorPalette.GrayDividerLine
            };

            layout.Children.Add(innerLayoutContainer);

            Children.Add(layout);

            _keyboardService.KeyboardShowing += (sender, e) =>
            {
                // Lifts the form above the keyboard. For example, a keyboard height of 300 gives a
                // bottom padding of 15 + 300 - 50 = 265.
                Padding = new Thickness(ViewPadding, ViewPadding, ViewPadding, (ViewPadding + e.Height) - TabBarHeightAdjustment);

                // The marker is hidden while typing and comes back only through the KeyboardHiding
                // handler below.
                _eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.Hide));
            };

            _keyboardService.KeyboardHiding += (sender, e) =>
            {
                Padding = ViewPadding;

                // When the view model is closing, the marker is not shown again after the keyboard
                // goes away.
                if (_viewModel != null && !_viewModel.IsClosing)
                {
                    ShowPin(_viewModel.Rating);
                }
            };

            SizeChanged += (sender, e) =>
            {
                // Height is -1 before the first layout, so GetHeight returns the full page height
                // until a real size arrives. After that it reports the measured height.
                DrawerHeight = Height;
            };

            _viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(_viewModel.IsClosing))
                {
                    // This runs on any change to IsClosing, in either direction. If IsClosing is
                    // true when a later keyboard-hiding event arrives, the handler above skips
                    // showing the marker.
                    ratingView.UnfocusCommentBox();
                }
            };
        }

        private ActivityIndicator CreateLoadingSpinner()
        {
            var result = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ColorPalette.Transparent,
                IsRunning = true,
                Color = ColorPalette.Black,
                Scale = 3
            };
            // The spinner is visible only in the Submitting state.
            result.SetBinding(IsVisibleProperty, "PopupState", converter: new SourceToTargetTypeConverter<RidingConditionsPopupState, bool>(state => state == RidingConditionsPopupState.Submitting));
            return result;
        }

        private StackLayout CreateErrorPageStackLayout()
        {
            var result = new StackLayout {
                Padding = 10,
                Spacing = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // Visible only in the Error state. The label shows ErrorText, and the OK button runs
            // DismissErrorCommand.
            result.SetBinding(IsVisibleProperty, "PopupState", converter: new SourceToTargetTypeConverter<RidingConditionsPopupState, bool>(state => state == RidingConditionsPopupState.Error));

            var errorMessage = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            errorMessage.SetBinding(Label.TextProperty, "ErrorText");
            result.Children.Add(errorMessage);

            var okayButton = new ButtonPrimary
            {
                Text = StringResources.RidingConditionsOkButton,
                Margin = new Thickness(10, 0)
            };
            okayButton.SetBinding(Button.CommandProperty, "DismissErrorCommand");
            result.Children.Add(okayButton);

            return result;
        }

        /// <summary>
        /// Picks the marker image from the rating: null gives Unknown, above 66 gives Good, 34 to
        /// 66 gives Okay, and 33 or below gives Poor. For example, 67 is Good, 50 is Okay and 33 is
        /// Poor. Each case passes the same -140 argument.
        /// </summary>
        private void ShowPin(int? rating)
        {
            if (!rating.HasValue)
            {
                _eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerUnknown, SetLocationMarkerMessageType.SetImageAndShow, -140));
                return;
            }

            if (rating.Value > 66)
            {
                _eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerGood, SetLocationMarkerMessageType.SetImageAndShow, -140));
                return;
            }

            if (rating.Value > 33)
            {
                _eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerOkay, SetLocationMarkerMessageType.SetImageAndShow, -140));
                return;
            }

            _eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.ConditionMarkerPoor, SetLocationMarkerMessageType.SetImageAndShow, -140));
        }
    }
}
