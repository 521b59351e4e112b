using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class TrailSelectedImageConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty TrailProperty = BindableProperty.Create(nameof(Trail), typeof(Trail), typeof(TrailSelectedImageConverter));

        public Trail Trail
        {
            get => (Trail)GetValue(TrailProperty);
            set => SetValue(TrailProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Trail.TrailOpacityValue opacity && opacity != Trail.TrailOpacityValue.Default ? ImageSource.FromFile("IconCheckmark.png") : Trail?.Icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
