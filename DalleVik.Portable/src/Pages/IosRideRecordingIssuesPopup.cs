/*
 * Builds an iOS ride-recording warning popup whose layout is created in OnAppearing and added to
 * the base class's Overlay. The view is a Frame wrapping a single-cell Grid, where the title, the
 * "do not show again" switch and the OK button stack sit beneath a close icon drawn over their
 * top-right corner. Both the OK button and the close icon bind to CloseButtonCommand, and the
 * switch writes back to DoNotShowAgain, so the close action and the preference live in the popup's
 * binding context. No view is built until the page appears.
 */
using System;
using FFImageLoading.Svg.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;

namespace DalleVik.Portable.Pages
{
    public class IosRideRecordingIssuesPopup : PopupPageBase
    {
        private const int TabBarHeightAdjustment = 150;
        /// <summary>
        /// Reassigned on every SetViewContent call, so it refers to the frame added by the most
        /// recent OnAppearing.
        /// </summary>
        private Frame containerFrame;


        public IosRideRecordingIssuesPopup(
            IosRideRecordingIssuesPopupModel pageModel,
            DeviceInformationServiceBase deviceInformationService)
            : base(pageModel, deviceInformationService)
        {
            AutomationId = "popIosWarning";
        }


        /// <summary>
        /// The view tree is created here, not in the constructor, so each time the popup appears a
        /// new frame is built and added to Overlay.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetViewContent();
        }


        private void SetViewContent()
        {
            // No row or column definitions are given, so both children land in cell 0,0 and
            // overlap; the close button's End/Start options pin it to the top-right corner over
            // the content stack.
            Grid grid = new Grid();
            grid.Children.Add(CreateContentStack());
            grid.Children.Add(CreateCloseButton());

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
            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 8, 8, 10),
                Spacing = 10
            };
            // Children are added in visual order from the top: title, then the switch row, then
            // the divider line and OK button.
            stackLayout.Children.Add(CreateTitle());
            stackLayout.Children.Add(CreateDoNotAskAgainElement());
            stackLayout.Children.Add(CreateDoneButtonAndLine());

            return stackLayout;
        }


        private Label CreateTitle()
        {
            Label title = new Label
            {
                Text = StringResources.IosRideRecordingIssueTitleAutoPrompt,
                TextColor = ColorPalette.Black,
                Margin = new Thickness(12, 12, 12, 0),
                VerticalTextAlignment = TextAlignment.Center
            };

            return title;
        }


        private StackLayout CreateDoneButtonAndLine()
        {
            StackLayout stackLayout = new StackLayout
            {
                Spacing = 15
            };

            BorderLine borderLine = new BorderLine
            {
                Margin = new Thickness(0, 5, 0, 0)
            };
            stackLayout.Children.Add(borderLine);

            ButtonSecondary doneButton = new ButtonSecondary
            {
                Text = StringResources.OkString.ToUpper(),
                AutomationId = "btnDone"
            };
            // The path is resolved against the popup's binding context, so the OK button runs the
            // same command as the close icon.
            doneButton.SetBinding(Button.CommandProperty, nameof(IosRideRecordingIssuesPopupModel.CloseButtonCommand));
            stackLayout.Children.Add(doneButton);

            return stackLayout;
        }


        private StackLayout CreateDoNotAskAgainElement()
        {
            StackLayout doNotAskAgainStack = new StackLayout
            {
                Spacing = 15,
                Margin = new Thickness(12, 12, 12, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            Label label = new Label
            {
                Text = StringResources.DoNotShowAgainText,
                VerticalTextAlignment = TextAlignment.Center
            };
            doNotAskAgainStack.Children.Add(label);

            // EndAndExpand pushes the switch to the right edge of the horizontal row, leaving the
            // label on the left.
            SkuSwitch doNotAskAgainSwitch = new SkuSwitch
            {
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                AutomationId = "swtDoNotAskAgain"
            };
            // TwoWay makes toggling the switch write back to DoNotShowAgain; with the default
            // one-way mode the user's choice would never reach the model.
            doNotAskAgainSwitch.SetBinding(
                Switch.IsToggledProperty,
                nameof(IosRideRecordingIssuesPopupModel.DoNotShowAgain),
                BindingMode.TwoWay);
            doNotAskAgainStack.Children.Add(doNotAskAgainSwitch);
            return doNotAskAgainStack;
        }


        private ContentView CreateCloseButton()
        {
            ColorableImage closeButtonImage = new ColorableImage
            {
                ColorableImageSource =
                    new ColorableImageSource("IconClose.png", ImageSource.FromFile("IconClose.png")),
                TintColor = ColorPalette.Gray,
            };

            // The 10-unit padding makes the tappable area larger than the icon, and the
            // translation moves it 6 right and 5 up, closer to the frame's corner.
            ContentView tapableWindow = new ContentView
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Content = closeButtonImage,
                TranslationX = 6,
                TranslationY = -5
            };
            TapGestureRecognizer closeButtonTap = new TapGestureRecognizer();
            // Tapping anywhere in the padded view, not only on the icon, runs CloseButtonCommand.
            closeButtonTap.SetBinding(
                TapGestureRecognizer.CommandProperty,
                nameof(IosRideRecordingIssuesPopupModel.CloseButtonCommand)
            );
            tapableWindow.GestureRecognizers.Add(closeButtonTap);

            return tapableWindow;
        }
    }
}
