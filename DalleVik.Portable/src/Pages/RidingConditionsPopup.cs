/*
 * Builds the riding-conditions rating popup: a title, a location button, a rating view, a submit
 * button, a do-not-ask-again button, an error section, a loading spinner and a close button, all
 * in one grid inside a frame added to Overlay. Which parts show is driven by the model's
 * PopupState through SourceToTargetTypeConverter bindings. In Rating, the rating section shows. In
 * Submitting, the rating section stays laid out but its stack turns transparent, the spinner
 * appears and the close button hides. In Error, only the error section and close button show.
 * Keyboard events shift the whole page up and down while it is shown.
 */
using System;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class RidingConditionsPopup : PopupPageBase
    {
        /// <summary>
        /// Subtracted from the reported keyboard height before the page is shifted. For example, a
        /// 300-unit keyboard moves the page by 150 units.
        /// </summary>
        private const int TabBarHeightAdjustment = 150;

        /// <summary>
        /// Subscribed in OnAppearing and unsubscribed in OnDisappearing, so keyboard events move
        /// the page only while it is on screen.
        /// </summary>
        private IKeyboardService keyboardService;
        private Frame containerFrame;
        private RidingConditionsRatingView ratingView;

        public RidingConditionsPopup(RidingConditionsPopupModel pageModel, IKeyboardService keyboardService, DeviceInformationServiceBase deviceInformationService)
            : base(pageModel, deviceInformationService)
        {
            this.keyboardService = keyboardService;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SetViewContent();

            //setup KeyboardService
            keyboardService.KeyboardShowing += KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding += KeyboardService_KeyboardHiding;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Subscribed again by OnAppearing when the popup is shown again.
            keyboardService.KeyboardShowing -= KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding -= KeyboardService_KeyboardHiding;
        }

        private void KeyboardService_KeyboardShowing(object sender, KeyboardHeightEventArgs e)
        {
            // Slides up from the current translation by the keyboard height minus 150. The
            // animation duration arrives in seconds and is turned into milliseconds, so 0.25
            // becomes 250. A keyboard shorter than 150 gives a negative offset, which moves the
            // page down instead.
            this.TranslateTo(base.TranslationX, base.TranslationY - (e.Height - TabBarHeightAdjustment), (uint)(e.AnimationDuration * 1000), Easing.CubicOut);
        }

        private void KeyboardService_KeyboardHiding(object sender, KeyboardHeightEventArgs e)
        {
            // Moves by the same amount in the opposite direction. The page returns to where it
            // started only if the height reported on hiding matches the height reported on
            // showing.
            this.TranslateTo(base.TranslationX, base.TranslationY + (e.Height - TabBarHeightAdjustment), (uint)(e.AnimationDuration * 1000), Easing.CubicOut);
        }

        private void SetViewContent()
        {
            var grid = new Grid();

            // None of the three children sets a row or column, so all of them share one cell.
            // Later children draw over earlier ones, which places the spinner and close button on
            // top of the content stack.
            grid.Children.Add(CreateContentStack());
            grid.Children.Add(CreateLoadingSpinner());
            grid.Children.Add(CreateCloseButton());

            // The top margin of 110 is much larger than the 30-unit side margins and 20-unit
            // bottom margin, and TranslationY -30 lifts the frame further.
            containerFrame = new Frame
            {
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 5 : 2,
                Padding = 4,
                BackgroundColor = ColorPalette.LightBackground,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(30, 110, 30, 20),
                TranslationY = -30,
                Content = grid
            };

            Overlay.Children.Add(containerFrame);
        }

        private StackLayout CreateContentStack()
        {
            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 8, 8, 10),
                Spacing = 10
            };

            stack.Children.Add(CreateTitle());
            stack.Children.Add(CreateRatingButtonsPageStackLayout());
            stack.Children.Add(CreateErrorPageStackLayout());
            // Opacity is 0 only while Submitting. At that point the rating section is still
            // visible in layout, so the stack keeps its size and only the spinner is seen.
            stack.SetBinding(OpacityProperty, nameof(RidingConditionsPopupModel.PopupState), BindingMode.Default, new SourceToTargetTypeConverter<RidingConditionsPopupState, double>(state => state == RidingConditionsPopupState.Submitting ? 0 : 1));

            return stack;
        }

        private Label CreateTitle()
        {
            // Unlike the feedback popup, this title is fixed text and is not bound to the model.
            var descriptionLabel = new Label
            {
                Text = StringResources.RidingConditionsPopupTitleAutoPrompt.ToUpper(),
                FontFamily = CustomFontFamily.ItalicBold,
                FontSize = FontHelper.Medium,
                TextColor = ColorPalette.Black,
                Margin = new Thickness(12, 12, 12, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            return descriptionLabel;
        }

        private StackLayout CreateRatingButtonsPageStackLayout()
        {
            var stackLayout = new StackLayout
            {
                Spacing = 15,
                Padding = 6
            };

            // The rating section is visible in both Rating and Submitting. Hiding it during
            // Submitting would shrink the frame behind the spinner.
            stackLayout.SetBinding(IsVisibleProperty, nameof(RidingConditionsPopupModel.PopupState), BindingMode.Default, new SourceToTargetTypeConverter<RidingConditionsPopupState, bool>(popupState =>
                popupState == RidingConditionsPopupState.Rating || popupState == RidingConditionsPopupState.Submitting));

            stackLayout.Children.Add(CreateSetLocationButton());

            // The rating view is stored in the ratingView field as well as being added to the
            // stack.
            ratingView = CreateRatingView();
            stackLayout.Children.Add(ratingView);

            stackLayout.Children.Add(CreateSubmitRatingButton());
            stackLayout.Children.Add(CreateDoNotAskAgainButtonAndLine());

            return stackLayout;
        }

        private StackLayout CreateDoNotAskAgainButtonAndLine()
        {
            var stackLayout = new StackLayout
            {
              Spacing = 15
            };

            // A separator line, 5 units below the submit button, set apart from the
            // do-not-ask-again button.
            var borderLine = new BorderLine
            {
              Margin = new Thickness(0, 5, 0, 0)
            };

            stackLayout.Children.Add(borderLine);

            var doNotAskAgainButton = new Controls.Buttons.ButtonSecondary
            {
              Text = StringResources.RidingConditionsPopupDoNotAskAgainButton.ToUpper()
            };
            // Runs the model's DoNotAskAgainCommand; this view does nothing else on tap.
            doNotAskAgainButton.SetBinding(Controls.Buttons.ButtonSecondary.CommandProperty, nameof(RidingConditionsPopupModel.DoNotAskAgainCommand));
              
            stackLayout.Children.Add(doNotAskAgainButton);
            return stackLayout;
        }
      
        private View CreateSetLocationButton()
        {
            // The caption and background image are literal values, not bound, so only the tap
            // command comes from the model.
            var setLocationButton = new GridButton("Current Location (change)", ImageSource.FromResource("DalleVik.Portable.Resources.TrackerProfileBackground.jpg"));

            setLocationButton.SetBinding(GridButton.ButtonTappedCommandProperty, nameof(RidingConditionsPopupModel.SetLocationCommand));

            return setLocationButton;
        }

        private RidingConditionsRatingView CreateRatingView()
        {
            var ratingView = new RidingConditionsRatingView();

            // TwoWay bindings write the user's chosen rating and typed comment back to the model's
            // Rating and Description properties.
            ratingView.SetBinding(RidingConditionsRatingView.RatingProperty, nameof(RidingConditionsPopupModel.Rating), BindingMode.TwoWay);
            ratingView.SetBinding(RidingConditionsRatingView.CommentProperty, nameof(RidingConditionsPopupModel.Description), BindingMode.TwoWay);

            return ratingView;
        }

        private Button CreateSubmitRatingButton()
        {
            var submitOfflineRatingButton = new Controls.Buttons.ButtonSecondary
            {
                Text = StringResources.SubmitString
            };

            submitOfflineRatingButton.SetBinding(Button.CommandProperty, nameof(RidingConditionsPopupModel.ReportConditionCommand));

            // The button image is derived from the current Rating through
            // RidingConditionTypeConverter, so the icon changes whenever the rating changes.
            submitOfflineRatingButton.SetBinding(Button.ImageSourceProperty, nameof(RidingConditionsPopupModel.Rating), converter: new RidingConditionTypeConverter());

            return submitOfflineRatingButton;
        }

        private ActivityIndicator CreateLoadingSpinner()
        {
            // IsRunning is always true; only the visibility binding decides whether the spinner is
            // seen. Scale 2 draws it at twice its normal size.
            var loadingSpinner = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ColorPalette.Transparent,
                IsRunning = true,
                Color = ColorPalette.Black,
                Scale = 2
            };

            // The spinner shows only in the Submitting state.
            loadingSpinner.SetBinding(IsVisibleProperty, nameof(RidingConditionsPopupModel.PopupState), BindingMode.Default, new SourceToTargetTypeConverter<RidingConditionsPopupState, bool>(state => state == RidingConditionsPopupState.Submitting));

            return loadingSpinner;
        }

        private ContentView CreateCloseButton()
        {
            var closeImage = new ColorableImage
            {
                ColorableImageSource = new ColorableImageSource("IconClose.png", ImageSource.FromFile("IconClose.png")),
                TintColor = ColorPalette.Gray
            };

              // Padding of 10 makes the tap area larger than the icon. TranslationX 6 and
              // TranslationY -5 push it slightly further into the top-right corner.
              var closeButton = new ContentView
              {
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Content = closeImage,
                    TranslationX = 6,
                    TranslationY = -5
              };

              var tapGestureRecognizer = new TapGestureRecognizer();
              // A tap runs the model's CloseButtonCommand through a gesture recognizer, because
              // ContentView has no Command property of its own.
              tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(RidingConditionsPopupModel.CloseButtonCommand));
              closeButton.GestureRecognizers.Add(tapGestureRecognizer);
              // Hidden only while Submitting, so the popup shows no close control during a
              // submission.
              closeButton.SetBinding(IsVisibleProperty, nameof(RidingConditionsPopupModel.PopupState), BindingMode.Default, new SourceToTargetTypeConverter<RidingConditionsPopupState, bool>(state => state != RidingConditionsPopupState.Submitting));


              return closeButton;
        }

        private StackLayout CreateErrorPageStackLayout()
        {
            var stackLayout = new StackLayout
            {
                Padding = 6,
                Spacing = 20
            };

            // The error section shows only in the Error state. The rating section is then hidden,
            // so the two never appear together.
            stackLayout.SetBinding(IsVisibleProperty, nameof(RidingConditionsPopupModel.PopupState), BindingMode.Default, new SourceToTargetTypeConverter<RidingConditionsPopupState, bool>(state => state == RidingConditionsPopupState.Error));

            var errorMessage = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };

            errorMessage.SetBinding(Label.TextProperty, nameof(RidingConditionsPopupModel.ErrorText));

            stackLayout.Children.Add(errorMessage);

            var okButton = new ButtonPrimary
            {
                Text = StringResources.RidingConditionsOkButton
            };

            // The OK button runs DismissErrorCommand, which is separate from closing the popup.
            okButton.SetBinding(Button.CommandProperty, nameof(RidingConditionsPopupModel.DismissErrorCommand));

            stackLayout.Children.Add(okButton);

            return stackLayout;
        }
    }
}
