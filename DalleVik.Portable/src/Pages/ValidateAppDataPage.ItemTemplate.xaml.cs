/*
 * Partial page class whose constructor loads its markup and which can build a template that shows
 * each list item as a left-aligned label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;

namespace DalleVik.Portable.Pages
{
    public partial class ValidateAppDataPage : PageBase
    {
        public ValidateAppDataPage()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                // The "." path binds Text to the item itself rather than to one of its properties.
                label.SetBinding(Label.TextProperty, ".");

                return label;
            });
        }
    }
}
