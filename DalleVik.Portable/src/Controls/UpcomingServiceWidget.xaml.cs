/*
 * Shows an upcoming service interval either as a plain label or as a picker, depending on Mode. In
 * Picker mode, tapping the dropdown lists the names from Services in an action sheet, and the
 * chosen item becomes CurrentService. A change to CurrentService or SelectedService runs
 * HandleCurrentServiceChanged. That method copies CurrentService into SelectedService and raises
 * OnCurrentServiceChanged with the item's position in Services. In Label mode both the dropdown
 * tap and the change handling return without doing anything.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using  DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Pages;
using Splat;

namespace  DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingServiceWidget : ContentView, IEnableLogger
    {
        bool showDebugInfo = false;

        public delegate void CurrentServiceChangedHandler(object sender, SelectedItemChangedEventArgs e);

        public event CurrentServiceChangedHandler OnCurrentServiceChanged;

        /// <summary>
        /// Defaults to Label, so the widget ignores taps and service changes until a consumer sets
        /// Picker.
        /// </summary>
        public static BindableProperty ModeProperty =
                BindableProperty.Create(nameof(Mode), typeof(UpcomingServiceWidgetMode), typeof(UpcomingServiceWidget),
                    defaultValue: UpcomingServiceWidgetMode.Label);

        public UpcomingServiceWidgetMode Mode
        {
            get { return (UpcomingServiceWidgetMode)GetValue(ModeProperty); }
            set
            {
                // Returning early means no change notification is raised for an unchanged value.
                // Bindings write through SetValue directly and skip this check.
                if (Mode == value)
                    return;

                SetValue(ModeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The callback runs for setter calls and binding updates alike, so bound changes also
        /// reach HandleCurrentServiceChanged.
        /// </summary>
        public static BindableProperty CurrentServiceProperty =
                BindableProperty.Create(nameof(CurrentService), typeof(IServiceIntervalItemViewModel), typeof(UpcomingServiceWidget),
                    propertyChanged: (bindable, _, __) => ((UpcomingServiceWidget)bindable).HandleCurrentServiceChanged());

        public IServiceIntervalItemViewModel CurrentService
        {
            get { return (IServiceIntervalItemViewModel)GetValue(CurrentServiceProperty); }
            set
            {
                if (object.Equals(CurrentService, value))
                    return;

                SetValue(CurrentServiceProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty ServicesProperty =
                BindableProperty.Create(nameof(Services), typeof(IEnumerable<IServiceIntervalItemViewModel>), typeof(UpcomingServiceWidget));

        public IEnumerable<IServiceIntervalItemViewModel> Services
        {
            get { return (IEnumerable<IServiceIntervalItemViewModel>)GetValue(ServicesProperty); }
            set
            {
                if (object.Equals(Services, value))
                    return;

                SetValue(ServicesProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shares the CurrentService handler, so in Picker mode a new SelectedService is pulled
        /// back to the value of CurrentService.
        /// </summary>
        public static BindableProperty SelectedServiceProperty =
                BindableProperty.Create(nameof(SelectedService), typeof(IServiceIntervalItemViewModel), typeof(UpcomingServiceWidget),
                    propertyChanged: (bindable, _, __) => ((UpcomingServiceWidget)bindable).HandleCurrentServiceChanged());

        public static BindableProperty IsChevronVisibleProperty =
                BindableProperty.Create(nameof(IsChevronVisible), typeof(bool), typeof(UpcomingServiceWidget), defaultValue: true);

        public bool IsChevronVisible
        {
            get { return (bool)GetValue(IsChevronVisibleProperty); }
            set
            {
                if (IsChevronVisible == value)
                    return;

                SetValue(IsChevronVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsProgressVisibleProperty =
                BindableProperty.Create(nameof(IsProgressVisible), typeof(bool), typeof(UpcomingServiceWidget), defaultValue: false);

        public bool IsProgressVisible
        {
            get { return (bool)(GetValue(IsProgressVisibleProperty)); }
            set
            {
                if (IsProgressVisible == value)
                    return;

                SetValue(IsProgressVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty OdometerLabelProperty = BindableProperty.Create(nameof(OdometerLabel), typeof(string), typeof(UpcomingServiceWidget), null);

        public string OdometerLabel
        {
            get { return (string)GetValue(OdometerLabelProperty); }
            set
            {
                // Compared ordinally, so labels differing only in case still count as a change.
                if (string.Equals(OdometerLabel, value, StringComparison.Ordinal))
                    return;

                SetValue(OdometerLabelProperty, value);
                OnPropertyChanged();
            }
        }

        public IServiceIntervalItemViewModel SelectedService
        {
            get { return (IServiceIntervalItemViewModel)GetValue(SelectedServiceProperty); }
            set
            {
                if (object.Equals(SelectedService, value))
                    return;

                SetValue(SelectedServiceProperty, value);
                OnPropertyChanged();
            }
        }

        public UpcomingServiceWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only in Picker mode does this sync SelectedService to CurrentService and notify
        /// subscribers.
        /// </summary>
        void HandleCurrentServiceChanged()
        {
            if (Mode != UpcomingServiceWidgetMode.Picker)
            {
                return;
            }

            // Stays -1 when Services is null or does not contain the item. For example, with
            // Services [A, B, C] and CurrentService B, the index is 1.
            var selectedIndex = -1;
            if (Services != null)
            {
                selectedIndex = Services.IndexOf(CurrentService);
            }
            var eventArgs = new SelectedItemChangedEventArgs(CurrentService, selectedIndex);
            // Setting SelectedService re-enters this method through its property-changed callback.
            // On that second pass the values already match, so the setter returns early.
            SelectedService = (IServiceIntervalItemViewModel)eventArgs.SelectedItem;

            OnCurrentServiceChanged?.Invoke(this, eventArgs);
        }

        async void DropdownClicked(object sender, EventArgs e)
        {
            // The null-conditional comparison treats a null Services the same as an empty one.
            if (Services?.Any() != true || Mode != UpcomingServiceWidgetMode.Picker)
            {
                return;
            }

            try
            {
                var serviceNames = Services.Select(x => x.Name).ToArray();
                // The action sheet yields the text of the tapped button, or the cancel text.
                var response = await DisplayActionSheet(StringResources.ServiceIntervalDropdownTitle, StringResources.CancelText, serviceNames);
                if (response == StringResources.CancelText)
                {
                    return;
                }

                // Matching is by display name, so when names are duplicated the first such service
                // wins.
                var service = Services.FirstOrDefault(s => s.Name == response);
                if (service == null)
                {
                    return;
                }

                // IndexOf from Xamarin.Forms.Internals returns -1 when the item is absent.
                var index = Services.IndexOf(service);
                if (index < 0)
                {
                    return;
                }

                // Assigning here triggers the property-changed callback, which updates
                // SelectedService and raises OnCurrentServiceChanged.
                CurrentService = service;
            }
            catch (Exception ex)
            {
                // Because the method is async void, an exception that is not caught here would not
                // reach the caller, so it is logged instead.
                this.Log().Error(ex, message: "UpcomingServiceWidget DropdownClicked");
            }
        }

        /// <summary>
        /// Returns the cancel text when no drawer detail page can host the sheet, and the caller
        /// treats that the same as the user cancelling.
        /// </summary>
        async Task<string> DisplayActionSheet(string title, string cancel, params string[] buttons)
        {
            if (!(App.Current?.MainPage is MainDrawerPage page))
                return cancel;

            if (!(page.Detail is Page detailPage))
                return cancel;

            // Passing null for the destruction argument shows the sheet with no destructive
            // button.
            return await detailPage.DisplayActionSheet(title, cancel, null, buttons);
        }

        static object CoerceProgressValue(BindableObject bindable, object value) => ((double)value).Clamp(0, 1);
    }
}
