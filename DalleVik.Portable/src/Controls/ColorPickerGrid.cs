/*
 * Shows one color swatch per value from EntityColorExtensions.GetColors and holds the chosen
 * EntityColor in a two-way bindable Color property. Every swatch receives the picker's TapCommand.
 * A tap sets Color, which raises ColorChanged and marks as selected only the swatch whose color
 * matches. Swatches go five per row, or ten per row on a phone in landscape, decided once when
 * they are created.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Extensions;
using Console = System.Console;

namespace DalleVik.Portable.Controls
{
    public class ColorPickerGrid : Grid
    {
        /// <summary>
        /// The callback writes the new value back through the setter, where Equals already matches
        /// and returns early, then refreshes the checkmarks. So a value arriving through a binding
        /// updates the swatches but does not raise ColorChanged; only a direct setter call does.
        /// </summary>
        public static BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(EntityColor?), typeof(ColorPickerGrid), null, BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) => {
            ((ColorPickerGrid)bindable).Color = (EntityColor?)newValue;
            ((ColorPickerGrid)bindable).UpdateColorSwatchIsSelected();
        });

        public EventHandler<EntityColor> ColorChanged;

        public ColorPickerGrid()
        {
            // The gray background shows through the one-unit padding and spacing, drawing divider
            // lines between and around the swatches.
            Padding = new Thickness(1, 1, 0, 1);
            BackgroundColor = ColorPalette.GrayDividerLine;
            RowSpacing = 1;
            ColumnSpacing = 1;
            // Five equal star columns and one defined row; further rows come only from the row
            // index passed to Children.Add.
            RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
            };
            ColumnDefinitions = new ColumnDefinitionCollection{
                new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
            };

            CreateColorSwatches();
        }

        public EntityColor? Color {
            get { return (EntityColor?)GetValue(ColorProperty); }
            set
            {
                if (Equals(Color, value))
                {
                    return;
                }

                SetValue(ColorProperty, value);
                ColorChanged?.Invoke(this, Color.Value);
                OnPropertyChanged(nameof(TapCommand));
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// The getter builds a new CommandEx on each access; each swatch keeps the instance it got
        /// at creation. The parameter is the swatch's color, cast to EntityColor?.
        /// </summary>
        public CommandEx TapCommand =>
            new CommandEx(color => {
                Color = (EntityColor?)color;
                UpdateColorSwatchIsSelected();
            }, nameof(TapCommand));

        /// <summary>
        /// Position comes from the index. In portrait, i = 7 gives column 2, row 1; on a landscape
        /// phone, i = 7 gives column 7, row 0.
        /// </summary>
        void CreateColorSwatches()
        {
            var colors = EntityColorExtensions.GetColors().ToArray();

            var col = 0;
            var row = 0;

            for (var i = 0; i < colors.Length; i++)
            {
                var colorswatch = new ColorSwatch
                {
                    Color = colors[i],
                    TapCommand = TapCommand
                };

                if (!IsLandscapeAndPhone())
                {
                    col = i % 5;
                    row = i / 5;
                }
                else
                {
                    col = i % 10;
                    row = i / 10;
                }

                Children.Add(colorswatch, col, row);

            }
        }

        /// <summary>
        /// Any exception from the device APIs is written to the console and treated as false, which
        /// selects the five-column layout.
        /// </summary>
        private Boolean IsLandscapeAndPhone()
        {
            Boolean toReturn = false;
            try
            {
                toReturn = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && DeviceInfo.Idiom == DeviceIdiom.Phone;
                
            } catch (Exception e)
            {
                Console.WriteLine($"ERROR: {e}");
            }
            return toReturn;
        }

        /// <summary>
        /// Rebuilds the swatches if the grid is empty. The loop casts every child to ColorSwatch,
        /// so no other child type may be added.
        /// </summary>
        void UpdateColorSwatchIsSelected()
        {
            if (Children.Count == 0)
            {
                CreateColorSwatches();
            }

            foreach (ColorSwatch swatch in Children)
            {
                swatch.IsSelected = swatch.Color == Color;
            }
        }

    }
}
