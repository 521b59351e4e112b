/*
 * Builds a list cell for a planned ride as a grid of seven columns and two rows, created once in
 * the constructor: a checkbox and divider, a map snapshot with a route badge, the name over the
 * distance, optional time, elevation, and a sync-to-vehicle button. Most labels bind through
 * "TModelBase.*" paths against the cell's binding context, a SelectableListItem wrapping the
 * model, while the sync button and its divider keep the parent page model as their own context.
 * OnBindingContextChanged runs for each item the cell shows and points the tap and long-press
 * command parameters at that item. It also rebinds the sync icon to the model.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
    /// <summary>
    /// OnBindingContextChanged does its per-item wiring only when the wrapped model is a T; any
    /// other context falls through to the base handler.
    /// </summary>
    public class PlannedRideCell<T> : ViewCell
            where T : ModelBase, Synchronizer2.ISynchronizable
    {
        /// <summary>
        /// Both the cell's View and the parent of every child view; gesture effects and their
        /// parameters are attached to it.
        /// </summary>
        Grid container;
        CachedImage image;
        Checkbox checkbox;
        /// <summary>
        /// Set only by CreateSendToVehicleButton, so it stays null when the cell was built without
        /// a page model; OnBindingContextChanged checks for that.
        /// </summary>
        TapGestureRecognizer sendToVehicleButtonTapGesture;
        Image sendToVehicleImage;
        /// <summary>
        /// Non-null only when a page model was passed in; it decides whether the time column is
        /// added and, later, whether long-press parameters are set.
        /// </summary>
        IFeatureService featureService;

        /// <summary>
        /// The setter is private and raises a change notification only when a different grid is
        /// assigned, so reassigning the same instance is a no-op.
        /// </summary>
        public Grid Container
        {
            get { return container; }
            private set
            {
                if (Equals(container, value))
                    return;

                container = value;
                OnPropertyChanged(nameof(Container));
            }
        }

        /// <summary>
        /// A null parentPageModel gives a cell with no feature service, no time column, no sync
        /// button and no gestures. isUsedOutsideOfListView hides the checkbox, and useBottomBorder
        /// adds a line in row 1.
        /// </summary>
        public PlannedRideCell(ItemListPageModelBase<T> parentPageModel, bool isUsedOutsideOfListView = false, bool useBottomBorder = true)
        {
            if (parentPageModel != null)
            {
                featureService = parentPageModel.FeatureService;
            }

            AutomationId = "plannedRideCell";

            // Column map: 0 checkbox, 1 one-unit divider, 2 snapshot at 117 wide, 3 name and
            // distance taking the remaining width, 4 time and elevation, 5 one-unit divider, 6
            // sync button. Row 0 holds the content and row 1 the one-unit bottom border.
            Container = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(117.0)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1,GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1,GridUnitType.Auto)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1,GridUnitType.Auto)
                    },
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Absolute)
                    }
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.White
            };

            checkbox = ModelWithLocationViewCellsSharedUI.CreateCheckBox();
            checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            var checkboxBorder = ModelWithLocationViewCellsSharedUI.CreateCheckBoxBorderLine();
            // Outside a list view the checkbox and its divider are hidden and never added, so the
            // Auto column 0 has no content.
            if (isUsedOutsideOfListView)
            {
                checkbox.IsVisible = false;
                checkboxBorder.IsVisible = false;
            }
            else
            {
                // Visibility and checked state come from the SelectableListItem itself, not from
                // the wrapped model.
                checkbox.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                checkbox.SetBinding(Checkbox.EnableCheckboxProperty, "IsSelected");
                // The converter builds the automation id from the model's Guid and the
                // "checkboxPlannedRide" parameter, so each row's checkbox gets its own id.
                checkbox.SetBinding(AutomationIdProperty,
                    new Binding("TModelBase.Guid", converter: new AutomationIdGuidConverter(), converterParameter: "checkboxPlannedRide"));
                Container.Children.Add(checkbox, 0, 0);

                checkboxBorder.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                Container.Children.Add(checkboxBorder, 1, 0);
            }

            image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();

            // The placeholder map icon is shown both when the path cannot be resolved and when the
            // converter yields null.
            var snapshotBinding = new Binding("TModelBase.Snapshots", converter: new RidesTabSnapshotConverter())
            {
                FallbackValue = "IconPlaceholderMap.png",
                TargetNullValue = "IconPlaceholderMap.png"
            };
            image.SetBinding(CachedImage.SourceProperty, snapshotBinding);

            // The snapshot and the route badge share column 2; the badge is added later, so it
            // draws on top of the image.
            Container.Children.Add(image, 2, 0);

            Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateCircleIcon("IconRoute.png", ColorPalette.PrimaryAppColor, Color.White, 14, 14, 1), 2, 0);

            // The name and the distance stats share column 3: the name sits at the top with
            // margins, and the distance stack is aligned to the bottom.
            var nameStack = CreateNameLabel();
            Container.Children.Add(nameStack, 3, 0);

            Container.Children.Add(CreateDistanceStats(), 3, 0);

            // With estimated ride time enabled, column 4 shows the time at the bottom and moves
            // the elevation to the top with a 6-unit top margin. Otherwise the name spans columns
            // 3 and 4, and the elevation stays at the bottom of column 4.
            if (featureService != null && featureService.IsRouteEstimatedRideTimeEnabled())
            {
                Container.Children.Add(CreateTimeStats(), 4, 0);

                var elevationStats = CreateElevationStats();
                elevationStats.VerticalOptions = LayoutOptions.Start;
                elevationStats.Margin = new Thickness(0, 6, 15, 0);

                Container.Children.Add(elevationStats, 4, 0);
            }
            else
            {
                // note: Little hack place the Elevation stats near the text when no TIME in the middle is available
                Grid.SetColumnSpan(nameStack, 2);
                Container.Children.Add(CreateElevationStats(), 4, 0);
            }

            // The divider and button go into columns 5 and 6, whose widths are Absolute and Auto;
            // both are bound to CanSyncToVehicle on the page model.
            if (parentPageModel != null)
            {
                var syncButtonBorderLine = CreateButtonBorderLine(parentPageModel);
                Container.Children.Add(syncButtonBorderLine, 5, 0);

                var syncButton = CreateSendToVehicleButton(parentPageModel);
                Container.Children.Add(syncButton, 6, 0);
            }

            if (useBottomBorder)
            {
                var border = new BorderLine(true);
                Container.Children.Add(border, 0, 1);
                // Spanning ColumnDefinitions.Count keeps the border under all seven columns even
                // if columns are added later.
                Grid.SetColumnSpan(border, Container.ColumnDefinitions.Count);
            }

            if (parentPageModel != null)
            {
                // Setting the command triggers long pressed
                var longPressedEffect = new LongPressGestureEffect();
                // Only the command is set here; its parameter depends on the current item and is
                // set in OnBindingContextChanged.
                LongPressGestureEffect.SetLongPressCommand(Container, parentPageModel.LongPressCommand);

                // Android doesnt natively support long press. So adding TapGestureReg didnt work. Instead we hook the tap to the long press effect
                if (Device.RuntimePlatform == Device.Android)
                {
                    LongPressGestureEffect.SetTapCommand(Container, parentPageModel.ItemSelectedCommand);
                }

                Container.Effects.Add(longPressedEffect);
            }

            // Assigning View last means the cell receives the fully built grid.
            View = Container;
        }

        /// <summary>
        /// A recycled or cleared cell can get a null or unrelated context, and then the
        /// item-specific wiring is skipped. Otherwise command parameters receive the list item
        /// wrapper, not the bare model.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            var item = BindingContext as SelectableListItem<ModelBase>;
            if (!(item?.TModelBase is T model))
            {
                base.OnBindingContextChanged();
                return;
            }

            if (sendToVehicleButtonTapGesture != null)
            {
                // The button grid keeps the page model as its context, so the command resolves
                // there; only the parameter follows the current item.
                sendToVehicleButtonTapGesture.CommandParameter = BindingContext;
            }

            if (featureService != null)
            {
                // featureService being non-null means a page model was given, which is the only
                // case in which the long-press effect was attached.
                LongPressGestureEffect.SetLongPressCommandParameter(Container, BindingContext);
                if (Device.RuntimePlatform == Device.Android)
                {
                    LongPressGestureEffect.SetTapCommandParameter(Container, BindingContext);
                }
            }

            if (sendToVehicleImage != null)
            {
                // The image binds to the model itself, not the wrapper, which is why its path has
                // no "TModelBase." prefix. With IsSyncedOnBothDevices set to true it shows the
                // done icon, and with false the plain sync icon.
                sendToVehicleImage.BindingContext = model;
                sendToVehicleImage.SetBinding(Image.SourceProperty, "IsSyncedOnBothDevices",
                    converter: new SourceToTargetTypeConverter<bool, ImageSource>(b => b
                        ? ImageSource.FromFile("IconSyncToVehicleDone.png")
                        : ImageSource.FromFile("IconSyncToVehicle.png")));
            }

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// The 15-unit left margin matches the distance stack's left margin, so the name and the
        /// distance line up.
        /// </summary>
        View CreateNameLabel()
        {
            var nameLabel = new ExtendedLabel(2)
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 10, 15, 0)
            };

            nameLabel.SetBinding(Label.TextProperty, "TModelBase.Name");
            nameLabel.SetBinding(AutomationIdProperty,
                new Binding("TModelBase.Guid", converter: new AutomationIdGuidConverter(), converterParameter: "lblPlannedRideName"));

            return nameLabel;
        }

        /// <summary>
        /// The context passed in is the page model, so CanSyncToVehicle is read from it and not
        /// from the row item.
        /// </summary>
        View CreateButtonBorderLine(object bindingContext)
        {
            var border = new BorderLine(false)
            {
                HorizontalOptions = LayoutOptions.Start,
                BindingContext = bindingContext
            };
            border.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");
            return border;
        }

        /// <summary>
        /// Stores the image and the tap gesture in fields so OnBindingContextChanged can update
        /// them per item. The image source is not set here but by the binding made there.
        /// </summary>
        View CreateSendToVehicleButton(object bindingContext)
        {
            sendToVehicleImage = new Image
            {
                WidthRequest = 26,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(6, 0),
            };

            // The 117 height request is the same value as the snapshot column width.
            var grid = new Grid
            {
                HeightRequest = 117,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = bindingContext,
                Children = { sendToVehicleImage }
            };

            grid.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");

            sendToVehicleButtonTapGesture = new TapGestureRecognizer { BindingContext = bindingContext };
            sendToVehicleButtonTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "SyncToVehicleCommand");
            grid.GestureRecognizers.Add(sendToVehicleButtonTapGesture);

            return grid;
        }

        View CreateDistanceStats()
        {
            var valueLabel = CreateValueLabel();
            valueLabel.AutomationId = "lblDistanceValue";
            // Two converters read the same TotalDistance: one yields only the number and the other
            // only the unit, so each can get its own font size.
            valueLabel.SetBinding(Label.TextProperty, "TModelBase.TotalDistance", converter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.WholeNumberOnly));

            var unitLabel = CreateUnitsLabel();

            unitLabel.AutomationId = "lblDistanceUnit";
            unitLabel.SetBinding(Label.TextProperty, "TModelBase.TotalDistance",
                converter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.UnitsOnly));

            var stack = new StackLayout
            {
                Children =
                {
                    valueLabel,
                    unitLabel
                },
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 0, 0, 7),
                Spacing = 2
            };

            return stack;
        }

        /// <summary>
        /// The hours value and its unit are hidden when IsLessThanOneHour is true; the minutes are
        /// always shown, so a ride under an hour shows only minutes.
        /// </summary>
        View CreateTimeStats()
        {
            var hoursValueLabel = CreateValueLabel();
            hoursValueLabel.AutomationId = "lblHoursValue";
            hoursValueLabel.SetBinding(Label.TextProperty, "TModelBase.TotalDurationHoursOnly");
            hoursValueLabel.SetBinding(VisualElement.IsVisibleProperty, "TModelBase.IsLessThanOneHour",
                converter: new ReverseBooleanConverter());

            var hoursUnitLabel = CreateUnitsLabel();
            hoursUnitLabel.AutomationId = "lblHoursUnit";
            // The unit text is a fixed, lowercased resource string, not a binding, so it does not
            // change with the value.
            hoursUnitLabel.Text = StringResources.PlannedRideDetailViewHours.ToLower();
            hoursUnitLabel.SetBinding(VisualElement.IsVisibleProperty, "TModelBase.IsLessThanOneHour",
                converter: new ReverseBooleanConverter());

            var minutesValueLabel = CreateValueLabel();
            minutesValueLabel.AutomationId = "lblMinutesValue";
            minutesValueLabel.SetBinding(Label.TextProperty, "TModelBase.TotalDurationMinutesOnly");

            var minutesUnitLabel = CreateUnitsLabel();
            minutesUnitLabel.AutomationId = "lblMinutesUnit";
            minutesUnitLabel.Text = StringResources.PlannedRideDetailViewMinutes.ToLower();

            var stack = new StackLayout
            {
                Children =
                {
                    hoursValueLabel,
                    hoursUnitLabel,
                    minutesValueLabel,
                    minutesUnitLabel
                },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 15, 7),
                Spacing = 2
            };

            return stack;
        }

        /// <summary>
        /// The "±" prefix is a fixed label; the value and unit come from ElevationChangeInMeters
        /// through the same number-only and unit-only converter pair as distance, using Ftm units.
        /// </summary>
        View CreateElevationStats()
        {
            var plusMinusLabel = CreateValueLabel();
            plusMinusLabel.Text = "±";

            var valueLabel = CreateValueLabel();
            valueLabel.AutomationId = "lblElevationValue";
            valueLabel.SetBinding(Label.TextProperty, "TModelBase.ElevationChangeInMeters", converter: new UserUnitsConverter(UserUnits.Ftm, "F1", "", UserUnitsDisplay.WholeNumberOnly));

            var unitLabel = CreateUnitsLabel();
            unitLabel.AutomationId = "lblElevationUnit";
            unitLabel.SetBinding(Label.TextProperty, "TModelBase.ElevationChangeInMeters",
                converter: new UserUnitsConverter(UserUnits.Ftm, "F1", "", UserUnitsDisplay.UnitsOnly));

            var stack = new StackLayout
            {
                Children =
                {
                    plusMinusLabel,
                    valueLabel,
                    unitLabel
                },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 15, 7),
                Spacing = 2
            };

            return stack;
        }

        /// <summary>
        /// Bottom-aligned text with no wrapping keeps the value and its unit on one line along a
        /// shared lower edge.
        /// </summary>
        Label CreateValueLabel()
        {
            var label = new Label
            {
                FontSize = FontHelper.DeviceWidthLarge,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };

            return label;
        }

        Label CreateUnitsLabel()
        {
            // A negative TranslationY draws the label this many units higher without changing how
            // the stack lays out its neighbours.
            var margin = FontHelper.GetSizeByDeviceWidth(2, 2, 0);

            var label = new Label
            {
                FontSize = FontHelper.DeviceWidthSmall,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
                TranslationY = -margin
            };

            return label;
        }
    }
}
