// Stand-in for XLabs.Forms controls: Xamarin.Forms controls with the extra bindable properties the app sets.
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedTextCell : TextCell
    {
        public static readonly BindableProperty ShowDisclosureProperty =
            BindableProperty.Create(nameof(ShowDisclosure), typeof(bool), typeof(ExtendedTextCell), false);

        // Holds the app's XLabs.Enums.TextCellDetailLocation value (that enum lives in the app).
        public static readonly BindableProperty DetailLocationProperty =
            BindableProperty.Create(nameof(DetailLocation), typeof(Enum), typeof(ExtendedTextCell), null);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ExtendedTextCell), -1.0);

        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ExtendedTextCell), Color.Default);

        public bool ShowDisclosure
        {
            get => (bool)GetValue(ShowDisclosureProperty);
            set => SetValue(ShowDisclosureProperty, value);
        }

        public Enum DetailLocation
        {
            get => (Enum)GetValue(DetailLocationProperty);
            set => SetValue(DetailLocationProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }
    }

    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExtendedEntry), true);

        public bool HasBorder
        {
            get => (bool)GetValue(HasBorderProperty);
            set => SetValue(HasBorderProperty, value);
        }
    }

    /// <summary>
    /// Empty in this stub, so only Picker's own members exist; the XLabs BindablePicker adds
    /// ItemsSource and SelectedItem bindable properties.
    /// </summary>
    public class BindablePicker : Picker
    {
    }

    public class ImageButton : Button
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(FileImageSource), typeof(ImageButton), null);

        public static readonly BindableProperty ImageWidthRequestProperty =
            BindableProperty.Create(nameof(ImageWidthRequest), typeof(int), typeof(ImageButton), 0);

        public static readonly BindableProperty ImageHeightRequestProperty =
            BindableProperty.Create(nameof(ImageHeightRequest), typeof(int), typeof(ImageButton), 0);

        public FileImageSource Image
        {
            get => (FileImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public int ImageWidthRequest
        {
            get => (int)GetValue(ImageWidthRequestProperty);
            set => SetValue(ImageWidthRequestProperty, value);
        }

        public int ImageHeightRequest
        {
            get => (int)GetValue(ImageHeightRequestProperty);
            set => SetValue(ImageHeightRequestProperty, value);
        }
    }
}
