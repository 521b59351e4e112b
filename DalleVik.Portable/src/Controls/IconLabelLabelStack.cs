/*
 * Builds a centred vertical stack that holds, from top to bottom, an icon, a bold title and a
 * description. The constructor creates the three children, styles them, and adds them in that
 * order. The public properties expose the child views so callers can set text or an image on them.
 * Each property setter raises a change notification only when a different instance is assigned.
 */
namespace DalleVik.Portable.Controls
{
    #region using

    using DalleVik.Portable.Models;
    using Xamarin.Forms;

    #endregion

    public class IconLabelLabelStack : StackLayout
    {
        #region Backing Variables

        Label _descriptionLabel;
        Label _titleLabel;
        ColorableImage _Icon;

        #endregion

        #region Properties

        /// <summary>
        /// Replacing this label after construction changes only the reference held here; the label
        /// already added to Children is the one that stays visible.
        /// </summary>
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


        public Label TitleLabel
        {
            get => _titleLabel;
            set
            {
                if(Equals(_titleLabel, value))
                {
                    return;
                }
                _titleLabel = value;
                OnPropertyChanged(nameof(TitleLabel));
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

        #region Constructors

        /// <summary>
        /// The title uses the platform's Large named size for buttons, which is larger than the
        /// FontHelper.Medium size used for the description, so the title stands out.
        /// </summary>
        public IconLabelLabelStack()
        {
            double fSize1 = FontHelper.Medium;
            double fSize2 = Device.GetNamedSize(NamedSize.Large, typeof(Button));


            TitleLabel = new Label
            {
                FontFamily = CustomFontFamily.Bolder,
                FontSize = fSize2,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = 0,
                TranslationY = 5
            };

            DescriptionLabel = new Label
            {
                FontFamily = CustomFontFamily.None,
                FontSize = fSize1,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = 0
            };

            // A height of 40 with AspectFit scales the image to that height while keeping its
            // proportions, so a wide image grows in width rather than being cropped.
            Icon = new ColorableImage
            {
                HeightRequest = 40,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TranslationY = 5,
            };

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Padding = 0;
            Spacing = 5;
            // TranslationY moves the rendered output down 5 units without changing the measured
            // layout. It is applied to the stack, the icon and the title, so those shifts add up
            // for the icon and the title.
            TranslationY = 5;
            // Adding the children in this order sets their vertical order, because StackLayout
            // lays them out in insertion sequence.
            Children.Add(Icon);
            Children.Add(TitleLabel);
            Children.Add(DescriptionLabel);
        }

        #endregion
    }
}
