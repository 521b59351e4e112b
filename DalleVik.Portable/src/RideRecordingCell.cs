/*
 * Builds a list cell for a ride recording: a grid with an optional selection checkbox, a map
 * snapshot overlaid with a device profile badge and ride icon, name and date text, a device
 * sub-label, distance and active time and, in the ORV build, a send-to-vehicle button. The
 * constructor lays out the grid once and binds item values through paths under TModelBase, while
 * the checkbox and gesture commands come from properties of the binding context or parent page
 * model. OnBindingContextChanged then applies per-item values a path binding cannot supply: the
 * ride for the shared time converter, command parameters, the sync icon and a placeholder for a
 * current ride. The converter instance and the send-to-vehicle fields are the state these two
 * stages share.
 */
using System;
using FFImageLoading.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// T must be both a ModelBase and synchronizable, matching the constraints of the
    /// ItemListPageModelBase&lt;T&gt; passed to the constructor.
    /// </summary>
    public class RideRecordingCell<T> : ViewCell, IEnableLogger where T : ModelBase, Synchronizer2.ISynchronizable
    {
        /// <summary>
        /// Backing field for Container; the grid itself is built once in the constructor.
        /// </summary>
        private Grid gnp;

        public Grid Container
        {
            get { return gnp; }
            private set
            {
                // Skips the change notification when the same grid is assigned again.
                if (Equals(gnp, value))
                {
                    return;
                }

                gnp = value;
                OnPropertyChanged(nameof(Container));
            }
        }

        private TapGestureRecognizer sendToVehicleButtonTapGesture;
        private readonly CachedImage image;
        private Image sendToVehicleImage;
        private readonly Checkbox checkbox;
        private readonly IconDeviceProfileControl iconDeviceProfileControl;
        /// <summary>
        /// One converter instance is shared by the time label binding and OnBindingContextChanged,
        /// which sets its RideRecording for each new item, so the time text is computed for the
        /// ride currently shown.
        /// </summary>
        private readonly RideRecordingActiveLengthTimeConverter rideRecordingActiveLengthTimeConverter = new RideRecordingActiveLengthTimeConverter();

        public RideRecordingCell(ItemListPageModelBase<T> parentPageModel, bool isUsedOutsideOfListView = false, bool useBottomBorder = true)
        {
            AutomationId = "rideRecordingCell";

            // Columns are 0 checkbox (auto), 1 a one-unit divider, 2 the 117-wide snapshot and 3
            // the text (star); row 0 holds content and row 1 is a one-unit bottom border.
            Container = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(117, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.White
            };

            // ORV adds column 4 (one-unit divider) and column 5 (auto, send-to-vehicle button),
            // which are filled further down.
            if (AppConfig.AppSku == AppSku.ORV)
            {
                Container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
                Container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            }

            // Tag Checkbox
            checkbox = ModelWithLocationViewCellsSharedUI.CreateCheckBox();
            // Keeps the checkbox reachable by accessibility even though the whole cell view is
            // removed from the accessible tree further down.
            checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            // Border Line (Middle)
            var checkBoxBorderLine = ModelWithLocationViewCellsSharedUI.CreateCheckBoxBorderLine();

            // Outside a list view the checkbox and divider are created but hidden and never added
            // to the grid.
            if (isUsedOutsideOfListView)
            {
                checkbox.IsVisible = false;
                checkBoxBorderLine.IsVisible = false;
            }
            else
            {
                checkbox.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                checkbox.SetBinding(Checkbox.EnableCheckboxProperty, "IsSelected");
                // The checkbox automation id is derived from the item's Guid with the prefix
                // parameter, so UI tests can target one row.
                checkbox.SetBinding(AutomationIdProperty, new Binding("TModelBase.Guid", converter: new AutomationIdGuidConverter(), converterParameter: "checkboxRide"));

                Container.Children.Add(checkbox, 0, 0);
                checkBoxBorderLine.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                Container.Children.Add(checkBoxBorderLine, 1, 0);
            }

            // Map Image
            image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();
            // FallbackValue covers a path that cannot be resolved and TargetNullValue covers a
            // null result, so both cases show the map placeholder.
            var imageBinding = new Binding(
                    "TModelBase.Snapshots",
                    converter: new RidesTabSnapshotConverter()
                )
            {
                FallbackValue = "IconPlaceholderMap.png",
                TargetNullValue = "IconPlaceholderMap.png"
            };
            image.SetBinding(CachedImage.SourceProperty, imageBinding);
            // Several children share cell (2,0); later ones draw over the snapshot, so the order
            // image, profile badge, circle icon sets the stacking.
            Container.Children.Add(image, 2, 0);

            iconDeviceProfileControl = new IconDeviceProfileControl();
            iconDeviceProfileControl.SetBinding(IconDeviceProfileControl.DeviceIconProperty, new Binding("TModelBase.DeviceProfileIcon"));
            iconDeviceProfileControl.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TModelBase.ProfileColor"));
            iconDeviceProfileControl.SetBinding(VisualElement.IsVisibleProperty, new Binding("TModelBase.IsRecordingOrPaused"));
            // The profile badge is visible only while the ride is recording or paused.
            Container.Children.Add(iconDeviceProfileControl, 2, 0);

            // Map Image Icon
            Container.Children.Add(
                ModelWithLocationViewCellsSharedUI.CreateCircleIcon("IconTrackedRide.png", Color.White, ColorPalette.PrimaryAppColor, 20, 20, 0),
                2, 0
            );

            // Text
            Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateNameAndDateStack<T>(), 3, 0);

            // Device name
            var topMargin = 25d;
            // The device label shares column 3 with the name and date stack, so a top margin of 25
            // (30 on iOS) places it below them.
            if (Device.RuntimePlatform == Device.iOS)
            {
                topMargin = 30d;
            }

            var lblDeviceName = new Label
            {
                FontSize = FontHelper.Small,
                TextColor = ColorPalette.TextGray,
                AutomationId = "lblDeviceName",
                Margin = new Thickness(15, topMargin, 0, 0)
            };
            lblDeviceName.SetBinding(Label.TextProperty, "TModelBase.RideSubLabelText");
            lblDeviceName.SetBinding(VisualElement.IsVisibleProperty, new Binding("TModelBase.IsRecordingOrPaused"));
            // Shown only while recording or paused, like the profile badge.
            Container.Children.Add(lblDeviceName, 3, 0);

            // Distance and time
            Container.Children.Add(CreateDistanceStats(), 3, 0);
            Container.Children.Add(CreateTimeStats(), 3, 0);

            // Without a parent page model there is no sync command to bind, so the ORV button and
            // divider are left out.
            if (AppConfig.AppSku == AppSku.ORV && parentPageModel != null)
            {
                Container.Children.Add(CreateButtonBorderLine(parentPageModel), 4, 0);
                Container.Children.Add(CreateSendToVehicleButton(parentPageModel), 5, 0);
            }

            // Bottom border line. Never useful to user in the ORV app
            if (useBottomBorder)
            {
                // For SLG outside a list the border row is removed and a drop shadow frames the
                // cell instead.
                if (isUsedOutsideOfListView && AppConfig.AppSku == AppSku.SLG)
                {
                    Container.RowDefinitions.RemoveAt(1);
                    // Long press components can't be factored out as they will
                    // not work when the recording cell is in the Started Ride
                    // page for some reason. Unless the workaround in the
                    // Started Ride page which adds a tap gesture is used.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Container.Effects.Add(ModelWithLocationViewCellsSharedUI.CreateLayoutDropShadowEffect());
                        View = Container;
                    }
                    else
                    {
                        // iOS will crop out some of the drop shadow unless inside of opaque black container
                        var containerBorder = ModelWithLocationViewCellsSharedUI.CreateContainerBorderForDropShadow();
                        // The grid becomes the single child of the border container, which is then
                        // the cell's view instead of the grid.
                        containerBorder.Children.Add(Container, 0, 0);
                        containerBorder.Effects.Add(ModelWithLocationViewCellsSharedUI.CreateLayoutDropShadowEffect());
                        View = containerBorder;
                    }
                }
                else
                {
                    // The border sits in row 1 and spans every column; the count is read after the
                    // ORV columns are added, so it is 4 normally and 6 in ORV.
                    var borderLine = new BorderLine(true);
                    Container.Children.Add(borderLine, 0, 1);
                    Grid.SetColumnSpan(borderLine, Container.ColumnDefinitions.Count);
                    View = Container;
                }
            }
            else
            {
                View = Container;
            }

            // The long-press effect goes on Container, not View, so it still works when View is
            // the drop-shadow wrapper.
            if (parentPageModel != null)
            {
                var longPressEffect = new LongPressGestureEffect();
                LongPressGestureEffect.SetLongPressCommand(Container, parentPageModel.LongPressCommand);
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Only Android routes taps through the effect, and OnBindingContextChanged
                    // sets the tap parameter on Android alone to match.
                    LongPressGestureEffect.SetTapCommand(Container, parentPageModel.ItemSelectedCommand);
                }
                Container.Effects.Add(longPressEffect);
                // Removes the cell view from the accessible tree; the checkbox was explicitly kept
                // in it.
                View.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            }
        }

        /// <summary>
        /// Cells are reused by the list, so each new item must redo these per-item assignments
        /// before the base call propagates the context.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // The cast uses ModelBase, not T. Any other context returns here, after the base call
            // and before the steps below.
            var selectedItem = BindingContext as SelectableListItem<ModelBase>;
            var rideRecording = selectedItem?.TModelBase as RideRecording;
            if (selectedItem == null || rideRecording == null)
            {
                base.OnBindingContextChanged();
                return;
            }

            try
            {
                // Ride recording table cell related
                rideRecordingActiveLengthTimeConverter.RideRecording = rideRecording;

                if (AppConfig.AppSku == AppSku.ORV)
                {
                    // The tap command gets the whole list item as its parameter, while the sync
                    // icon binds to the ride itself.
                    sendToVehicleButtonTapGesture.CommandParameter = BindingContext;
                    sendToVehicleImage.BindingContext = rideRecording;
                    // IsSyncedOnBothDevices true shows the done icon and false the plain sync
                    // icon.
                    sendToVehicleImage.SetBinding(Image.SourceProperty, "IsSyncedOnBothDevices",
                              converter: new SourceToTargetTypeConverter<bool, ImageSource>(b =>
                                  b ? ImageSource.FromFile("IconSyncToVehicleDone.png") :
                                      ImageSource.FromFile("IconSyncToVehicle.png")));
                }


                // A ride whose name contains the current text is rebound with the current-ride
                // background as placeholder instead of the map placeholder.
                if (rideRecording.Name.Contains(StringResources.CurrentText))
                {
                    var imageBinding = new Binding(
                                    "TModelBase.Snapshots",
                                    converter: new RidesTabSnapshotConverter()
                               )
                    {
                        FallbackValue = "CurrentRideBackground.png",
                        TargetNullValue = "CurrentRideBackground.png"
                    };
                    image.SetBinding(CachedImage.SourceProperty, imageBinding);
                }

                // Long press (and tap on Android) pass the list item so the page model's commands
                // know which row fired.
                LongPressGestureEffect.SetLongPressCommandParameter(Container, BindingContext);
                if (Device.RuntimePlatform == Device.Android)
                {
                    LongPressGestureEffect.SetTapCommandParameter(Container, BindingContext);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as a warning and not rethrown, so the base call below still
                // runs.
                this.Log().Warn(ex, "Failed on binding context changed.");
            }

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Both labels bind ActiveLength with the same unit converter, one asking for the number
        /// only and the other for the unit only, so each can use its own font size.
        /// </summary>
        private View CreateDistanceStats()
        {
            var value = CreateValueLabel();
            value.AutomationId = "lblDistanceValue";
            value.SetBinding(Label.TextProperty,
                   "TModelBase.ActiveLength",
                   converter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.WholeNumberOnly)
            );

            var units = CreateUnitsLabel();
            units.AutomationId = "lblDistanceUnit";
            units.SetBinding(Label.TextProperty,
                   "TModelBase.ActiveLength",
                   converter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.UnitsOnly)
            );

            var stack = new StackLayout
            {
                Children = { value, units },
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 0, 0, 7),
                Spacing = 2
            };

            return stack;
        }

        /// <summary>
        /// The time text comes from the shared converter, which also has the current ride set in
        /// OnBindingContextChanged.
        /// </summary>
        private View CreateTimeStats()
        {
            var value = CreateValueLabel();
            value.AutomationId = "lblTimeValue";
            var valueBinding = new Binding(
                   "TModelBase.ActiveLengthTime",
                   converter: rideRecordingActiveLengthTimeConverter
            );
            value.SetBinding(Label.TextProperty, valueBinding);

            var stack = new StackLayout
            {
                Children = { value },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 15, 7),
                Spacing = 2
            };

            return stack;
        }

        /// <summary>
        /// The binding context is the parent page model, so CanSyncToVehicle is read from the page
        /// model, not from the row's item.
        /// </summary>
        private View CreateButtonBorderLine(object bindingContext)
        {
            var borderLine = new BorderLine(false)
            {
                AutomationId = "buttonBorderLine",
                HorizontalOptions = LayoutOptions.Start,
                BindingContext = bindingContext
            };
            borderLine.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");
            return borderLine;
        }

        private View CreateSendToVehicleButton(object bindingContext)
        {
            sendToVehicleImage = new Image { AutomationId = "imgSendToVehicle", WidthRequest = 26, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, Margin = new Thickness(6, 0) };

            // The hitbox grid takes the page model as context for its visibility; its height of
            // 117 matches the snapshot column width.
            var toReturn = new Grid { AutomationId = "grdButtonHitbox", HeightRequest = 117, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BindingContext = bindingContext };
            toReturn.Children.Add(sendToVehicleImage);
            toReturn.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");
            // The gesture's command resolves from the page model; its parameter is set per item in
            // OnBindingContextChanged.
            sendToVehicleButtonTapGesture = new TapGestureRecognizer { BindingContext = bindingContext };
            sendToVehicleButtonTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "SyncToVehicleCommand");
            toReturn.GestureRecognizers.Add(sendToVehicleButtonTapGesture);
            return toReturn;
        }

        private Label CreateValueLabel()
        {
            return new Label
            {
                FontSize = FontHelper.DeviceWidthLarge,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
        }

        private Label CreateUnitsLabel()
        {
            // The negative TranslationY lifts the smaller unit text by the device-width-dependent
            // amount, relative to the large value text beside it.
            var translateLabelBy = FontHelper.GetSizeByDeviceWidth(2, 2, 0);
            return new Label
            {
                FontSize = FontHelper.DeviceWidthSmall,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                TranslationY = -translateLabelBy,
                LineBreakMode = LineBreakMode.NoWrap
            };
        }
    }
}
