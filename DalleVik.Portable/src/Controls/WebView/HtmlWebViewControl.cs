using DalleVik.Portable.PageModels.Cms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.WebView
{
    /// <summary>
    /// Web view showing the HTML of its HtmlContent: an HTML content view model's Value, or a string.
    /// </summary>
    public class HtmlWebViewControl : Xamarin.Forms.WebView
    {
        public static readonly BindableProperty HtmlContentProperty =
            BindableProperty.Create(nameof(HtmlContent), typeof(object), typeof(HtmlWebViewControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((HtmlWebViewControl)bindable).Source = new HtmlWebViewSource
                {
                    Html = newValue is IHtmlContentViewModel content ? content.Value : newValue as string
                });

        public object HtmlContent
        {
            get => GetValue(HtmlContentProperty);
            set => SetValue(HtmlContentProperty, value);
        }
    }
}
