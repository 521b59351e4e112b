/*
 * Builds a vertical stack with a centred description label above a 74 by 74 round plus button, 10
 * units apart. The constructor creates both controls and adds them. Callers set their text and
 * actions through DescriptionLabel and PlusButton.
 */
using DalleVik.Portable.Controls.Buttons;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class LabelPlusButtonStack : StackLayout
    {
        private Label _descriptionLabel;
        private Button _plusButton;

        public LabelPlusButtonStack()
        {
            var descriptionLabel = new Label()
            {
                FontFamily = CustomFontFamily.None,
                FontSize = FontHelper.Medium,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = 0
            };
            DescriptionLabel = descriptionLabel;

            PlusButton = new RoundButtonSecondary
            {
                ImageSource = "IconPlus.png",
                HeightRequest = 74,
                WidthRequest = 74,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.Start;
            Padding = 0;
            Spacing = 10;
            // Height is read once here, before any layout pass, and the offset is not recomputed
            // when the stack resizes.
            TranslationY = Height * 0.25;

            // Adding through the properties means Children holds the same instances that the
            // properties return.
            Children.Add(DescriptionLabel);
            Children.Add(PlusButton);
        }

        public Label DescriptionLabel
        {
            get => _descriptionLabel;
            set
            {
                if (Equals(_descriptionLabel, value))
                {
                    return;
                }
                // Only the reference changes. Children still holds the label added in the
                // constructor, so a label assigned here is not displayed.
                _descriptionLabel = value;
                OnPropertyChanged(nameof(DescriptionLabel));
            }
        }

        public Button PlusButton
        {
            get => _plusButton;
            set
            {
                if (Equals(_plusButton, value))
                {
                    return;
                }
                // As with DescriptionLabel, a button assigned here is not added to Children.
                _plusButton = value;
                OnPropertyChanged(nameof(PlusButton));
            }
        }
    }
}
