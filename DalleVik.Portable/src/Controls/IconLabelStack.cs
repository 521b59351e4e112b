/*
 * Builds a centred vertical stack with an icon above one or more description lines. The
 * constructor creates the icon and the first description label with no spacing between them. After
 * construction, callers append further lines with AddNewDescriptionLabel, and each new line copies
 * the font and alignment of the first description label. The property setters raise a notification
 * only when a different instance is assigned.
 */
namespace DalleVik.Portable.Controls
{
    #region using

    using DalleVik.Portable.Models;
    using Xamarin.Forms;

    #endregion

    public class IconLabelStack : StackLayout
    {
        #region Backing Variables

        Label _descriptionLabel;
        ColorableImage _Icon;

        #endregion

        #region Properties

        public Label DescriptionLabel
        {
            get => _descriptionLabel;
            set
            {
                if(Equals(_descriptionLabel, value))
                {
                    return;
                }
                _descriptionLabel = value;
                OnPropertyChanged(nameof(DescriptionLabel));
            }
        }


        public ColorableImage Icon
        {
            get => _Icon;
            set
            {
                if(Equals(_Icon, value))
                {
                    return;
                }
                _Icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Copies the font family, size, alignments and margin from DescriptionLabel when the call
        /// is made, so later style changes to that label do not reach lines that were already
        /// added. Each call appends one more child at the bottom, and nothing is ever removed.
        /// DescriptionLabel must not be null, because it is read here; the constructor sets it.
        /// </summary>
        public void AddNewDescriptionLabel(string text)
        {
            Label newDescriptionLabel = new Label
            {
                FontFamily = DescriptionLabel.FontFamily,
                FontSize = DescriptionLabel.FontSize,
                HorizontalTextAlignment = DescriptionLabel.HorizontalTextAlignment,
                VerticalOptions = DescriptionLabel.VerticalOptions,
                VerticalTextAlignment = DescriptionLabel.VerticalTextAlignment,
                Margin = DescriptionLabel.Margin,
                Text = text
            };

            Children.Add(newDescriptionLabel);
        }

        #endregion

        #region Constructors

        public IconLabelStack()
        {
            double fSize1 = FontHelper.Medium;

            DescriptionLabel = new Label
            {
                FontFamily = CustomFontFamily.Standard,
                FontSize = fSize1,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = 0
            };

            // The 10-unit bottom margin is the only gap between the icon and the text, because
            // Spacing is set to 0 below.
            Icon = new ColorableImage
            {
                HeightRequest = 35,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10),
            };

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Padding = 0;
            Spacing = 0;
            Orientation = StackOrientation.Vertical;
            Children.Add(Icon);
            Children.Add(DescriptionLabel);
        }

        #endregion
    }
}
