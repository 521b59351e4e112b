/*
 * Loads the XAML layout, then sets the background colour from whether the editor element is
 * visible: white while it is shown, light gray while it is hidden.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeofenceDetailsView : StackLayout
    {
        public GeofenceDetailsView()
        {
            InitializeComponent();

            // The source is the editor element rather than the BindingContext.
            SetBinding(BackgroundColorProperty, new Binding("IsVisible", converter: new SourceToTargetTypeConverter<bool, Color>(isVisible =>
            {
                return isVisible ? ColorPalette.White : ColorPalette.LightGray;
            }), source: editor));
        }
    }
}
