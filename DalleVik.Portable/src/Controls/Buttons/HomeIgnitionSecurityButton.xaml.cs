/*
 * A Xamarin.Forms content view, laid out by its compiled XAML, that exposes three boolean states
 * (IsOn, IsPending, IsLoading) plus a command and its parameter as bindable properties, so a page
 * can bind to them and the XAML can render from them. Each property defaults to two-way binding,
 * so changes made inside the view flow back to the bound source. The CLR wrappers skip assignments
 * equal to the current value; otherwise they store the value through SetValue and raise a change
 * notification under the wrapper's name.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeIgnitionSecurityButton : ContentView
    {
        /// <summary>
        /// With a default of false, an unbound button starts off, and two-way mode writes a value
        /// set on the view back to the bound view-model property.
        /// </summary>
        public static BindableProperty IsOnProperty = BindableProperty.Create(
            propertyName: nameof(IsOn),
            returnType: typeof(bool),
            declaringType: typeof(HomeIgnitionSecurityButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set
            {
                // Bindings write through SetValue directly, so this equality guard only filters
                // assignments made in code through the wrapper.
                if (IsOn == value)
                    return;
                SetValue(IsOnProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsPendingProperty = BindableProperty.Create(
            propertyName: nameof(IsPending),
            returnType: typeof(bool),
            declaringType: typeof(HomeIgnitionSecurityButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public bool IsPending
        {
            get => (bool)GetValue(IsPendingProperty);
            set
            {
                if (IsPending == value)
                    return;
                SetValue(IsPendingProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsLoadingProperty = BindableProperty.Create(
            propertyName: nameof(IsLoading),
            returnType: typeof(bool),
            declaringType: typeof(HomeIgnitionSecurityButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set
            {
                if (IsLoading == value)
                    return;
                SetValue(IsLoadingProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The null default leaves the button with no command until one is bound or set.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: nameof(Command),
            returnType: typeof(ICommand),
            declaringType: typeof(HomeIgnitionSecurityButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                // object.Equals handles null on either side and compares by reference unless the
                // command type overrides Equals.
                if (object.Equals(Command, value))
                    return;
                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty CommandParameterProperty = BindableProperty.Create(
            propertyName: nameof(CommandParameter),
            returnType: typeof(object),
            declaringType: typeof(HomeIgnitionSecurityButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (object.Equals(CommandParameter, value))
                    return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public HomeIgnitionSecurityButton()
        {
            // Loads the compiled XAML layout, so the visual children declared there exist only
            // after this call.
            InitializeComponent();
        }
    }
}
