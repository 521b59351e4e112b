/*
 * Ties the corner radius to half the laid-out Height, so 36 gives 18; while Height is zero or
 * negative, before layout, the converter returns -1 instead.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    public partial class RoundButtonSecondary
    {
        public RoundButtonSecondary()
        {
            InitializeComponent();
            SetBinding(Button.CornerRadiusProperty, new Binding(
                HeightProperty.PropertyName, BindingMode.Default,
                new SourceToTargetTypeConverter<double, double>(h => h > 0 ? h / 2 : -1), source: this));
        }
    }
}
