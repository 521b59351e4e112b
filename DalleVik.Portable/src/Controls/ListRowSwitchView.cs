/*
 * A list row that places a switch at its trailing edge and keeps it in sync with the two-way
 * IsToggled bindable property. User toggles flow from the switch's Toggled event into the
 * property. Property changes flow back to the switch through the property-changed callback, so a
 * change on either side updates the other.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ListRowSwitchView : ListRowViewBase
    {
        private Switch switchControl;

        public static BindableProperty IsToggledProperty => isToggledProperty;

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set
            {
                if (IsToggled == value)
                {
                    return;
                }
                SetValue(IsToggledProperty, value);
                OnPropertyChanged();
            }
        }

        public ListRowSwitchView() : this(null) { }

        public ListRowSwitchView(string title) : base(title) { }

        protected override void LayoutView()
        {
            base.LayoutView();

            switchControl = new SkuSwitch()
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            // SetValue is used so the new state reaches the bound source through the two-way
            // binding.
            switchControl.Toggled += (sender, e) => SetValue(IsToggledProperty, e.Value);
            SetContent(switchControl);
        }

        protected override void SetIsEnabled(bool isEnabled)
        {
            // The switch's enabled state mirrors the row's, so the user cannot toggle the switch
            // on a disabled row.
            base.SetIsEnabled(isEnabled);
            if (isEnabled)
            {
                switchControl.IsEnabled = true;
            }
            else
            {
                switchControl.IsEnabled = false;
            }
        }

        /// <summary>
        /// The callback dereferences switchControl, which exists only after LayoutView has run; the
        /// default value is false.
        /// </summary>
        static BindableProperty isToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ListRowSwitchView), default(bool), BindingMode.TwoWay,
                                              propertyChanged: (bindable, oldValue, newValue) =>
                                              {
                                                  ((ListRowSwitchView)bindable).switchControl.IsToggled = (bool)newValue;
                                              });
    }
}
