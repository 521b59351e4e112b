/*
 * Builds one list row for a planned ride as a Xamarin.Forms ViewCell. The constructor lays out a
 * seven-column, two-row grid holding an optional checkbox, a route snapshot with an icon on top,
 * the name, distance, optional time and elevation stats, and a sync-to-vehicle button. Most views
 * bind to paths under "TModelBase" on the row's binding context, but the sync button and its
 * border line bind to the parent page model. OnBindingContextChanged then passes the current row
 * item to the long-press, tap and sync commands as their parameter and rebinds the sync icon to
 * the ride. It updates only the fields the constructor actually created.
 */
using System;
using FFImageLoading.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class PlannedRideCell : ViewCell
    {
        Grid container;
        /// <summary>
        /// Root grid of the row, also used as the cell's View; the private setter raises a change
        /// notification only when the new grid differs from the current one.
        /// </summary>
        public Grid Container
        {
            get => container;
            private set
            {
                if (Equals(container, value)) return;
                container = value;
                OnPropertyChanged();
            }
        }

        #region Other Private Fields

      
        CachedImage image;
        Checkbox checkbox;
        TapGestureRecognizer sendToVehicleButtonTapGesture;
        Image sendToVehicleImage;
        /// <summary>
        /// Taken from the parent page model; stays null when no page model is given, which also
        /// turns off the time stats and the command parameters set in OnBindingContextChanged.
        /// </summary>
        IFeatureService featureService;

        #endregion

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DalleVik.Portable.PlannedRideCell"/> class.
        /// </summary>
        /// <param name="parentPageModel">Parent page model.</param>
        /// <param name="isUsedOutsideOfListView">Indicates if this cell is used outside of a list view.</param>
        /// <param name="useBottomBorder">Indicates if to use the bottom border, true by default.</param>
        public PlannedRideCell(ItemListPageModelBase<PlannedRide> parentPageModel, bool isUsedOutsideOfListView = false, bool useBottomBorder = true)
        {
            // A null page model leaves featureService null, so the feature check below falls to
            // the branch without time stats.
            if (parentPageModel != null)
            {
                featureService = parentPageModel.FeatureService;
            }

            AutomationId = "plannedRideCell";
            // Columns are 0 checkbox, 1 one-unit border, 2 a 117-unit image, 3 text taking the
            // remaining width, 4 stats, 5 one-unit border, 6 sync button. Row 0 holds the content
            // and row 1, one unit high, is kept for the bottom border.
            Container = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto}, // Margin for checkbox
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Absolute)}, // 1px width for border line
                    new ColumnDefinition {Width = new GridLength(117, GridUnitType.Absolute)}, // Image
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}, // Text container
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Absolute)},
                    // 1px width for border line
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)}
                    // Sync Button
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Absolute)}
                },

                ColumnSpacing = 0,
                RowSpacing=0,
                BackgroundColor = ColorPalette.White,

            };

            checkbox = ModelWithLocationViewCellsSharedUI.CreateCheckBox();
            checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            var checkboxBorder = ModelWithLocationViewCellsSharedUI.CreateCheckBoxBorderLine();

            // Outside a list there is no selection, so the checkbox and its border are hidden and
            // never added to the grid, leaving the Auto-sized column 0 empty.
            if (isUsedOutsideOfListView)
            {
                checkbox.IsVisible = false;
                checkboxBorder.IsVisible = false;
            }
            else
            {
                // These paths resolve against the row's binding context: ShowCheckboxColumn
                // controls visibility and IsSelected drives the checked state.
                checkbox.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                checkbox.SetBinding(Checkbox.EnableCheckboxProperty, nameof(SelectableListItem<ModelBase>.IsSelected));
                // The ride's Guid is passed through AutomationIdGuidConverter with
                // "checkboxPlannedRide" as converter parameter, so the automation id follows the
                // bound ride.
                checkbox.SetBinding(AutomationIdProperty, new Binding("TModelBase.Guid", BindingMode.Default, new AutomationIdGuidConverter(), "checkboxPlannedRide"));

                Container.Children.Add(checkbox, 0, 0);
                
                checkboxBorder.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                Container.Children.Add(checkboxBorder, 1, 0);
            }

            image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();
            // When the snapshot path cannot be resolved or the converter yields null, the
            // placeholder map image is shown instead.
            var bindingSnapshot = new Binding("TModelBase.Snapshots", converter: new RidesTabSnapshotConverter())
                                             {
                                                 FallbackValue ="IconPlaceholderMap.png",
                                                 TargetNullValue = "IconPlaceholderMap.png"
                                             };
            image.SetBinding(CachedImage.SourceProperty, bindingSnapshot);

            Container.Children.Add(image, 2, 0);
            // Added after the snapshot into the same cell, so the route icon is drawn on top of
            // it.
            Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateCircleIcon("IconRoute.png", ColorPalette.PrimaryAppColor, Color.White, 14, 14, 1), 2, 0);

            var nameLabel = this.CreateNameLabel();

            Container.Children.Add(nameLabel, 3, 0);
            // Shares column 3 with the name label; the stats stack aligns to the bottom while the
            // label has a top margin, so the two sit above one another.
            Container.Children.Add(CreateDistanceStats(), 3, 0);

            // Comparing with true treats a null featureService like a disabled feature. When
            // enabled, column 4 holds time stats at the bottom and elevation moved to the top with
            // a margin; otherwise the name label spans columns 3 and 4 and elevation sits alone at
            // the bottom of column 4.
            if (featureService?.IsRouteEstimatedRideTimeEnabled() == true)
            {
                Container.Children.Add(CreateTimeStats(), 4, 0);

                var elevationStat = CreateElevationStats();
                elevationStat.VerticalOptions = LayoutOptions.Start;
                elevationStat.Margin = new Thickness(0, 6, 15, 0);
                Container.Children.Add(elevationStat, 4, 0);
            }
            else
            {
                Grid.SetColumnSpan(nameLabel, 2);
                Container.Children.Add(CreateElevationStats(), 4, 0);
            }

            // The border and sync button get the page model as their own binding context, so
            // CanSyncToVehicle and SyncToVehicleCommand resolve on the page model rather than on
            // the row item.
            if (parentPageModel != null)
            {
                Container.Children.Add(CreateButtonBorderLine(parentPageModel), 5, 0);
                Container.Children.Add(CreateSendToVehicleButton(parentPageModel), 6, 0);
            }

            if (useBottomBorder)
            {
                var bottomBorder = new BorderLine(true);
                Container.Children.Add(bottomBorder, 0,1);
                // Spanning every column draws the line across the full row width inside the
                // one-unit row.
                Grid.SetColumnSpan(bottomBorder, Container.ColumnDefinitions.Count);
            }

            if (parentPageModel != null)
            {
                // If parent page model is null means that this cell is used outside of a list view no effects are necessary
                var longPressGestureEffect = new LongPressGestureEffect();
                // Long press runs the page model's LongPressCommand; on Android the same effect
                // also carries taps to ItemSelectedCommand. The parameters for both are set in
                // OnBindingContextChanged.
                LongPressGestureEffect.SetLongPressCommand(Container, parentPageModel.LongPressCommand);
                if(Device.RuntimePlatform == Device.Android)
                    LongPressGestureEffect.SetTapCommand(Container, parentPageModel.ItemSelectedCommand);
                Container.Effects.Add(longPressGestureEffect);
            }

            View = Container;
        }

        
        /// <summary>
        /// Handler for when the binding context changed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Only a SelectableListItem that wraps a PlannedRide goes on. Any other context only
            // reaches base.OnBindingContextChanged, so the row's views still get it.
            if (!(BindingContext is SelectableListItem<ModelBase> modelWithLocation && modelWithLocation.TModelBase is PlannedRide plannedRide))
            {
                base.OnBindingContextChanged();
                return;
            }

            // The binding context can change over the cell's life, so the parameter is refreshed
            // on each change; the sync command receives the whole SelectableListItem, not just the
            // ride.
            if (sendToVehicleButtonTapGesture != null)
                sendToVehicleButtonTapGesture.CommandParameter = BindingContext;

            // featureService is non-null only when a page model was given, which is also the only
            // case in which the commands were attached to Container.
            if (featureService != null)
            {
                LongPressGestureEffect.SetLongPressCommandParameter(Container, BindingContext);
                if (Device.RuntimePlatform == Device.Android)
                    LongPressGestureEffect.SetTapCommandParameter(Container, BindingContext);
            }

            if (sendToVehicleImage != null)
            {
                // The sync icon binds straight to the ride, and calling SetBinding again on each
                // change replaces the earlier Source binding. For example IsSyncedOnBothDevices
                // true shows IconSyncToVehicleDone.png, false shows IconSyncToVehicle.png.
                sendToVehicleImage.BindingContext = plannedRide;
                sendToVehicleImage.SetBinding(Image.SourceProperty,
                                                     nameof(PlannedRide.IsSyncedOnBothDevices),
                                                     converter: new SourceToTargetTypeConverter<bool,
                                                         ImageSource>(b => b ? ImageSource.FromFile("IconSyncToVehicleDone.png") : ImageSource.FromFile("IconSyncToVehicle.png")));
            }
            
            // Runs after the updates above and passes the new context on to the child views.
            base.OnBindingContextChanged();
        }

        #endregion

        View CreateNameLabel()
        {
            // Wraps to at most two lines; the top margin keeps it clear of the bottom-aligned
            // stats sharing its column.
            var label = new ExtendedLabel(maxRows: 2)
                     {
                         LineBreakMode = LineBreakMode.WordWrap,
                         FontAttributes = FontAttributes.Bold,
                         Margin = new Thickness(15, 10, 15, 0)
                     };

            label.SetBinding(Label.TextProperty, "TModelBase.Name");
            label.SetBinding(AutomationIdProperty, new Binding("TModelBase.Guid", BindingMode.Default, new AutomationIdGuidConverter(), "lblPlannedRideName"));
            return label;
        }
        
        View CreateButtonBorderLine(object bindingContext)
        {
            var view = new BorderLine(false)
            {
                HorizontalOptions = LayoutOptions.Start,
                BindingContext = bindingContext
            };
            view.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");
            return view;
        }

        View CreateSendToVehicleButton(object bindingContext)
        {
            // Stored in a field so OnBindingContextChanged can bind its Source to each new ride;
            // Source stays unset until a PlannedRide context arrives.
            sendToVehicleImage = new Image()
                          {
                              WidthRequest = 26,
                              VerticalOptions = LayoutOptions.Center,
                              HorizontalOptions = LayoutOptions.Center,
                              Aspect = Aspect.AspectFit,
                              Margin = new Thickness(6,0)
                          };

            // At 117 units tall, the same as the image column's width, the tap area is larger than
            // the 26-unit icon.
            var container = new Grid
            {
                HeightRequest = 117,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = bindingContext,
                Children = {sendToVehicleImage, }
            };

            container.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");

            // Kept in a field so OnBindingContextChanged can set CommandParameter; the command
            // itself binds to SyncToVehicleCommand on the page model.
            sendToVehicleButtonTapGesture = new TapGestureRecognizer {BindingContext = bindingContext};
            sendToVehicleButtonTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "SyncToVehicleCommand");
            container.GestureRecognizers.Add(sendToVehicleButtonTapGesture);

            return container;
        }

        View CreateDistanceStats()
        {
            var distanceValueLabel = CreateValueLabel();
            distanceValueLabel.AutomationId = "lblDistanceValue";
            // Two converters read the same TotalDistance: this one yields the whole-number value
            // in UserUnits.MiKm, the unit label below gets only the unit text.
            distanceValueLabel.SetBinding(Label.TextProperty,
                             "TModelBase.TotalDistance",
                             converter: new UserUnitsConverter(UserUnits.MiKm, displayOption: UserUnitsDisplay.WholeNumberOnly));

            var distanceUnitLabel = CreateUnitsLabel();
            distanceUnitLabel.AutomationId = "lblDistanceUnit";
            distanceUnitLabel.SetBinding(Label.TextProperty,
                             "TModelBase.TotalDistance",
                             converter: new UserUnitsConverter(UserUnits.MiKm, displayOption: UserUnitsDisplay.UnitsOnly));

            var distanceContainer = new StackLayout
                                 {
                                     Children = {distanceValueLabel, distanceUnitLabel},
                                     VerticalOptions = LayoutOptions.End,
                                     Orientation = StackOrientation.Horizontal,
                                     Margin = new Thickness(15, 0, 0, 7),
                                     Spacing = 2
                                 };

            return distanceContainer;
        }

        View CreateTimeStats()
        {
            // Hours
            var hoursValue = CreateValueLabel();
            hoursValue.AutomationId = "lblHoursValue";
            // Hours value and label hide when TModelBase.IsLessThanOneHour is true, through the
            // reversing converter; a 45-minute ride shows only the minutes pair, and minutes
            // always show.
            hoursValue.SetBinding(Label.TextProperty, "TModelBase.TotalDurationHoursOnly");
            hoursValue.SetBinding(VisualElement.IsVisibleProperty,
                                  "TModelBase.IsLessThanOneHour",
                                  converter: new ReverseBooleanConverter());

            var hoursLabel = CreateUnitsLabel();
            hoursLabel.AutomationId = "lblHoursUnit";
            // ToLower applies the current culture's casing rules to the resource text.
            hoursLabel.Text = StringResources.PlannedRideDetailViewHours.ToLower();
            hoursLabel.SetBinding(VisualElement.IsVisibleProperty,
                                  "TModelBase.IsLessThanOneHour",
                                  converter: new ReverseBooleanConverter());
            
            // Minutes
            var minutesValue = CreateValueLabel();
            minutesValue.AutomationId = "lblMinutesValue";
            minutesValue.SetBinding(Label.TextProperty, "TModelBase.TotalDurationMinutesOnly");

            var minutesLabel = CreateUnitsLabel();
            minutesLabel.AutomationId = "lblMinutesUnit";
            minutesLabel.Text = StringResources.PlannedRideDetailViewMinutes.ToLower();
            
            // Container
            var container = new StackLayout
            {
                Children = { hoursValue, hoursLabel, minutesValue, minutesLabel },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 15, 7),
                Spacing = 2,
            };

            return container;
        }

        View CreateElevationStats()
        {
            var elevationValueLabelPlusMinusSign = CreateValueLabel();
            // Static sign with no binding or automation id, shown before the bound elevation
            // number.
            elevationValueLabelPlusMinusSign.Text = "±"; 

            var elevationValueLabel = CreateValueLabel();
            elevationValueLabel.AutomationId = "lblElevationValue";
            // Elevation uses UserUnits.Ftm and is again split into a whole-number value and a
            // units-only label bound to the same property.
            elevationValueLabel.SetBinding(Label.TextProperty, 
                                           "TModelBase.ElevationChangeInMeters", 
                                           converter: new UserUnitsConverter(UserUnits.Ftm, displayOption: UserUnitsDisplay.WholeNumberOnly));

            var elevationUnitLabel = CreateUnitsLabel();
            elevationUnitLabel.AutomationId = "lblElevationUnit";
            elevationUnitLabel.SetBinding(Label.TextProperty,
                                          "TModelBase.ElevationChangeInMeters",
                                          converter: new UserUnitsConverter(UserUnits.Ftm, displayOption: UserUnitsDisplay.UnitsOnly));

            var elevationContainer = new StackLayout
                                  {
                                      Children = { elevationValueLabelPlusMinusSign, elevationValueLabel, elevationUnitLabel },
                                      VerticalOptions = LayoutOptions.End,
                                      HorizontalOptions = LayoutOptions.End,
                                      Orientation = StackOrientation.Horizontal,
                                      Margin = new Thickness(0, 0, 15, 7),
                                      Spacing = 2
                                  };

            return elevationContainer;
        }

       


        
        Label CreateValueLabel()
        {
            // Value labels use the larger device-width font and bottom-aligned text that never
            // wraps, so numbers and units in a horizontal stack share a bottom edge.
            return new Label
                {
                    FontSize = FontHelper.DeviceWidthLarge,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                };
        }

        Label CreateUnitsLabel()
        {
            // The units label uses a smaller font; the negative TranslationY lifts it by an amount
            // FontHelper picks from the device width, to line it up with the larger value text
            // beside it.
            var compensateForVerticalTextPadding = FontHelper.GetSizeByDeviceWidth(2, 2, 0);

            return new Label
            {
                FontSize = FontHelper.DeviceWidthSmall,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
                TranslationY = -compensateForVerticalTextPadding,
            };
        }
    }
}
