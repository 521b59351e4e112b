/*
 * Builds a list cell that shows a title on the left and a small checkmark image on the right, laid
 * out in a one-row, two-column grid created in the constructor. Three bindable properties carry
 * the data in, and static change callbacks copy each new value onto a child view: the text and the
 * style id go onto the title label, and the selected flag sets the image's visibility. The
 * callbacks reach the label through TitleLabel, which the constructor fills before any binding can
 * run.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class CheckmarkCell : ViewCell
    {
        /// <summary>
        /// Kept as a field so the selected-flag callback can show or hide the image.
        /// </summary>
        Image checkmarkImage;
        Label titleLabel;

        public CheckmarkCell()
        {
            // checkmark image
            checkmarkImage = new Image()
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.CheckmarkBlack.png"),
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
            };
            
            // title
            TitleLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FontHelper.Medium
            };

            // The star column gives the title whatever width is left after the auto column, which
            // sizes to the 20-unit image, so a long title is cut at its tail instead of pushing
            // the checkmark out of view.
            Grid grid = new Grid()
            {
                Padding = new Thickness(10, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            grid.Children.Add(TitleLabel, 0, 0);
            grid.Children.Add(checkmarkImage, 1, 0);

            View = grid;
        }

        /// <summary>
        /// Registered under the name "Text", so bindings and styles must use that name even though
        /// the accessor is called CellTitleProperty.
        /// </summary>
        static BindableProperty cellTitleProperty = BindableProperty.Create("Text", typeof(string), typeof(CheckmarkCell), string.Empty, BindingMode.OneWay, null, CellTitlePropertyChanged);

        /// <summary>
        /// Defaults to true, and a default value raises no change callback, so the image keeps its
        /// initial visible state until false is set or bound.
        /// </summary>
        static BindableProperty isSelectedProperty = BindableProperty.Create("IsSelected", typeof(bool), typeof(CheckmarkCell), true, BindingMode.TwoWay, null, IsSelectedPropertyChanged);

        static BindableProperty styleIdProperty = BindableProperty.Create("StyleId", typeof(string), typeof(CheckmarkCell), string.Empty, BindingMode.OneWay, null, StyleIdPropertyChanged);


        public static BindableProperty CellTitleProperty
        {
            get { return cellTitleProperty; }
        }


        public static BindableProperty IsSelectedProperty
        {
            get { return isSelectedProperty; }
        }

        public static BindableProperty StyleIdProperty
        {
            get { return styleIdProperty; }
        }


        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {

                bool oldValue = IsSelected;
                if (oldValue == value)
                {
                    return;
                }

                SetValue(IsSelectedProperty, value);
                OnPropertyChanged(nameof(IsSelected));
            }
        }


        public Label TitleLabel
        {
            get
            {
                return titleLabel;
            }
            set
            {
                var oldValue = titleLabel;
                if (object.Equals(oldValue, value))
                {
                    return;
                }
                titleLabel = value;
                OnPropertyChanged(nameof(TitleLabel));
            }
        }


        static void CellTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (CheckmarkCell)bindable;
            cell.TitleLabel.Text = (string)newValue;
        }

        static void IsSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (CheckmarkCell)bindable;
            // When this callback runs, the stored value already equals newValue, so the IsSelected
            // setter returns at its equality check and the callback does not recurse.
            cell.IsSelected = (bool)newValue;
            cell.checkmarkImage.IsVisible = (bool)newValue;
        }
        static void StyleIdPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (CheckmarkCell)bindable;
            // Forwards the style id to the title label rather than keeping it on the cell.
            cell.TitleLabel.StyleId = (string)newValue;
        }
    }
}
