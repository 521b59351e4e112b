/*
 * Builds a list cell for a geofence item: a five-column grid with an optional selection checkbox,
 * a snapshot image with an area icon laid over it, and a column showing name, date and measured
 * area. The children bind to paths under TModelBase, so the binding context must expose that
 * property. The constructor picks the outer wrapping (drop shadow, bottom border or none). When
 * given a page model, it also attaches long-press and Android-only tap commands to the grid.
 * OnBindingContextChanged later sets the current item as the parameter for those commands.
 */
using System;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class GeofenceCell<T> : ViewCell where T : ModelBase, Synchronizer2.ISynchronizable
	{
		private Grid _containerGrid;
		private CachedImage _image;
		private Checkbox _checkbox;
		/// <summary>
		/// Width and height passed to the circle area icon drawn over the snapshot.
		/// </summary>
		public const int IconSize = 20;

		/// <summary>
		/// Set once in the constructor; the guard raises PropertyChanged only when a different grid
		/// is assigned.
		/// </summary>
		public Grid Container
        {
            get => _containerGrid;

            private set
            {
                if (Equals(_containerGrid, value))
                {
                    return;
                }

                _containerGrid = value;
                OnPropertyChanged();
            }
        }

		/// <summary>
		/// No page model is passed, so no gesture effect is attached to this cell.
		/// </summary>
		public GeofenceCell()
			: this(null)
		{
		}

        /// <summary>
        /// isUsedOutsideOfListView hides the checkbox column and, for the SLG sku, swaps the bottom
        /// border for a drop shadow; useBottomBorder is read only when that shadow branch is not
        /// taken.
        /// </summary>
        public GeofenceCell(ItemListPageModelBase<T> parentPageModel, bool isUsedOutsideOfListView = false, bool useBottomBorder = true)
		{
			AutomationId = "geofenceCell";
			// Columns are checkbox (auto), a 1-unit divider, the 117-wide snapshot, a 1-unit
			// divider and the star-sized text column; row 1 is a 1-unit strip for the bottom
			// border.
			Container = new Grid
			{
				ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
						new ColumnDefinition { Width = 117 },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
					},
				RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
					},
				ColumnSpacing = 0,
				RowSpacing = 0,
				BackgroundColor = ColorPalette.White
			};

			_checkbox = ModelWithLocationViewCellsSharedUI.CreateCheckBox();
			// The checkbox stays reachable by accessibility even when the root view is later taken
			// out of the accessible tree.
			_checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

			var checkboxBorderLine = ModelWithLocationViewCellsSharedUI.CreateCheckBoxBorderLine();
			if (isUsedOutsideOfListView)
			{
				_checkbox.IsVisible = false;
				checkboxBorderLine.IsVisible = false;
			}
			else
			{
				_checkbox.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
				_checkbox.SetBinding(Checkbox.EnableCheckboxProperty, "IsSelected");
				// The automation id is derived from the model Guid, so each row's checkbox can be
				// told apart.
				_checkbox.SetBinding(AutomationIdProperty, new Binding("TModelBase.Guid", converterParameter: "checkboxGeofence", converter: new AutomationIdGuidConverter()));

				Container.Children.Add(_checkbox, 0, 0);

				checkboxBorderLine.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
				Container.Children.Add(checkboxBorderLine, 1, 0);
			}

			_image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();
			// When Snapshots is null or the binding fails, the placeholder map image is shown.
			var snapshotSourceBinding = new Binding("TModelBase.Snapshots",
				converter: new RidesTabSnapshotConverter())
			{
				FallbackValue = "IconPlaceholderMap.png",
				TargetNullValue = "IconPlaceholderMap.png"
			};
			_image.SetBinding(CachedImage.SourceProperty, snapshotSourceBinding);
			Container.Children.Add(_image, 2, 0);

			var snapshotImageBorder = new BorderLine(false)
			{
				AutomationId = "snapshotImageBorderLine",
				HorizontalOptions = LayoutOptions.Start
			};
			Container.Children.Add(snapshotImageBorder, 3, 0);

			// Added after the snapshot in the same cell, so the icon renders on top of it.
			Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateCircleIcon("IconArea.png", Color.White, ColorPalette.PrimaryAppColor, IconSize, IconSize, 0), 2, 0);

			Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateUpdatedNameAndDateStack<T>(), 4, 0);
			// Shares column 4 with the name and date stack; CreateMeasurementStats aligns itself
			// to the bottom to avoid overlapping it.
			Container.Children.Add(CreateMeasurementStats(), 4, 0);

			if (isUsedOutsideOfListView && AppConfig.AppSku == AppSku.SLG)
			{
				// Drops the 1-unit border row, because the shadow replaces the bottom border here.
				Container.RowDefinitions.RemoveAt(1);

				// On Android the shadow effect goes on the grid itself; other platforms wrap the
				// grid in a border container and put the effect on that container.
				if (Device.RuntimePlatform == Device.Android)
				{
					var shadowEffect = ModelWithLocationViewCellsSharedUI.CreateLayoutDropShadowEffect();
					Container.Effects.Add(shadowEffect);

					View = Container;
				}
				else
				{
					var containerBorder = ModelWithLocationViewCellsSharedUI.CreateContainerBorderForDropShadow();
					containerBorder.Children.Add(Container, 0, 0);

					var shadowEffect = ModelWithLocationViewCellsSharedUI.CreateLayoutDropShadowEffect();
					containerBorder.Effects.Add(shadowEffect);

					View = containerBorder;
				}
			}
			else if (useBottomBorder)
			{
				var bottomBorder = new BorderLine(true);

				Container.Children.Add(bottomBorder, 0, 1);
				// The span uses the live column count, so the border still covers the full width
				// if columns change.
				Grid.SetColumnSpan(bottomBorder, Container.ColumnDefinitions.Count);

				View = Container;
			}
			else
			{
				View = Container;
			}

			if (parentPageModel != null)
			{
				var gridTapGestureEffect = new LongPressGestureEffect();
				LongPressGestureEffect.SetLongPressCommand(Container, parentPageModel.LongPressCommand);
				// Tap is routed through the effect only on Android.
				if (Device.RuntimePlatform == Device.Android)
                    LongPressGestureEffect.SetTapCommand(Container, parentPageModel.ItemSelectedCommand);

				Container.Effects.Add(gridTapGestureEffect);

				// Applied to View, which may be the shadow wrapper rather than Container.
				View.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
			}
		}

		protected override void OnBindingContextChanged()
		{
			var item = BindingContext as SelectableListItem<ModelBase>;

			// A null context, a null model or a non-Geofence model leaves the command parameters
			// unchanged.
			if (item?.TModelBase is Geofence == false)
			{
				base.OnBindingContextChanged();
				return;
			}

			// Passes the whole list item, not just the model, to LongPressCommand and the Android
			// tap command.
			LongPressGestureEffect.SetLongPressCommandParameter(Container, BindingContext);
			if (Device.RuntimePlatform == Device.Android)
			    LongPressGestureEffect.SetTapCommandParameter(Container, BindingContext);

			base.OnBindingContextChanged();
		}

        /// <summary>
        /// Builds a bottom-aligned row: a tinted area icon, then the area number and its unit in
        /// two separate labels.
        /// </summary>
        private View CreateMeasurementStats()
        {
            var iconImage = new ColorableImage
            {
                ColorableImageSource = new ColorableImageSource("IconAreaMeasurement.png"),
                TintColor = ColorPalette.Black,
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };

            var labelValue = CreateLabel();
            labelValue.AutomationId = "lblMeasurementValue";
            // Both labels bind Area through the same converter settings; NumberOnly and UnitsOnly
            // split the value from its unit.
            labelValue.SetBinding(Label.TextProperty, "TModelBase.Area", converter: new UserUnitsConverter(UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters, "F1", "", UserUnitsDisplay.NumberOnly));

            var unit = CreateLabel();
            unit.AutomationId = "lblMeasurementUnit";

            unit.SetBinding(Label.TextProperty, "TModelBase.Area", converter: new UserUnitsConverter(UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters, "F1", "", UserUnitsDisplay.UnitsOnly));

            // The margin is 15 from the left and 20 from the bottom of column 4.
            var measurementStack = new StackLayout
            {
                Children = { iconImage, labelValue, unit },
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 0, 0, 20),
                Spacing = 2
            };

            return measurementStack;
        }

        private Label CreateLabel()
        {
            // NoWrap with end-aligned text keeps the number and unit on one bottom-aligned line.
            return new Label
            {
                FontSize = FontHelper.BodyText,
                TextColor = ColorPalette.Black,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End
            };
        }
    }
}
