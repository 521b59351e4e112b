/*
 * Builds a drawer that shows a fixed disclaimer text and an OK button by overriding the three
 * content hooks of the DrawerView base. The constructor hands the display, two empty strings and
 * false to the base constructor, then calls LayoutDrawerView. The summary hook returns the only
 * real content. The details and extra-content hooks each return an empty scroll view with a white
 * background. The OK button gets its command through a binding to AcknowledgeMessage on a
 * DisclaimerDrawerViewModel, so tapping it reaches whatever view model is set as the binding
 * context.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class DisclaimerDrawerView : DrawerView
    {
        public DisclaimerDrawerView(XLabs.Platform.Device.IDisplay display)
            : base(display, string.Empty, string.Empty, false)
        {
            LayoutDrawerView();
        }

        protected override Xamarin.Forms.StackLayout CreateSummaryStack()
        {
            string message = "Roads highlighted show GEM riding opportunities. Please refer to local area information for further detail regarding specific rules and regulations.";
            var disclaimerLabel = new Label 
            { 
                Text = message, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), 
                FontFamily = CustomFontFamily.RegularBold, 
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Center
            };

            var acknowledgeButton = new Button
            {
                Text = "OK",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "btnYes"
            };

            // The typed lambda only names the AcknowledgeMessage property, and the value is read
            // from the button's inherited BindingContext at run time. If that context lacks the
            // property, the button is left without a command and a tap does nothing.
            acknowledgeButton.SetBinding(Button.CommandProperty, (DisclaimerDrawerViewModel vm) => vm.AcknowledgeMessage);

            var acknowledgeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Padding = new Thickness(0, 8)
            };
            acknowledgeStack.Children.Add(acknowledgeButton);
            
            // Spacing is 0, so the only gap between the text and the button comes from the button
            // row's vertical padding of 8.
            var bottomStack =  new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Spacing = 0
            };
            
            bottomStack.Children.Add(disclaimerLabel);
            bottomStack.Children.Add(acknowledgeStack);
            
            // The outer stack adds 24 units of side padding and the white background around the
            // text-and-button block.
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(24, 8, 24, 0),
                BackgroundColor = ColorPalette.White,
                Spacing = 0,
                Children = 
                {
                    bottomStack
                }
            };
        }

        /// <summary>
        /// Returns a scroll view with no content, so the details area only contributes a white
        /// background.
        /// </summary>
        protected override Xamarin.Forms.ScrollView CreateDetailsScrollView()
        {
            return new ScrollView
            {
                BackgroundColor = ColorPalette.White
            };
        }

        protected override Xamarin.Forms.ScrollView CreateExtraContentScrollView()
        {
            return new ScrollView
            {
                BackgroundColor = ColorPalette.White
            };
        }
    }
}
