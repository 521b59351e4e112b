/*
 * A Xamarin.Forms view whose layout is built from compiled XAML. It exposes one bindable boolean
 * flag, IsAvailabilityVisible, backed by a static BindableProperty.
 */
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealerWidgetControl : ContentView
    {
        /// <summary>
        /// Defaults to true, so the flag reads true until a binding or setter supplies false;
        /// bindings flow one way, from source to this view.
        /// </summary>
        public static BindableProperty IsAvailabilityVisibleProperty =
           BindableProperty.Create(
                propertyName: nameof(IsAvailabilityVisible),
                returnType: typeof(bool),
                declaringType: typeof(DealerWidgetControl),
                defaultValue: true, defaultBindingMode: BindingMode.OneWay);

        public bool IsAvailabilityVisible
        {
            get { return (bool)GetValue(IsAvailabilityVisibleProperty); }
            set
            {
                // Returning early on an unchanged value skips SetValue and the extra change
                // notification.
                if (IsAvailabilityVisible == value)
                {
                    return;
                }
                SetValue(IsAvailabilityVisibleProperty, value);
                OnPropertyChanged(nameof(IsAvailabilityVisible));
            }
        }

        public DealerWidgetControl()
        {
            // Builds the XAML-declared child elements.
            InitializeComponent();
        }
    }
}
