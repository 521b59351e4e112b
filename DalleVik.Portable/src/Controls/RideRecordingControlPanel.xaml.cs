/*
 * Shows a live ride recording as a Xamarin.Forms panel: distance, duration and device name, plus
 * pause, unpause, stop/save and ride-details commands. The panel is its own BindingContext, so
 * assigning RecordingStateService makes RecordingServiceChangedHandler bind several bindable
 * properties to paths under that service and its SelectedCurrentRide. When those properties
 * change, their handlers rebuild the two-span FormattedString displays, toggle pause availability,
 * swap the stop/save icon and choose a corner radius. Computed display values are plain properties
 * that raise PropertyChanged, so bindings against the panel refresh, and DeviceWidth lowers the
 * details font size on narrow screens.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;

using Splat;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideRecordingControlPanel : ContentView, IEnableLogger
    {
        /// <summary>
        /// Backing field for DeviceWidth, which also adjusts RideDetailsFontSize when it changes.
        /// </summary>
        protected double deviceWidth;
        protected double isDistanceFractionalParameter = 99.99;
        protected DistanceToBoolConverter distanceToBoolConverter = new DistanceToBoolConverter();
        /// <summary>
        /// Both distance converters share units and the "F1" format but differ in display mode;
        /// DistanceValueChangedHandler uses the whole-number one for the bold span and this one for
        /// the plain span after it.
        /// </summary>
        protected UserUnitsConverter userUnitsFractionalNumberOnlyConverter = new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.FractionalNumberOnly);
        protected UserUnitsConverter userUnitsWholeNumberConverter = new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.WholeNumberOnly);
        /// <summary>
        /// Passed as the converter parameter in DurationValueChangedHandler; the converter's bool
        /// result picks between the split hh:mm plus :ss layout and the single converted string.
        /// </summary>
        protected double isDurationLessThanHourParameter = 1;
        protected TimeSpanTotalHoursToBoolConverter timeSpanTotalHoursToBoolConverter = new TimeSpanTotalHoursToBoolConverter();
        protected TimeSpanToTotalHrsMinStringConverter timeSpanToTotalHrsMinStringConverter = new TimeSpanToTotalHrsMinStringConverter();
        /// <summary>
        /// Xamarin.Forms CornerRadius takes topLeft, topRight, bottomLeft, bottomRight, so this
        /// rounds only the top two corners and the next one rounds all but bottom-right.
        /// </summary>
        protected CornerRadius availableConnectedVehiclesCornerRadius = new CornerRadius(10, 10, 0, 0);
        protected CornerRadius connectedVehicleRecordingCornerRadius = new CornerRadius(10, 10, 10, 0);

        /// <summary>
        /// The callback forwards the new service to RecordingServiceChangedHandler. XAML and
        /// bindings call SetValue directly and skip the CLR setter below, so this callback, not the
        /// setter, is what reliably reacts to a new service.
        /// </summary>
        public static BindableProperty RecordingStateServiceProperty = BindableProperty.Create("RecordingStateService", typeof(IRideRecordingStateService), typeof(RideRecordingControlPanel), propertyChanged: (bindable, oldValue, newValue) => (bindable as RideRecordingControlPanel)?.RecordingServiceChangedHandler(newValue as IRideRecordingStateService));
        public IRideRecordingStateService RecordingStateService
        {
            get => (IRideRecordingStateService)GetValue(RecordingStateServiceProperty);
            set
            {
                // The equality guard only short-circuits assignments made through this CLR
                // property.
                if (object.Equals(RecordingStateService, value))
                    return;

                SetValue(RecordingStateServiceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to false; each change recomputes RideDetailsCornerRadius through
        /// AreConnectedVehiclesAvailableChangedHandler.
        /// </summary>
        public static BindableProperty AreConnectedVehiclesAvailableProperty = BindableProperty.Create("AreConnectedVehiclesAvailable", typeof(bool), typeof(RideRecordingControlPanel), false, propertyChanged: (bindable, oldValue, newValue) => (bindable as RideRecordingControlPanel)?.AreConnectedVehiclesAvailableChangedHandler((bool)newValue));
        public bool AreConnectedVehiclesAvailable
        {
            get => (bool)GetValue(AreConnectedVehiclesAvailableProperty);
            set
            {
                if (AreConnectedVehiclesAvailable == value)
                    return;

                SetValue(AreConnectedVehiclesAvailableProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable: null means no active recording device, which takes the non-vehicle branch of
        /// the handler (pause enabled, stop icon).
        /// </summary>
        public static BindableProperty ActiveRecordingDeviceTypeProperty = BindableProperty.Create("ActiveRecordingDeviceType", typeof(DeviceType?), typeof(RideRecordingControlPanel), null, propertyChanged: (bindable, oldValue, newValue) => (bindable as RideRecordingControlPanel)?.ActiveRecordingDeviceTypeChangedHandler((DeviceType?)newValue));
        public DeviceType? ActiveRecordingDeviceType
        {
            get => (DeviceType?)GetValue(ActiveRecordingDeviceTypeProperty);
            set
            {
                // Static object.Equals on the boxed nullable values, so two nulls compare equal
                // and a null never throws.
                if (DeviceType.Equals(ActiveRecordingDeviceType, value))
                    return;

                SetValue(ActiveRecordingDeviceTypeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Two-way by default, so a value pushed here can flow back to the bound source; no change
        /// handler runs for it.
        /// </summary>
        public static BindableProperty DeviceNameProperty = BindableProperty.Create(nameof(DeviceName), typeof(string), typeof(RideRecordingControlPanel), StringResources.ThisPhoneText, BindingMode.TwoWay);
        public string DeviceName
        {
            get => (string)GetValue(DeviceNameProperty);
            set
            {
                if (string.Equals(DeviceName, value))
                    return;

                SetValue(DeviceNameProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Property-changed callbacks do not run for the default value, so DistanceValueDisplay
        /// keeps its "0.0" initial text until the first real change.
        /// </summary>
        public static BindableProperty DistanceValueProperty = BindableProperty.Create(nameof(DistanceValue), typeof(Distance), typeof(RideRecordingControlPanel), new Distance(), propertyChanged: (bindable, oldValue, newValue) => (bindable as RideRecordingControlPanel)?.DistanceValueChangedHandler((Distance)newValue));
        public Distance DistanceValue
        {
            get => (Distance)GetValue(DistanceValueProperty);
            set
            {
                if (DistanceValue == value)
                    return;

                SetValue(DistanceValueProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The "?" placeholder shows until the binding to UserPreferredUnits supplies a value.
        /// </summary>
        public static BindableProperty DistanceUnitsProperty = BindableProperty.Create(nameof(DistanceUnits), typeof(string), typeof(RideRecordingControlPanel), "?");
        public string DistanceUnits
        {
            get => (string)GetValue(DistanceUnitsProperty);
            set
            {
                if (string.Equals(DistanceUnits, value))
                    return;

                SetValue(DistanceUnitsProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every change rebuilds DurationValueDisplay through DurationValueChangedHandler.
        /// </summary>
        public static BindableProperty DurationValueProperty = BindableProperty.Create(nameof(DurationValue), typeof(TimeSpan), typeof(RideRecordingControlPanel), null, propertyChanged: (bindable, oldValue, newValue) => (bindable as RideRecordingControlPanel)?.DurationValueChangedHandler((TimeSpan)newValue));
        public TimeSpan DurationValue
        {
            get => (TimeSpan)GetValue(DurationValueProperty);
            set
            {
                if (TimeSpan.Equals(DurationValue, value))
                    return;

                SetValue(DurationValueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default is computed once, when the static field is initialized, with ToLower using
        /// the culture current at that moment.
        /// </summary>
        public static BindableProperty DurationDescriptionProperty = BindableProperty.Create(nameof(DurationDescription), typeof(string), typeof(RideRecordingControlPanel), StringResources.RideRecordingControlPanelTime.ToLower());
        public string DurationDescription
        {
            get => (string)GetValue(DurationDescriptionProperty);
            set
            {
                if (string.Equals(DurationDescription, value))
                    return;

                SetValue(DurationDescriptionProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at TitleText; DeviceWidth may lower it to BodyText or Micro.
        /// </summary>
        public static BindableProperty RideDetailsFontSizeProperty = BindableProperty.Create(nameof(RideDetailsFontSize), typeof(double), typeof(RideRecordingControlPanel), FontHelper.TitleText);
        public double RideDetailsFontSize
        {
            get => (double)GetValue(RideDetailsFontSizeProperty);
            set
            {
                if (RideDetailsFontSize == value)
                    return;

                SetValue(RideDetailsFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Commands have no default and no change handler; whatever the binding source supplies is
        /// exposed as is.
        /// </summary>
        public static BindableProperty PauseCommandProperty = BindableProperty.Create(nameof(PauseCommand), typeof(CommandEx), typeof(RideRecordingControlPanel));
        public CommandEx PauseCommand
        {
            get => (CommandEx)GetValue(PauseCommandProperty);
            set
            {
                if (object.Equals(PauseCommand, value))
                    return;

                SetValue(PauseCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Static defaults are created once per type, so every panel starts with the same
        /// ImageSource instance for each icon.
        /// </summary>
        public static BindableProperty PauseCommandImageSourceProperty = BindableProperty.Create(nameof(PauseCommandImageSource), typeof(ImageSource), typeof(RideRecordingControlPanel), ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordPause.png"));
        public ImageSource PauseCommandImageSource
        {
            get => (ImageSource)GetValue(PauseCommandImageSourceProperty);
            set
            {
                if (object.Equals(PauseCommandImageSource, value))
                    return;

                SetValue(PauseCommandImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty StopSaveCommandProperty = BindableProperty.Create(nameof(StopSaveCommand), typeof(CommandEx), typeof(RideRecordingControlPanel));
        public CommandEx StopSaveCommand
        {
            get => (CommandEx)GetValue(StopSaveCommandProperty);
            set
            {
                if (object.Equals(StopSaveCommand, value))
                    return;

                SetValue(StopSaveCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ActiveRecordingDeviceTypeChangedHandler replaces this icon with the save or stop
        /// resource depending on the device type.
        /// </summary>
        public static BindableProperty StopSaveCommandImageSourceProperty = BindableProperty.Create(nameof(StopSaveCommandImageSource), typeof(ImageSource), typeof(RideRecordingControlPanel), ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordStop.png"));
        public ImageSource StopSaveCommandImageSource
        {
            get => (ImageSource)GetValue(StopSaveCommandImageSourceProperty);
            set
            {
                if (object.Equals(StopSaveCommandImageSource, value))
                    return;

                SetValue(StopSaveCommandImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty UnpauseCommandProperty = BindableProperty.Create(nameof(UnpauseCommand), typeof(CommandEx), typeof(RideRecordingControlPanel));
        public CommandEx UnpauseCommand
        {
            get => (CommandEx)GetValue(UnpauseCommandProperty);
            set
            {
                if (object.Equals(UnpauseCommand, value))
                    return;

                SetValue(UnpauseCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty UnpauseCommandImageSourceProperty = BindableProperty.Create(nameof(UnpauseCommandImageSource), typeof(ImageSource), typeof(RideRecordingControlPanel), ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordUnpause.png"));
        public ImageSource UnpauseCommandImageSource
        {
            get => (ImageSource)GetValue(UnpauseCommandImageSourceProperty);
            set
            {
                if (object.Equals(UnpauseCommandImageSource, value))
                    return;

                SetValue(UnpauseCommandImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty ShowRideDetailsCommandProperty = BindableProperty.Create(nameof(ShowRideDetailsCommand), typeof(CommandEx), typeof(RideRecordingControlPanel));
        public CommandEx ShowRideDetailsCommand
        {
            get => (CommandEx)GetValue(ShowRideDetailsCommandProperty);
            set
            {
                if (object.Equals(ShowRideDetailsCommand, value))
                    return;

                SetValue(ShowRideDetailsCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain CLR property, not bindable, so it has to be assigned directly rather than bound.
        /// </summary>
        public double DeviceWidth
        {
            get => deviceWidth;
            set
            {
                if (deviceWidth == value)
                    return;

                deviceWidth = value;
                OnPropertyChanged();

                // Breakpoints: a width of 360 gives Micro and 390 gives BodyText. At 414 or more
                // nothing is set, so once narrowed and then widened the font keeps the smaller
                // size instead of returning to TitleText.
                var isLessThanMicroBreakpoint = deviceWidth < 375;
                var isMicroToSmallPhoneWidth = deviceWidth >= 375 && deviceWidth < 414;

                if (isLessThanMicroBreakpoint)
                    RideDetailsFontSize = FontHelper.Micro;
                else if (isMicroToSmallPhoneWidth)
                    RideDetailsFontSize = FontHelper.BodyText;
            }
        }


        /// <summary>
        /// Only this setter changes the value; nothing else in this class reads or writes it.
        /// </summary>
        protected bool areGPSVehiclesAvailable = false;
        public bool AreGPSVehiclesAvailable
        {
            get => areGPSVehiclesAvailable;
            set
            {
                if (areGPSVehiclesAvailable == value)
                    return;

                areGPSVehiclesAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The string literal converts implicitly to a FormattedString. The setter is protected, so
        /// only this class and subclasses replace the display.
        /// </summary>
        protected FormattedString distanceValueDisplay = "0.0";
        public FormattedString DistanceValueDisplay
        {
            get => distanceValueDisplay;
            protected set
            {
                // The handlers build a new FormattedString on every change, so this check rarely
                // blocks a notification.
                if (object.Equals(distanceValueDisplay, value))
                    return;

                distanceValueDisplay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Placeholder text shown until DurationValueChangedHandler first runs.
        /// </summary>
        protected FormattedString durationValueDisplay = ".?";
        public FormattedString DurationValueDisplay
        {
            get => durationValueDisplay;
            protected set
            {
                if (object.Equals(durationValueDisplay, value))
                    return;

                durationValueDisplay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False only while a vehicle is the active recording device, as set in
        /// ActiveRecordingDeviceTypeChangedHandler.
        /// </summary>
        bool isPauseEnabled = true;
        public bool IsPauseEnabled
        {
            get => isPauseEnabled;
            protected set
            {
                if (isPauseEnabled == value)
                    return;

                isPauseEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 0 converts implicitly to a uniform zero radius, giving square corners.
        /// </summary>
        CornerRadius rideDetailsCornerRadius = 0;
        public CornerRadius RideDetailsCornerRadius
        {
            get => rideDetailsCornerRadius;
            protected set
            {
                if (rideDetailsCornerRadius == value)
                    return;

                rideDetailsCornerRadius = value;
                OnPropertyChanged();
            }
        }

        public RideRecordingControlPanel()
        {
            // Set before InitializeComponent so XAML bindings and the SetBinding paths below
            // resolve against this panel. Because it is set explicitly, a parent's BindingContext
            // is not inherited.
            BindingContext = this;

            InitializeComponent();

            // The named XAML elements exist only after InitializeComponent, so their backgrounds
            // can be changed only from here on.
            stackDistance.BackgroundColor = ColorPalette.Transparent;
            stackDuration.BackgroundColor = ColorPalette.Transparent;
        }

        /// <summary>
        /// The parameter is not read. Each binding is a string path rooted at this panel, so it
        /// follows the current RecordingStateService and its nested SelectedCurrentRide through
        /// their PropertyChanged events. Calling the method again replaces the bindings on the same
        /// target properties.
        /// </summary>
        protected void RecordingServiceChangedHandler(IRideRecordingStateService recordingService)
        {
            // The panel's own visibility depends on whether the service reports an active
            // recording device type.
            this.SetBinding(IsVisibleProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.ActiveRecordingDeviceType), converter: new NotNullToBoolConverter());

            this.SetBinding(ActiveRecordingDeviceTypeProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.ActiveRecordingDeviceType));
            this.SetBinding(AreConnectedVehiclesAvailableProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.AreConnectedVehiclesAvailable));
            this.SetBinding(DistanceValueProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.SelectedCurrentRide) + "." + nameof(RecordingStateService.SelectedCurrentRide.ActiveLength));
            this.SetBinding(DistanceUnitsProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.UserPreferredUnits));
            this.SetBinding(DurationValueProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.SelectedCurrentRide) + "." + nameof(RecordingStateService.SelectedCurrentRide.ActiveLengthTime));
            // The final path segment takes its name from ConnectedRideRecording, but at runtime it
            // is resolved by name on whatever object SelectedCurrentRide holds.
            this.SetBinding(DeviceNameProperty, nameof(RecordingStateService) + "." + nameof(RecordingStateService.SelectedCurrentRide) + "." + nameof(ConnectedRideRecording.VehicleName));
        }

        /// <summary>
        /// This mirrors the radius choice in ActiveRecordingDeviceTypeChangedHandler, so the radius
        /// is right whichever of the two properties changes last. Example: vehicles become
        /// available while recording on a vehicle gives 10,10,10,0, while recording otherwise gives
        /// 10,10,0,0, and no vehicles gives 0.
        /// </summary>
        protected void AreConnectedVehiclesAvailableChangedHandler(bool areConnectedVehiclesAvailable)
        {
            if (!areConnectedVehiclesAvailable)
                RideDetailsCornerRadius = 0;
            else if (ActiveRecordingDeviceType == DeviceType.Vehicle)
                RideDetailsCornerRadius = connectedVehicleRecordingCornerRadius;
            else
                RideDetailsCornerRadius = availableConnectedVehiclesCornerRadius;
        }

        /// <summary>
        /// For a vehicle, pause is disabled, the stop icon becomes save and the vehicle radius
        /// applies. A null or any other device type restores pause, the stop icon and the
        /// availability-based radius.
        /// </summary>
        protected void ActiveRecordingDeviceTypeChangedHandler(DeviceType? deviceType)
        {
            if (deviceType == DeviceType.Vehicle)
            {
                IsPauseEnabled = false;
                StopSaveCommandImageSource = ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordSave.png");
                RideDetailsCornerRadius = connectedVehicleRecordingCornerRadius;
            }
            else
            {
                IsPauseEnabled = true;
                StopSaveCommandImageSource = ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordStop.png");

                if (AreConnectedVehiclesAvailable)
                    RideDetailsCornerRadius = availableConnectedVehiclesCornerRadius;
                else
                    RideDetailsCornerRadius = 0;
            }
        }

        /// <summary>
        /// Splits the converted distance into a bold whole-number span and a plain fractional span.
        /// Example: if the whole-number text came back as ".5", it moves to the fractional slot and
        /// the whole number becomes "0", showing a bold "0" followed by ".5". An empty fractional
        /// text leaves only the bold span.
        /// </summary>
        protected void DistanceValueChangedHandler(Distance newDistanceValue)
        {
            var formattedString = new FormattedString();

            try
            {
                // A converter result that is not a string fails this cast, and a null result fails
                // StartsWith; both land in the catch block.
                var wholeNumber = (string)userUnitsWholeNumberConverter.Convert(newDistanceValue, null, null, null);
                var fractionalNumber = (string)userUnitsFractionalNumberOnlyConverter.Convert(newDistanceValue, null, null, null);

                if (wholeNumber.StartsWith('.'))
                {
                    fractionalNumber = wholeNumber;
                    wholeNumber = "0";
                }

                if (string.IsNullOrEmpty(fractionalNumber))
                    formattedString.Spans.Add(new Span { Text = wholeNumber, FontAttributes = FontAttributes.Bold, FontSize = FontHelper.TitleText });
                else
                {
                    formattedString.Spans.Add(new Span { Text = wholeNumber, FontAttributes = FontAttributes.Bold, FontSize = FontHelper.TitleText });
                    formattedString.Spans.Add(new Span { Text = fractionalNumber, FontSize = FontHelper.TitleText });
                }
            }
            catch (Exception e)
            {
                // Splat's Log() extension, available through IEnableLogger. On any failure the
                // display falls back to a bold "0" and a plain ".0".
                this.Log().Error(e, "Error constructing DistanceValueDisplay property.");
                formattedString.Spans.Add(new Span { Text = "0", FontAttributes = FontAttributes.Bold, FontSize = FontHelper.TitleText });
                formattedString.Spans.Add(new Span { Text = ".0", FontSize = FontHelper.TitleText });
            }

            DistanceValueDisplay = formattedString;
        }

        /// <summary>
        /// Builds the duration display from the converter's bool result. There is no try/catch
        /// here, so an exception from a converter or a cast reaches the property-changed caller.
        /// </summary>
        protected void DurationValueChangedHandler(TimeSpan newDurationValue)
        {
            var formattedString = new FormattedString();
            var isDurationLessThanHour = (bool)timeSpanTotalHoursToBoolConverter.Convert(newDurationValue, null, isDurationLessThanHourParameter, null);

            if (isDurationLessThanHour)
            {
                // The "hh" specifier formats only the hours component from 00 to 23, so whole days
                // are not shown in this branch.
                var durationText = newDurationValue.ToString(@"hh\:mm");

                // Drops only the first character. Example: 0:42:07 formats as "00:42", which
                // becomes "0:42" in bold followed by ":07" in plain text.
                if (durationText.StartsWith("00"))
                    durationText = durationText.Substring(1, durationText.Length - 1);

                formattedString.Spans.Add(new Span { Text = durationText, FontAttributes = FontAttributes.Bold, FontSize = FontHelper.TitleText });
                formattedString.Spans.Add(new Span { Text = newDurationValue.ToString(@"\:ss"), FontSize = FontHelper.TitleText });
            }
            else
                formattedString.Spans.Add(new Span { Text = (string)timeSpanToTotalHrsMinStringConverter.Convert(newDurationValue, null, null, null), FontAttributes = FontAttributes.Bold, FontSize = FontHelper.TitleText });

            // Replacing the whole FormattedString, rather than editing its spans, is what raises
            // the PropertyChanged notification.
            DurationValueDisplay = formattedString;
        }
    }
}
