/*
 * An Image with two bindable properties. ColorableImageSource, when changed, copies its
 * ImageSource into Source; TintColor defaults to transparent and is only stored by this class. On
 * iOS, or when the new source is null, Source is left unchanged.
 */
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ColorableImage : Image
    {
        /// <summary>
        /// The callback writes the value back through the setter, which returns early because it
        /// already matches, and then applies the image source.
        /// </summary>
        public static readonly BindableProperty ColorableImageSourceProperty = BindableProperty.Create(
            nameof(ColorableImageSource),
            typeof(ColorableImageSource),
            typeof(ColorableImage),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((ColorableImage)bindable).ColorableImageSource = (ColorableImageSource)newValue;
                ((ColorableImage)bindable).SetImageSource();
            },
            propertyChanging: null);

        /// <summary>
        /// The change callback only assigns the value back; nothing in this class reads TintColor
        /// to alter the image.
        /// </summary>
        public static BindableProperty TintColorProperty = BindableProperty.Create(
            nameof(TintColor),
            typeof(Color),
            typeof(ColorableImage),
            Color.Transparent,
            BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) => ((ColorableImage)bindable).TintColor = (Color)newValue,
            propertyChanging: null);

        public ColorableImage() { }

        public ColorableImageSource ColorableImageSource
        {
            get
            {
                return (ColorableImageSource)GetValue(ColorableImageSourceProperty);
            }
            set
            {
                if (Equals(ColorableImageSource, value))
                {
                    return;
                }

                SetValue(ColorableImageSourceProperty, value);
                OnPropertyChanged(nameof(ColorableImageSource));
            }
        }

        public Color TintColor
        {
            get
            {
                return (Color)GetValue(TintColorProperty);
            }
            set
            {
                if (TintColor == value)
                {
                    return;
                }

                SetValue(TintColorProperty, value);
                OnPropertyChanged(nameof(TintColor));
            }
        }

        void SetImageSource()
        {
            // A null ColorableImageSource leaves the previous Source in place rather than clearing
            // it, and on iOS the source is never copied here.
            if (ColorableImageSource == null || Device.RuntimePlatform == Device.iOS)
            {
                return;
            }

            Source = ColorableImageSource.ImageSource;
        }

    }
}
