/*
 * A Grid-based control whose two not-verified icons, defined in its XAML, show or hide with a
 * bindable pending flag, alongside a two-way toggled flag with no side effects of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingStateSkuSwitch : Grid
    {
        public static readonly BindableProperty IsPendingProperty = BindableProperty.Create(
            "IsPending", typeof(bool), typeof(PendingStateSkuSwitch), null, BindingMode.OneWay,
            null, (BindableObject bindable, object oldValue, object newValue) =>
            {
                // This callback runs whenever the stored value changes through SetValue, whether
                // from a binding or from the wrapper setter.
                PendingStateSkuSwitch control = (PendingStateSkuSwitch)bindable;
                // Both icons follow the same flag, so true shows the background and foreground
                // icons together.
                control.BackgroundNotVerifiedIcon.IsVisible = (bool)newValue;
                control.NotVerifiedIcon.IsVisible = (bool)newValue;
            });

        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(
            "IsToggled", typeof(bool), typeof(PendingStateSkuSwitch), null, BindingMode.TwoWay);

        public bool IsPending
        {
            get { return (bool)GetValue(IsPendingProperty); }
            set
            {
                // An unchanged value returns early, skipping SetValue and the extra notification.
                if (IsPending == value)
                    return;
                SetValue(IsPendingProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set
            {
                if (IsToggled == value)
                    return;
                SetValue(IsToggledProperty, value);
                OnPropertyChanged();
            }
        }

        public PendingStateSkuSwitch()
        {
            // Builds the XAML tree, creating the named icons that the IsPending callback reaches.
            InitializeComponent();
        }
    }
}
