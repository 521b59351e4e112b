/*
 * Builds a list row for a waypoint. The row is a grid with an optional selection checkbox, a map
 * snapshot, the name with the distance from the user under it, and, when a page model is passed, a
 * button that runs that model's SyncToVehicleCommand. Most views bind to the row's
 * SelectableListItem through its TModelBase path. The sync button, its border line and its tap
 * gesture are given the page model as an explicit binding context instead. Whenever the row's
 * context changes, OnBindingContextChanged points the tap and long-press parameters at the new
 * item and rebinds the sync icon to the waypoint.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using System;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// T limits rows to models that are both ModelBase and synchronizable, matching the item type
    /// of the parent ItemListPageModelBase&lt;T&gt;.
    /// </summary>
    public class WaypointCell<T> : ViewCell where T : ModelBase, Synchronizer2.ISynchronizable
    {
        /// <summary>
        /// Backing field of Container. It holds the root grid that becomes the cell's View.
        /// </summary>
        private Grid god;

        /// <summary>
        /// Kept for CreateDistanceStats, which passes it to both distance converters.
        /// </summary>
        private readonly ILocationService locationService;

        private CachedImage image;

        private Checkbox checkbox;

        /// <summary>
        /// Set only by CreateSendToVehicleButton, so it stays null when no page model is passed.
        /// OnBindingContextChanged checks for that.
        /// </summary>
        private TapGestureRecognizer sendtoVehicleButtonTapGesture;

        private Image sendToVehicleImage;

        /// <summary>
        /// A null parentPageModel leaves out the sync button, its border and the long-press effect.
        /// isUsedOutsideOfListView hides the checkbox and its border line and never adds them to
        /// the grid. useBottomBorder adds a thin line under the row.
        /// </summary>
        public WaypointCell(ItemListPageModelBase<T> parentPageModel, ILocationService locationService, bool isUsedOutsideOfListView = false, bool useBottomBorder = true) : base()
        {
            this.locationService = locationService;
            AutomationId = "waypointCell";

            // Columns are 0 checkbox, 1 thin divider, 2 the 117-wide snapshot, 3 name and distance
            // taking the remaining width, 4 the divider before the button, 5 the sync button. Row
            // 1 is a 1-unit strip for the bottom border.
            Container = new Grid {
                ColumnDefinitions =
                                                        {
                                                            new ColumnDefinition { Width = GridLength.Auto },
                                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                                                            new ColumnDefinition { Width = new GridLength(117, GridUnitType.Absolute) },
                                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                                                        },

                RowDefinitions = {
                                                            new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                                                            new RowDefinition {Height = new GridLength(1, GridUnitType.Absolute)}
                                                        },
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.White
            };

            checkbox = ModelWithLocationViewCellsSharedUI.CreateCheckBox();
            checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            var checkboxBorderLine = ModelWithLocationViewCellsSharedUI.CreateCheckBoxBorderLine();

            if (isUsedOutsideOfListView){
                checkbox.IsVisible = false;
                checkboxBorderLine.IsVisible = false;
            } else {
                // Checkbox visibility and checked state follow the list item, so every row shows
                // or hides its selection column according to its item's ShowCheckboxColumn.
                checkbox.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                checkbox.SetBinding(Checkbox.EnableCheckboxProperty, nameof(SelectableListItem<T>.IsSelected));
                // The automation id is built from the model's Guid with the "checkboxWaypoint"
                // parameter, so each row's checkbox gets a distinct id.
                checkbox.SetBinding(AutomationIdProperty, new Binding(nameof(SelectableListItem<T>.TModelBase) + "." + nameof(ModelBase.Guid),
                                                                    converter: new AutomationIdGuidConverter(),
                                                                    converterParameter: "checkboxWaypoint"));
                Container.Children.Add(checkbox, 0, 0);
                checkboxBorderLine.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                Container.Children.Add(checkboxBorderLine, 1, 0);
            }

            image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();
            // FallbackValue covers a failed binding path and TargetNullValue covers a null result.
            // Both show the map placeholder icon.
            var imageBinding = new Binding(nameof(SelectableListItem<T>.TModelBase) + "." + nameof(Waypoint.Snapshots), converter: new RidesTabSnapshotConverter())
            {
                FallbackValue = "IconPlaceholderMap.png",
                TargetNullValue = "IconPlaceholderMap.png",
            };
            image.SetBinding(CachedImage.SourceProperty, imageBinding);
            Container.Children.Add(image, 2, 0);

            Container.Children.Add(CreateNameLabel(), 3, 0);

            if (parentPageModel != null)
            {
                Container.Children.Add(CreateButtonBorderLine(parentPageModel), 4, 0);
                Container.Children.Add(CreateSendToVehicleButton(parentPageModel), 5, 0);
            }

            if (useBottomBorder)
            {
                // Placed in row 1 and spanned across every column, so the line runs under the
                // whole row.
                BorderLine borderLine = new BorderLine(true);
                Container.Children.Add(borderLine, 0, 1);
                Grid.SetColumnSpan(borderLine, Container.ColumnDefinitions.Count);
            }

            // Shares column 3 with the name label. The stats layout's End vertical option keeps it
            // at the bottom of the cell, below the name.
            Container.Children.Add(CreateDistanceStats(), 3, 0);

            //Long Press
            if (parentPageModel != null)
            {
                LongPressGestureEffect longPress = new LongPressGestureEffect();
                LongPressGestureEffect.SetLongPressCommand(Container, parentPageModel.LongPressCommand);
                // On Android only, the effect also gets ItemSelectedCommand as its tap command.
                // Other platforms get just the long-press command.
                if (Device.RuntimePlatform == Device.Android)
                {
                    LongPressGestureEffect.SetTapCommand(Container, parentPageModel.ItemSelectedCommand);
                }
                Container.Effects.Add(longPress);
            }
            // Assigned last, after all children and effects are in place.
            View = Container;
        }

         protected override void OnBindingContextChanged()
        {
            // Only a SelectableListItem<ModelBase> whose model is a Waypoint gets the per-item
            // wiring below. Anything else, null included, only reaches the base call.
            var sli = (BindingContext as SelectableListItem<ModelBase>);
            if (!(sli?.TModelBase is Waypoint wp))
            {
                base.OnBindingContextChanged();
                return;
            }

            if (sendtoVehicleButtonTapGesture != null)
            {
                // The tap command and the long-press effect receive the list item itself as their
                // parameter, so the commands know which row was acted on. This runs again each
                // time the cell gets a new item.
                sendtoVehicleButtonTapGesture.CommandParameter = BindingContext;
            }
            LongPressGestureEffect.SetLongPressCommandParameter(Container, BindingContext);
            if (Device.RuntimePlatform == Device.Android)
            {
                LongPressGestureEffect.SetTapCommandParameter(Container, BindingContext);
            }

            if (sendToVehicleImage != null)
            {
                // The image's own context is the waypoint rather than the page model it would
                // inherit from the button grid, so the IsSyncedOnBothDevices path resolves. The
                // converter picks the done icon for true and the plain sync icon for false.
                sendToVehicleImage.BindingContext = wp;
                sendToVehicleImage.SetBinding(Image.SourceProperty, nameof(Waypoint.IsSyncedOnBothDevices),
                                                converter: new SourceToTargetTypeConverter<bool, ImageSource>(b => b ? ImageSource.FromFile("IconSyncToVehicleDone.png") : ImageSource.FromFile("IconSyncToVehicle.png")));
            }
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// The setter ignores an equal grid and otherwise raises PropertyChanged for Container.
        /// </summary>
        public Grid Container
        {
            get { return god; }
            set
            {
                if (Equals(god, value))
                {
                    return;
                }
                god = value; OnPropertyChanged();
            }
        }

        private View CreateNameLabel()
        {
            var nameLabel = new ExtendedLabel()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 10, 0, 0)
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(SelectableListItem<T>.TModelBase) + "." + nameof(ModelBase.Name));
            nameLabel.SetBinding(AutomationIdProperty, new Binding(nameof(SelectableListItem<T>.TModelBase) + "." + nameof(ModelBase.Guid),
                                                                    converter: new AutomationIdGuidConverter(),
                                                                    converterParameter: "lblWaypointName"));
            return nameLabel;
        }
        /// <summary>
        /// The explicit binding context is the page model, so CanSyncToVehicle is read from it and
        /// not from the list item.
        /// </summary>
        private View CreateButtonBorderLine(object bindingContext)
        {
            var lineBorder = new BorderLine(false)
            {
                HorizontalOptions = LayoutOptions.Start,
                BindingContext = bindingContext
            };
            lineBorder.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");
            return lineBorder;
        }

        /// <summary>
        /// The icon source is left unset here. OnBindingContextChanged binds it once a waypoint
        /// arrives.
        /// </summary>
        private View CreateSendToVehicleButton(object bindingContext)
        {
            //send to vehicle
            sendToVehicleImage = new Image
            {
                WidthRequest = 26,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(6, 0)
            };

            //container
            var sendToVehicleButton = new Grid()
            {
                HeightRequest = 117,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = bindingContext
            };

            sendToVehicleButton.Children.Add(sendToVehicleImage);
            sendToVehicleButton.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");

            //tap gesture
            sendtoVehicleButtonTapGesture = new TapGestureRecognizer
            {
                BindingContext = bindingContext
            };

            // The command comes from the page model's SyncToVehicleCommand. Its parameter is set
            // later in OnBindingContextChanged.
            sendtoVehicleButtonTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "SyncToVehicleCommand");
            sendToVehicleButton.GestureRecognizers.Add(sendtoVehicleButtonTapGesture);

            return sendToVehicleButton;
        }

        /// <summary>
        /// Both labels bind the same GeoCoordinate through a DistanceToUserConverter. The
        /// UserUnitsConverter parameter makes one show only the whole number and the other only the
        /// unit, so they can use different font sizes.
        /// </summary>
        private StackLayout CreateDistanceStats()
        {
            var dictanceValue = CreateValueLabel();
            dictanceValue.AutomationId = "lblDistanceValue";
            dictanceValue.SetBinding(Label.TextProperty,
                                        new Binding(
                                            path: nameof(SelectableListItem<Waypoint>.TModelBase) + "." + nameof(Waypoint.GeoCoordinate),
                                            converter: new DistanceToUserConverter(locationService),
                                            converterParameter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.WholeNumberOnly)));
            var distanceUnit = CreateUnitsLabel();
            distanceUnit.AutomationId = "lblDistanceUnit";
            distanceUnit.SetBinding(Label.TextProperty,
                                        new Binding(
                                            path: nameof(SelectableListItem<Waypoint>.TModelBase) + "." + nameof(Waypoint.GeoCoordinate),
                                            converter: new DistanceToUserConverter(locationService),
                                            converterParameter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.UnitsOnly)));

            var distanceStats = new StackLayout();
            distanceStats.Children.Add(dictanceValue);
            distanceStats.Children.Add(distanceUnit);
            distanceStats.VerticalOptions = LayoutOptions.End;
            distanceStats.HorizontalOptions = LayoutOptions.Start;
            distanceStats.Orientation = StackOrientation.Horizontal;
            distanceStats.Margin = new Thickness(15, 0, 15, 7);
            distanceStats.Spacing = 2;

            return distanceStats;
        }

        private Label CreateValueLabel()
        {
            var label = new Label()
            {
                FontSize = FontHelper.DeviceWidthLarge,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
            };

            return label;
        }

        private Label CreateUnitsLabel()
        {
            // The same base size 2 is passed for all three arguments. The result moves the small
            // unit label up by that amount through TranslationY.
            double size = 2;
            var dynamic = FontHelper.GetSizeByDeviceWidth(size, size, size);
            var label = new Label()
            {
                FontSize = FontHelper.DeviceWidthSmall,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                TranslationY = -dynamic,
            };

            return label;
        }
    }
}
