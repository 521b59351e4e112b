using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class TrailsByAppSkuConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty SelectedAppSkuProperty = BindableProperty.Create(nameof(SelectedAppSku), typeof(AppSku), typeof(TrailsByAppSkuConverter), AppSku.ORV);

        public AppSku SelectedAppSku
        {
            get => (AppSku)GetValue(SelectedAppSkuProperty);
            set => SetValue(SelectedAppSkuProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable<Trail>)?.Where(t => t.AppSku == SelectedAppSku).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
