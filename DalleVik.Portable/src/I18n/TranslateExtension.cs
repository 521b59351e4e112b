using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.I18n
{
    /// <summary>
    /// {i18n:Translate Key}: the StringResources text for the key in the app's culture, or the key itself when there is none.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            return StringResources.ResourceManager.GetString(Text, AppConfig.DeviceCultureInfo) ?? Text;
        }
    }
}
