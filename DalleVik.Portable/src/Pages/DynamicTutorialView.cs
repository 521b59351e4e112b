/*
 * Builds a tutorial callout: a card with a title, a close icon, body text and a row of buttons,
 * with one arrow above the card and one below it to point at a target. Every element is bound by
 * path to an inherited BindingContext. That context supplies the Tutorial texts and flags, the
 * button texts and commands, which arrow is visible, and the horizontal offset of the target.
 * Spacing is zero so the arrows touch the card.
 */
using DalleVik.Portable.Controls.Buttons;
using Xamarin.Forms;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Pages
{
    public class DynamicTutorialView : StackLayout
    {
        #region Constructors

        public DynamicTutorialView()
        {
            Spacing = 0;

            // Rotated 180 degrees, the same triangle image points up; Start alignment makes
            // TargetOffsetX a shift measured from the left edge of the view.
            var topArrow = new Image()
            {
                Source = ImageSource.FromFile("TutorialTriangle.png"),
                Rotation = 180,
                HorizontalOptions = LayoutOptions.Start
            };
            topArrow.SetBinding(IsVisibleProperty, "IsTopArrowVisible");
            topArrow.SetBinding(TranslationXProperty, "TargetOffsetX");
            Children.Add(topArrow);

            // The fixed width of 270 equals the two 135-unit columns, so the card stays the same
            // width whatever its text; the three Auto rows hold the heading, the body and the
            // buttons.
            var grid = new Grid
            {
                BackgroundColor = ColorPalette.SemiTransparentBlack,
                WidthRequest = 270,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(135, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(135, GridUnitType.Absolute) },
                },
            };

            var title = new Label
            {
                TextColor = ColorPalette.White,
                FontFamily = CustomFontFamily.ItalicBold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 15, 0, 0)
            };
            title.SetBinding(Label.TextProperty, "Tutorial.Title");
            grid.Children.Add(title, 0, 0);
            // Spanning both columns gives the title the full width, while the close icon sits in
            // column 1 of the same row, aligned to the end, so it lies over the right part of the
            // title area.
            Grid.SetColumnSpan(title, 2);

            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");

            // The tap recognizer is on the padded StackLayout rather than on the image, so the
            // padding enlarges the area that triggers CloseCommand.
            var close = new StackLayout
            {
                Children =
                {
                    new Image()
                    {
                        Source = ImageSource.FromFile("IconClose.png")
                    }
                },
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(10, 8, 15, 10),
                GestureRecognizers =
                {
                    closeTap
                },
            };
            grid.Children.Add(close, 1, 0);

            var content = new Label
            {
                TextColor = ColorPalette.White,
                FontFamily = CustomFontFamily.DefaultLabel,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 5, 20, 0)
            };
            content.SetBinding(Label.TextProperty, "Tutorial.Content");
            grid.Children.Add(content, 0, 1);
            Grid.SetColumnSpan(content, 2);

            var leftButton = new ButtonPrimary()
            {
                BackgroundColor = ColorPalette.Transparent,
                BorderColor = ColorPalette.Transparent,
                Margin = new Thickness(15, 5, 5, 12),
            };
            leftButton.SetBinding(Button.TextProperty, "LeftButtonText");
            leftButton.SetBinding(IsVisibleProperty, "Tutorial.IsLeftButtonVisible");
            leftButton.SetBinding(Button.CommandProperty, "LeftButtonCommand");
            grid.Children.Add(leftButton, 0, 2);

            var rightButton = new ButtonSecondary()
            {
                Margin = new Thickness(5, 5, 15, 12),
            };
            rightButton.SetBinding(Button.TextProperty, "RightButtonText");
            rightButton.SetBinding(Button.CommandProperty, "RightButtonCommand");
            // The converter inverts the flag, so the right button and the large button take turns:
            // when IsLargeButtonVisible is true, the large button shows and the right button
            // hides, and when it is false the reverse holds.
            rightButton.SetBinding(IsVisibleProperty, "Tutorial.IsLargeButtonVisible", converter: new ReverseBooleanConverter());
            grid.Children.Add(rightButton, 1, 2);

            var largeButton = new ButtonPrimary()
            {
                Margin = new Thickness(15, 5, 15, 12),
                BackgroundColor = ColorPalette.Transparent,
                BorderColor = ColorPalette.Transparent,
                Text = "Show Me How",
            };
            largeButton.SetBinding(IsVisibleProperty, "Tutorial.IsLargeButtonVisible");
            largeButton.SetBinding(Button.CommandProperty, "RightButtonCommand");
            // The arguments are left 0, right 2, top 2, bottom 3, so the large button fills both
            // columns of row 2; it runs the same RightButtonCommand as the right button.
            grid.Children.Add(largeButton, 0, 2, 2, 3);

            Children.Add(grid);

            var bottomArrow = new Image()
            {
                Source = ImageSource.FromFile("TutorialTriangle.png"),
                HorizontalOptions = LayoutOptions.Start
            };
            // This is the same image without rotation, so it points down; the two visibility flags
            // decide which arrow shows.
            bottomArrow.SetBinding(IsVisibleProperty, "IsBottomArrowVisible");
            bottomArrow.SetBinding(TranslationXProperty, "TargetOffsetX");
            Children.Add(bottomArrow);
        }

        #endregion
    }
}
