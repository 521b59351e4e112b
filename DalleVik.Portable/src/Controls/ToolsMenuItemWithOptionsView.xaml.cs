/*
 * A compiled-XAML StackLayout that exposes three bindable properties: a switch state, a command
 * and a current AppSku value. Each CLR setter returns early on an unchanged value, otherwise
 * stores it and raises a change notification.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolsMenuItemWithOptionsView : StackLayout {
        /// <summary>
        /// No default value is given, so the switch starts off (false).
        /// </summary>
        public static readonly BindableProperty SwitchOnProperty = BindableProperty.Create(
            nameof(SwitchOn),
            typeof(bool),
            typeof(ToolsMenuItemWithOptionsView));

        public bool SwitchOn {
            get => (bool)GetValue(SwitchOnProperty);
            set {
                // Bindings write through SetValue directly, so this guard and the extra
                // notification run only when code assigns the property.
                if (SwitchOn == value) {
                    return;
                }

                SetValue(SwitchOnProperty, value);
                OnPropertyChanged(nameof(SwitchOn));
            }
        }

        public static readonly BindableProperty SwitchOnCommandProperty = BindableProperty.Create(
            nameof(SwitchOnCommand),
            typeof(ICommand),
            typeof(ToolsMenuItemWithOptionsView));

        public ICommand SwitchOnCommand {
            get => (ICommand)GetValue(SwitchOnCommandProperty);
            set {
                // The static Equals handles null on either side, so clearing or first setting the
                // command needs no extra check.
                if (Equals(SwitchOnCommand, value)) {
                    return;
                }

                SetValue(SwitchOnCommandProperty, value);
                OnPropertyChanged(nameof(SwitchOnCommand));
            }
        }

        public static readonly BindableProperty CurrentRideTypeProperty = BindableProperty.Create(
            nameof(CurrentRideType),
            typeof(AppSku),
            typeof(ToolsMenuItemWithOptionsView));

        public AppSku CurrentRideType {
            get => (AppSku)GetValue(CurrentRideTypeProperty);
            set {
                if (CurrentRideType == value) {
                    return;
                }

                SetValue(CurrentRideTypeProperty, value);
                OnPropertyChanged(nameof(CurrentRideType));
            }
        }

        public ToolsMenuItemWithOptionsView() {
            // Builds the XAML-defined children.
            InitializeComponent();
        }
    }
}
