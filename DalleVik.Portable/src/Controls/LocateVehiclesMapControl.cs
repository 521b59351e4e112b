/*
 * Builds the list of per-vehicle view models that this map view shows, by merging three bindable
 * inputs: vehicles, ride recordings and group-ride devices. Setting any of the three properties
 * moves the collection-changed subscription to the new value and rebuilds the list. Later change
 * notifications from an observable input rebuild it again. Each rebuild is handed to BeginInvoke
 * on the helper resolved in the constructor, and that callback clears and refills VehicleList in
 * place. A separate ArrowBottomMargin property drives the computed ArrowBoxViewMargin thickness.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Polaris.ConnectedVehicle.Contracts;
using DalleVik.Portable.Connected;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Vehicle = DalleVik.Portable.Models.Vehicle;

namespace DalleVik.Portable.Controls
{
    public partial class LocateVehiclesMapControl : ContentView
    {
        /// <summary>
        /// Fallback margins for the arrow; the bottom one is used whenever ArrowBottomMargin is
        /// zero or negative.
        /// </summary>
        protected const double ArrowLeftMarginDefault = 5.0;
        protected const double ArrowBottomMarginDefault = 5.0;

        /// <summary>
        /// Declared as INotifyCollectionChanged, but the rebuild only reads recordings when the
        /// value is also an IList&lt;RideRecording&gt;. Any other value gives no recording to any
        /// vehicle.
        /// </summary>
        public static BindableProperty RideRecordingCollectionProperty = BindableProperty.Create(
            nameof(RideRecordingCollection), typeof(INotifyCollectionChanged), typeof(LocateVehiclesMapControl),
            propertyChanged: (bindable, oldValue, newValue) => (bindable as LocateVehiclesMapControl)?.DependentCollection_ChangedHandler(newValue, oldValue));

        public INotifyCollectionChanged RideRecordingCollection
        {
            get => (INotifyCollectionChanged)GetValue(RideRecordingCollectionProperty);
            set
            {
                // Assigning the same instance again stops here, so no duplicate notification is
                // raised. Real changes reach DependentCollection_ChangedHandler through the
                // bindable property callback.
                if (Equals(RideRecordingCollection, value))
                {
                    return;
                }
                SetValue(RideRecordingCollectionProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// All three collection properties share one change handler. A value that also implements
        /// INotifyCollectionChanged gets live updates; a plain enumerable is only read when some
        /// rebuild runs.
        /// </summary>
        public static BindableProperty GroupRideDevicesProperty = BindableProperty.Create(
            nameof(GroupRideDevices), typeof(IEnumerable<GroupRideDeviceWithProfile>), typeof(LocateVehiclesMapControl),
            propertyChanged: (bindable, oldValue, newValue) => (bindable as LocateVehiclesMapControl)?.DependentCollection_ChangedHandler(newValue, oldValue));

        public IEnumerable<GroupRideDeviceWithProfile> GroupRideDevices
        {
            get => (IEnumerable<GroupRideDeviceWithProfile>)GetValue(GroupRideDevicesProperty);
            set
            {
                if (Equals(GroupRideDevices, value))
                {
                    return;
                }
                SetValue(GroupRideDevicesProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty VehicleCollectionProperty = BindableProperty.Create(
            nameof(VehicleCollection), typeof(IEnumerable<Vehicle>), typeof(LocateVehiclesMapControl),
            propertyChanged: (bindable, oldValue, newValue) => (bindable as LocateVehiclesMapControl)?.DependentCollection_ChangedHandler(newValue, oldValue));

        public IEnumerable<Vehicle> VehicleCollection
        {
            get => (IEnumerable<Vehicle>)GetValue(VehicleCollectionProperty);
            set
            {
                if (Equals(VehicleCollection, value))
                {
                    return;
                }
                SetValue(VehicleCollectionProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The 0.0 default maps to ArrowBottomMarginDefault in ArrowBottomMarginChangedHandler. The
        /// callback does not run for the default value, so the field initializer of
        /// _ArrowBoxViewMargin supplies the starting margin.
        /// </summary>
        public static BindableProperty ArrowBottomMarginProperty = BindableProperty.Create(
            nameof(ArrowBottomMargin), typeof(double), typeof(LocateVehiclesMapControl), 0.0,
            propertyChanged: (bindable, oldValue, newValue) => (bindable as LocateVehiclesMapControl)?.ArrowBottomMarginChangedHandler((double)newValue));

        public double ArrowBottomMargin
        {
            get => (double)GetValue(ArrowBottomMarginProperty);
            set
            {
                if (ArrowBottomMargin == value)
                {
                    return;
                }
                SetValue(ArrowBottomMarginProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty VehicleTappedCommandProperty = BindableProperty.Create(
            nameof(VehicleTappedCommand), typeof(ICommand), typeof(LocateVehiclesMapControl));

        public ICommand VehicleTappedCommand
        {
            get => (ICommand)GetValue(VehicleTappedCommandProperty);
            set
            {
                if (Equals(VehicleTappedCommand, value))
                {
                    return;
                }
                SetValue(VehicleTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Refilled in place on each rebuild, so bindings to this same instance see the Clear and
        /// Add notifications. Replacing the instance through the setter raises PropertyChanged
        /// instead.
        /// </summary>
        private ObservableCollection<ConnectedVehicleViewModel> _VehicleList =
            new ObservableCollection<ConnectedVehicleViewModel>();

        public ObservableCollection<ConnectedVehicleViewModel> VehicleList
        {
            get => _VehicleList;
            set
            {
                if (Equals(VehicleList, value))
                {
                    return;
                }
                _VehicleList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at the same thickness that ArrowBottomMarginChangedHandler gives for a zero
        /// margin: (5, 0, 0, 5).
        /// </summary>
        private Thickness _ArrowBoxViewMargin = new Thickness(ArrowLeftMarginDefault, 0, 0, ArrowBottomMarginDefault);

        public Thickness ArrowBoxViewMargin
        {
            get => _ArrowBoxViewMargin;
            protected set
            {
                if (_ArrowBoxViewMargin == value)
                {
                    return;
                }
                _ArrowBoxViewMargin = value;
                OnPropertyChanged();
            }
        }

        protected IThreadInvocationHelper uiThreadInvocation;

        public LocateVehiclesMapControl()
        {
            // The control is its own binding context, so bindings in the XAML loaded by
            // InitializeComponent resolve against these properties.
            BindingContext = this;

            InitializeComponent();

            // PopulateConnectedVehicleViewModels calls this helper, so it must be set before any
            // collection property changes.
            uiThreadInvocation = AppIoC.Resolve<IThreadInvocationHelper>();
        }

        protected void DependentCollection_ChangedHandler(object newValue, object oldValue)
        {
            // The subscription follows the current value, so a replaced collection no longer
            // triggers rebuilds. The rebuild below runs even when neither value is observable.
            if (newValue != null && newValue is INotifyCollectionChanged incc)
            {
                incc.CollectionChanged += DependentCollection_CollectionChangedHandler;
            }

            if (oldValue != null && oldValue is INotifyCollectionChanged inccOld)
            {
                inccOld.CollectionChanged -= DependentCollection_CollectionChangedHandler;
            }

            PopulateConnectedVehicleViewModels();
        }

        /// <summary>
        /// Change details are ignored: any add, remove or reset causes a full rebuild.
        /// </summary>
        protected void DependentCollection_CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            PopulateConnectedVehicleViewModels();
        }

        protected void ArrowBottomMarginChangedHandler(double newValue)
        {
            // Example: a value of 12 gives Thickness(5, 0, 0, 12), while 0 or -3 falls back to
            // Thickness(5, 0, 0, 5).
            if (newValue > 0)
            {
                ArrowBoxViewMargin = new Thickness(ArrowLeftMarginDefault, 0, 0, newValue);
            }
            else
            {
                ArrowBoxViewMargin = new Thickness(ArrowLeftMarginDefault, 0, 0, ArrowBottomMarginDefault);
            }
        }

        protected void PopulateConnectedVehicleViewModels()
        {
            uiThreadInvocation.BeginInvoke(() =>
            {
                // The cast gives null when the collection is not an IList<RideRecording>. Then
                // currentRideRecording is null for every vehicle.
                var rrList = RideRecordingCollection as IList<RideRecording>;

                // With no vehicles it returns before Clear, so the previously built list stays as
                // it was.
                if (VehicleCollection == null || !VehicleCollection.Any())
                {
                    return;
                }

                VehicleList.Clear();
                // Sorting by Name keeps the order the same across rebuilds no matter how the
                // source is ordered.
                foreach (var connectedVehicle in VehicleCollection.OrderBy(a => a.Name))
                {
                    // Only ConnectedRideRecording items count, and the first one whose Vin matches
                    // is used. It is null when none match.
                    var currentRideRecording =
                        rrList?.OfType<ConnectedRideRecording>()
                            .FirstOrDefault(a => a.Vin == connectedVehicle.Vin);
                    // A device matches when its DeviceId equals the vehicle's Vin. The result is
                    // null when nothing matches or GroupRideDevices is null.
                    var deviceWithProfile =
                        GroupRideDevices?.FirstOrDefault(d =>
                            d.Device.DeviceId == connectedVehicle.Vin);
                    var cvvm = new ConnectedVehicleViewModel(connectedVehicle, currentRideRecording, deviceWithProfile);
                    VehicleList.Add(cvvm);
                }
            });
        }
    }
}
