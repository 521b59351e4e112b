/*
 * A single selectable color cell. Its background is Color passed through EntityColorConverter, a
 * checkmark image shows while IsSelected is true, and a transparent button on top runs TapCommand
 * with Color as its parameter. The swatch is its own binding context, so these bindings track its
 * plain properties through their property-changed notifications.
 */
using Xamarin.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Controls
{
    public class ColorSwatch : Grid
    {

        /// <summary>
        /// Plain backing fields rather than bindable properties; the bindings on this swatch update
        /// only because each setter raises OnPropertyChanged.
        /// </summary>
        EntityColor? color;
        public EntityColor? Color {
            get {
                return color;
            }
            set {
                if (Equals(Color, value))
                {
                    return;
                }
                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        bool isSelected;
        public bool IsSelected {
            get {
                return isSelected;
            }
            set {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        CommandEx tapCommand;
        public CommandEx TapCommand {
            get {
                return tapCommand;
            }
            set {
                if (Equals(tapCommand, value))
                {
                    return;
                }
                tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        public ColorSwatch()
        {
            // The checkmark is bound to this swatch explicitly, and its 23-unit size is centred in
            // the cell.
            var checkMarkImage = new Image
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.ColorSwatchCheckmark.png"),
                WidthRequest = 23,
                HeightRequest = 23,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BindingContext = this
            };
            checkMarkImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            // Added after the checkmark in the same cell, so the transparent button sits on top
            // and receives the taps.
            var tapButton = new Button
            {
                BorderColor = ColorPalette.Transparent,
                BackgroundColor = ColorPalette.Transparent
            };
            tapButton.SetBinding(Button.CommandProperty, "TapCommand");
            tapButton.SetBinding(Button.CommandParameterProperty, "Color");

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
                };
            ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                };
            // Setting the context to itself keeps a parent's context from flowing into the swatch,
            // so the paths below always name the swatch's own properties.
            BindingContext = this;

            this.SetBinding(Grid.BackgroundColorProperty, "Color", BindingMode.Default, new EntityColorConverter(), null);

            Children.Add(checkMarkImage, 0, 0);
            Children.Add(tapButton, 0, 0);
        }
    }
}
