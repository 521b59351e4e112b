/*
 * Builds a small popup that shows a title, a message and an OK button, all bound by property name
 * to RidingConditionsFeedbackPopupModel. OnAppearing calls SetViewContent. SetViewContent wraps
 * the stack from CreateContentStack in a grid inside a white frame and adds that frame to the base
 * class's Overlay. Only the button acts: it runs the model's CloseButtonCommand.
 */
using System;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class RidingConditionsFeedbackPopup : PopupPageBase
    {
        private Frame containerFrame;

        public RidingConditionsFeedbackPopup(RidingConditionsFeedbackPopupModel pageModel, DeviceInformationServiceBase deviceInformationService)
            : base(pageModel, deviceInformationService)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SetViewContent();
        }

        private void SetViewContent()
        {
            var grid = new Grid();

            grid.Children.Add(CreateContentStack());

            // The corner radius is 5 on iOS and 2 on other platforms. TranslationY -30 draws the
            // frame 30 units above its centred layout position without changing the space it
            // takes.
            containerFrame = new Frame
            {
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 5 : 2,
                Padding = 4,
                BackgroundColor = ColorPalette.White,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TranslationY = -30,
                Content = grid
            };

            Overlay.Children.Add(containerFrame);
            // Keeps the frame at least 60 units from the overlay's left and right edges and 25
            // from its top and bottom.
            Overlay.Padding = new Thickness(60, 25);
        }

        private StackLayout CreateContentStack()
        {
            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 12),
                Spacing = 20
            };

            // Children stack top to bottom in the order added: title, then message, then button,
            // with 20 units between them.
            stack.Children.Add(CreateTitle());
            stack.Children.Add(CreateMessage());
            stack.Children.Add(CreateOkButton());

            return stack;
        }

        private Label CreateTitle()
        {
            var descriptionLabel = new Label
            {
                FontFamily = CustomFontFamily.ItalicBold,
                FontSize = FontHelper.Medium,
                TextColor = ColorPalette.Black,
                Margin = new Thickness(15, 12, 15, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // The binding path comes from nameof, so renaming the model property also updates this
            // path. The text is resolved against whatever binding context the page has at runtime.
            descriptionLabel.SetBinding(Label.TextProperty, nameof(RidingConditionsFeedbackPopupModel.Title));

            return descriptionLabel;
        }

        private Label CreateMessage()
        {
            var descriptionLabel = new Label
            {
                FontSize = FontHelper.Medium,
                TextColor = ColorPalette.Black,
                Margin = new Thickness(15, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            descriptionLabel.SetBinding(Label.TextProperty, nameof(RidingConditionsFeedbackPopupModel.Description));

            return descriptionLabel;
        }

        private Button CreateOkButton()
        {
            var okButton = new Controls.Buttons.ButtonPrimary
            {
                Text = StringResources.RidingConditionsOkButton.ToUpper()
            };

            // The button does nothing by itself; closing depends entirely on the model's
            // CloseButtonCommand.
            okButton.SetBinding(Button.CommandProperty, nameof(RidingConditionsFeedbackPopupModel.CloseButtonCommand));

            return okButton;
        }
    }
}
