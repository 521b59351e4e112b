/*
 * Code-behind for a compiled XAML view that exposes ShowLegendCommand as a bindable property, so a
 * parent can supply the command through binding.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.MapTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapLegendTabView
    {
        /// <summary>
        /// Registered with a null default and TwoWay mode, so it stays unset until a binding or
        /// setter supplies a command.
        /// </summary>
        public static readonly BindableProperty ShowLegendCommandProperty = BindableProperty.Create(
            nameof(ShowLegendCommand), typeof(ICommand), typeof(MapLegendTabView), null, BindingMode.TwoWay);

        public ICommand ShowLegendCommand
        {
            get => (ICommand) GetValue(ShowLegendCommandProperty);
            set
            {
                // Static Equals also handles null, so assigning the current command again returns
                // before storing or notifying.
                if (Equals(ShowLegendCommand, value))
                {
                    return;
                }
                
                SetValue(ShowLegendCommandProperty, value);
                OnPropertyChanged(nameof(ShowLegendCommand));
            }
        }
        
        public MapLegendTabView()
        {
            InitializeComponent();
        }
    }
}
