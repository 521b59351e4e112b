/*
 * Makes the corner radius track half of the button's own HeightRequest, so a HeightRequest of 40
 * gives a radius of 20 and fully rounded ends.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    public partial class RoundButtonPrimary
    {
        public RoundButtonPrimary()
        {
            InitializeComponent();
            SetBinding(Button.CornerRadiusProperty, new Binding(
                HeightRequestProperty.PropertyName, BindingMode.Default,
                new SourceToTargetTypeConverter<double, double>(h => h / 2), source: this));
        }
    }
}
