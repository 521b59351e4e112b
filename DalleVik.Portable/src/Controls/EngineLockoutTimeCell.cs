/*
 * Builds a list cell in code for one lockout time: a horizontal row with a text stack and a
 * checkmark at the end. The main label shows the time, and the subtext label shows or hides with
 * its text. The checkmark appears only when the bound item is selected.
 */
using Xamarin.CommunityToolkit.Markup;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// Binds by name to the properties of EngineLockoutEditPageModel.LockoutTime, so renaming them breaks the
    /// bindings silently.
    /// </summary>
    public class EngineLockoutTimeCell : ViewCell
    {
        public EngineLockoutTimeCell()
        {
            StackLayout cellContent = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(20, 5) };

            // The stack is nudged up 3 while the main label is nudged down 4 on iOS or 2
            // elsewhere, matching the stack's spacing.
            StackLayout textStack = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Spacing = Device.RuntimePlatform == "iOS" ? 4 : 2, TranslationY = -3 };

            Label textLabel = new Label { FontSize = FontHelper.Medium, TranslationY = Device.RuntimePlatform == "iOS" ? 4 : 2 };
            // nameof yields only the last member name, so the path is TimeString and resolves
            // against the cell's own bound item.
            textLabel.SetBinding(Label.TextProperty, nameof(EngineLockoutEditPageModel.LockoutTime.TimeString));

            Label subTextLabel = new Label { FontSize = FontHelper.Small, TextColor = ColorPalette.SemiTransparentBlack50 };
            subTextLabel.SetBinding(Label.TextProperty, nameof(EngineLockoutEditPageModel.LockoutTime.SubtextString));
            // A null or empty subtext hides the label, so the time stands alone in the row.
            subTextLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(EngineLockoutEditPageModel.LockoutTime.SubtextString), converter: new SourceToTargetTypeConverter<string, bool>(s => !string.IsNullOrEmpty(s)));

            textStack.Children.Add(textLabel);
            textStack.Children.Add(subTextLabel);

            cellContent.Children.Add(textStack);

            var checkImage = new ColorableImage { ColorableImageSource = new Models.ColorableImageSource("IconCheckmark.png"), TintColor = ColorPalette.SemiTransparentBlack50, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 24 };
            checkImage.SetBinding(VisualElement.IsVisibleProperty, nameof(EngineLockoutEditPageModel.LockoutTime.IsSelected));

            cellContent.Children.Add(checkImage);

            View = cellContent;
        }
    }
}
