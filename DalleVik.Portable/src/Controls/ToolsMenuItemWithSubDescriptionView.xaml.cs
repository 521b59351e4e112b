/*
 * Code-behind for a XAML-compiled view that exposes an AppSku ride type as a bindable property,
 * which binds two-way by default.
 */
using DalleVik.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolsMenuItemWithSubDescriptionView
    {
        public static readonly BindableProperty CurrentRideTypeProperty = BindableProperty.Create("CurrentRideType", typeof(AppSku), typeof(ToolsMenuItemWithOptionsView), default(AppSku), BindingMode.TwoWay);


        public ToolsMenuItemWithSubDescriptionView()
        {
            InitializeComponent();
        }

        public AppSku CurrentRideType
        {
            get => (AppSku) GetValue(CurrentRideTypeProperty);
            set
            {
                // An equal value returns early, so neither SetValue nor the extra change
                // notification below runs.
                if (CurrentRideType == value)
                    return;

                SetValue(CurrentRideTypeProperty, value);
                // Raises PropertyChanged named after this property (the caller).
                OnPropertyChanged();
            }
        }
    }
}
