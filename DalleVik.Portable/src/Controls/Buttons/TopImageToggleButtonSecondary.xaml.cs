/*
 * Adds a bindable, two-way IsToggled flag to a top-image secondary button and reflects it as the
 * visual state "ToggledOn" or "ToggledOff".
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.Buttons
{
    public partial class TopImageToggleButtonSecondary : TopImageButtonSecondary
    {
        public TopImageToggleButtonSecondary()
        {
            InitializeComponent();
        }

        public static BindableProperty IsToggledProperty =
            BindableProperty.Create(
                "IsToggled",
                typeof(bool),
                typeof(TopImageToggleButtonSecondary),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: IsToggledChangedHandler);

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set
            {
                // Setting the current value again is skipped, so no state change or notification
                // occurs.
                if (IsToggled == value)
                {
                    return;
                }

                SetValue(IsToggledProperty, value);
                OnPropertyChanged("IsToggled");
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Applies the initial state once the button joins the visual tree. The default value
            // false never triggers the change handler.
            VisualStateManager.GoToState(this, IsToggled ? "ToggledOn" : "ToggledOff");
        }

        private static void IsToggledChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            // Runs on every change to the property, including changes made by a binding that
            // bypass the IsToggled setter.
            if ((bindable is VisualElement element) && newValue is bool isToggled)
            {
                VisualStateManager.GoToState(element, isToggled ? "ToggledOn" : "ToggledOff");
            }
        }
    }
}
