/*
 * A Xamarin.Forms view that exposes one bindable boolean, IsSyncing, for XAML or view models to
 * bind in either direction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncStatusBarView : ContentView
    {
        /// <summary>
        /// Registered under the name "IsSyncing", with a default of false, and two-way, so changes
        /// made inside the view flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsSyncingToVehicleProperty = BindableProperty.Create("IsSyncing", typeof(bool), typeof(SyncStatusBarView), false, BindingMode.TwoWay);
        

        public bool IsSyncing
        {
            get => (bool)GetValue(IsSyncingToVehicleProperty);
            set
            {
                // Skips the write when the value is unchanged. Bindings write through the
                // BindableProperty rather than this setter.
                if (IsSyncing != value)
                {
                    SetValue(IsSyncingToVehicleProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public SyncStatusBarView() => this.InitializeComponent();
    }
}
