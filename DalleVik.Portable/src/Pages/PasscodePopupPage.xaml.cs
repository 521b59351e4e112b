/*
 * Popup page that puts keyboard focus on its PIN entry shortly after it appears and keeps the
 * entry's real focus in step with the IsPinEntryFocused bindable property. OnAppearing waits, then
 * sets the property on the main thread, and the property-changed callback calls Focus or Unfocus
 * on pinEntry and writes back whether focus was gained.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasscodePopupPage : RGPopupPageBase
    {
        private readonly IThreadInvocationHelper threadHelper;

        public static BindableProperty IsPinEntryFocusedProperty = BindableProperty.Create(
                "IsPinEntryFocused", typeof(bool), typeof(PasscodePopupPage), default(bool), BindingMode.OneWay,
                propertyChanged: (bindable, _, __) => { (((PasscodePopupPage)bindable)).IsPinEntryFocusedChanged(); });

        /// <summary>
        /// Changes to this property also run the focus sync, which reapplies the current
        /// IsPinEntryFocused state.
        /// </summary>
        public static BindableProperty IsPinCompletedProperty = BindableProperty.Create(
                "IsPinCompleted", typeof(bool), typeof(PasscodePopupPage), default(bool), BindingMode.OneWay,
                propertyChanged: (bindable, _, __) => { (((PasscodePopupPage)bindable)).IsPinEntryFocusedChanged(); });
        
        public event System.EventHandler PageAppearing;
        
        public bool IsPinEntryFocused
        {
            get
            {
                return (bool)GetValue(IsPinEntryFocusedProperty);
            }
            set
            {
                // The equality guard ends the write-back loop: when Focus succeeds and stores true
                // again, the setter returns without raising any further change.
                if (IsPinEntryFocused == value)
                {
                    return;
                }

                SetValue(IsPinEntryFocusedProperty, value);
                OnPropertyChanged(nameof(IsPinEntryFocused));
            }
        }

        public bool IsPinCompleted
        {
            get
            {
                return (bool)GetValue(IsPinCompletedProperty);
            }
            set
            {
                if (IsPinCompleted == value)
                {
                    return;
                }

                SetValue(IsPinCompletedProperty, value);
                OnPropertyChanged(nameof(IsPinCompleted));
            }
        }

        public PasscodePopupPage()
        {
            InitializeComponent();
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Focus is requested 200 ms after the base appearing logic runs, then marshalled to
            // the main thread because it drives a UI control.
            await Task.Delay(200);
            await threadHelper.InvokeOnMainThreadAsync(() => IsPinEntryFocused = true);
        }

        private void IsPinEntryFocusedChanged()
        {
            if (IsPinEntryFocused) 
            {
                // Stores the Focus result, so a refused focus or a null pinEntry flips the
                // property to false, which re-enters this method and calls Unfocus.
                IsPinEntryFocused = pinEntry?.Focus() ?? false;
            }
            else
            {
                pinEntry?.Unfocus();
            }
        }
    }
}
