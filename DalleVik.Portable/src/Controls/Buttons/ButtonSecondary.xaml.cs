/*
 * Builds on the primary button setup and loads its own XAML after the base constructor. It then
 * binds the border color to IsEnabled again, which replaces any border color its XAML set.
 */
using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonSecondary : ButtonPrimary
    {
        public ButtonSecondary()
        {
            InitializeComponent();
            SetBinding(BorderColorProperty, new Xamarin.Forms.Binding(nameof(IsEnabled), Xamarin.Forms.BindingMode.Default, new SourceToTargetTypeConverter<bool, Xamarin.Forms.Color>(enabled => enabled ? ColorPalette.PrimaryAppColor : ColorPalette.ButtonDisabled), source: this));
        }
    }
}
