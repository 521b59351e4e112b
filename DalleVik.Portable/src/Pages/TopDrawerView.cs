/*
 * Builds a drawer panel at the top of a page as a Xamarin.Forms grid. Subclasses supply the
 * content through CreateSummary and the virtual factory methods, then call LayoutDrawerView, which
 * reads the row flags once to place a summary, a buttons or icon-and-text row, and a sliding
 * details panel, with a close button on top. The ShowDetails binding drives the details arrow and
 * panel through its change callback. Alert text changes from the alert service adjust the top
 * margin on the main thread, and UpdateSubviews rebuilds the details panel and internal buttons in
 * place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public abstract class TopDrawerView : Grid
	{
		public TopDrawerView()
		{
			// The thread helper is resolved before SetDrawerMargin runs further down, because
			// SetDrawerMargin dereferences it immediately.
			uiThreadInvocationService = AppIoC.Resolve<IThreadInvocationHelper>();
			ActiveAlertStateService = AppIoC.Resolve<IActiveAlertStateService>();

			AutomationId = "TopDrawerView";
			Padding = 0;
			BackgroundColor = ColorPalette.PageBackgroundColorGray;
			// ShowDetails follows the binding context's "ShowingDetailsView". Its change callback
			// uses detailsArrow and detailsView and skips either one that has not been built.
			this.SetBinding(ShowDetailsProperty, "ShowingDetailsView");

			RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += (sender, e) => { };
			GestureRecognizers.Add(tapGesture);

			// Sets the margin from the alert text present at construction. Later changes reach it
			// only through the subscription below, so a service that does not implement
			// INotifyPropertyChanged leaves the margin at this first value.
			SetDrawerMargin();

			if (ActiveAlertStateService is INotifyPropertyChanged notifyPropertyChanged)
			{
				notifyPropertyChanged.PropertyChanged += ActiveAlertStateService_PropertyChanged;
			}
		}

		public IActiveAlertStateService ActiveAlertStateService
		{
			get => _activeAlertStateService;
			protected set
			{
				// Skips PropertyChanged when the same service instance is assigned again.
				if (Equals(_activeAlertStateService, value))
				{
					return;
				}

				_activeAlertStateService = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Bindings write through SetValue and bypass this setter, so the arrow and panel react in
		/// ShowDetailsProperty's change callback, not here.
		/// </summary>
		public bool ShowDetails
		{
			get => (bool)GetValue(ShowDetailsProperty);
			set
			{
				if (ShowDetails == value)
				{
					return;
				}

				SetValue(ShowDetailsProperty, value);
				OnPropertyChanged();
			}
		}

		public string DetailsText
		{
			get => (string)GetValue(DetailsTextProperty);
			set
			{
				if (string.Equals(DetailsText, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(DetailsTextProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Read once by LayoutDrawerView and the row builders to decide whether the details panel
		/// and toggle are created. It is also bound to the toggle's IsVisible, so changing it later
		/// hides or shows that toggle but never adds a panel that was not built.
		/// </summary>
		public bool DetailsAreVisible
		{
			get => (bool)GetValue(DetailsAreVisibleProperty);
			set
			{
				if (DetailsAreVisible == value)
				{
					return;
				}

				SetValue(DetailsAreVisibleProperty, value);
				OnPropertyChanged();
			}

		}

		/// <summary>
		/// Defaults to true, so a drawer gets the buttons row unless a subclass clears this before
		/// calling LayoutDrawerView.
		/// </summary>
		public bool ButtonsAndDetailsRowIsVisisble
		{
			get => (bool)GetValue(ButtonsAndDetailsRowIsVisisbleProperty);
			set
			{
				if (ButtonsAndDetailsRowIsVisisble == value)
				{
					return;
				}

				SetValue(ButtonsAndDetailsRowIsVisisbleProperty, value);
				OnPropertyChanged();
			}
		}

		public bool IconAndTextDetailsRowIsVisisble
		{
			get => (bool)GetValue(IconAndTextDetailsRowIsVisisbleProperty);
			set
			{
				if (IconAndTextDetailsRowIsVisisble == value)
				{
					return;
				}

				SetValue(IconAndTextDetailsRowIsVisisbleProperty, value);
				OnPropertyChanged();
			}
		}

		public bool IsCloseButtonVisible
		{
			get => (bool)GetValue(IsCloseButtonVisibleProperty);
			set
			{
				if (IsCloseButtonVisible == value)
				{
					return;
				}

				SetValue(IsCloseButtonVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Must be called by the subclass after its flags are set; calling it again adds a second
		/// inner grid. With the defaults (buttons row true, icon row false, details true), the
		/// inner grid gets rows Auto, 30 and Star, holding the summary, the button row and the
		/// details slide view.
		/// </summary>
		protected void LayoutDrawerView()
		{
			var summaryContent = CreateSummary();

			innerGrid = CreateInnerGrid();
			innerGrid.Children.Add(summaryContent, 0, 0);

			if (ButtonsAndDetailsRowIsVisisble)
			{
				innerGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
				innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var buttonView = CreateButtons();
				innerGrid.Children.Add(buttonView, 0, 1);

				if (DetailsAreVisible)
				{
					// DrawDetailsView only assigns the detailsView field, so it has to run before
					// that field is added to the grid.
					DrawDetailsView();
					innerGrid.Children.Add(detailsView, 0, 2);
				}
			}

			// This branch also uses rows 1 and 2. If both row flags are true, its views go into
			// the same cells as the buttons row, and two more row definitions are appended.
			if (IconAndTextDetailsRowIsVisisble)
			{
				innerGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
				innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var iconTextView = CreateLabelAndIcon();
				innerGrid.Children.Add(iconTextView, 0, 1);

				if (DetailsAreVisible)
				{
					DrawDetailsView();
					innerGrid.Children.Add(detailsView, 0, 2);
				}
			}


			// The close button is added after the inner grid in the same outer cell, so it is
			// drawn over the top-right corner.
			Children.Add(innerGrid);
			Children.Add(CreateCloseButton(this));
		}

		protected abstract View CreateSummary();

		protected virtual View CreateDetails() => null;

		/// <summary>
		/// Both buttons take their visibility, command and image from the binding context. The
		/// converters choose between two icon files depending on the bound boolean.
		/// </summary>
		protected virtual IEnumerable<View> CreateInternalButtons()
		{
			var buttons = new List<View>();

			var syncToVehicleButton = new EntityActionButton();

			syncToVehicleButton.SetBinding(IsVisibleProperty, "IsSyncableToVehicle");
			syncToVehicleButton.SetBinding(Button.CommandProperty, "SyncToBikeCommand");
			syncToVehicleButton.SetBinding(Button.ImageSourceProperty, "HasSyncedToVehicle",
				converter: new SourceToTargetTypeConverter<bool, ImageSource>(b => b ? ImageSource.FromFile("IconSyncToVehicleDone.png") : ImageSource.FromFile("IconSyncToVehicle.png")));

			buttons.Add(syncToVehicleButton);

			var showButton = new EntityActionButton
			{
				AutomationId = "btnShowOnMap"
			};
			showButton.SetBinding(Button.ImageSourceProperty, "ShowOnMap", converter: new SourceToTargetTypeConverter<bool, ImageSource>(arg => arg ? ImageSource.FromFile("IconShow.png") : ImageSource.FromFile("IconHide.png")));
			showButton.SetBinding(Button.CommandProperty, "ShowOnMapCommand");
			showButton.SetBinding(IsVisibleProperty, "IsHidable");

			buttons.Add(showButton);

			return buttons;
		}

		protected virtual IEnumerable<View> CreateExternalButtons()
		{
			var buttons = new List<View>();

			var saveButton = new EntityActionButton
				{
					HeightRequest = 30,
					Text = StringResources.SaveText,
					FontSize = FontHelper.LabelText
				};
			saveButton.SetBinding(Button.CommandProperty, "SaveExternalContentCommand");
			saveButton.SetBinding(IsVisibleProperty, "IsSaveable");
			saveButton.SetBinding(IsVisibleProperty, "IsExternallySharedContent");
			buttons.Add(saveButton);

			var shareButton = new EntityActionButton
			{
				ImageSource = "IconShare.png",
				AutomationId = "btnShare"
			};
			shareButton.SetBinding(IsVisibleProperty, "IsShareable");
			shareButton.SetBinding(Button.CommandProperty, "ShareCommand");
			buttons.Add(shareButton);

			return buttons;
		}

		/// <summary>
		/// Empty by default; subclasses that enable the icon-and-text row override this and
		/// CreateExternalIcon to give it content.
		/// </summary>
		protected virtual Label CreateExternalLabel() => new Label();

		protected virtual Image CreateExternalIcon() => new Image();

		protected virtual Grid CreateInnerGrid()
		{
			var grid = new Grid
			{
				RowSpacing = 15,
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Star }
				}
			};

			grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

			return grid;
		}

		/// <summary>
		/// Horizontal row inset 15 on the left. CreateButtons fills it with the external buttons,
		/// then the internal group, then the optional details toggle.
		/// </summary>
		protected Layout<View> CreateButtonsContainer()
		{
			var result = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				Margin = new Thickness(15, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Fill
			};

			return result;
		}

		protected Layout<View> CreateLabelAndIconContainer()
		{
			var result = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				Margin = new Thickness(15, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Fill
			};

			return result;
		}

		/// <summary>
		/// Builds a new slide view around CreateDetails but does not place it; callers either add
		/// it to row 2 or swap it in.
		/// </summary>
		protected void DrawDetailsView()
		{
			var details = CreateDetails();

			detailsView = DrawerSlideViewGenerator.CreateDrawerSlideView(details);
		}

		/// <summary>
		/// The new details view replaces the old one in the grid only if the old one was actually
		/// there (Remove returns true). Before layout, or when details were never shown, the new
		/// view is just stored. Internal buttons are rebuilt every time, but they are re-added only
		/// when the buttons row created a container.
		/// </summary>
		protected void UpdateSubviews(bool updateDetails = true, bool updateInternalButtons = true)
		{
			if (updateDetails)
			{
				var previousDetailsView = detailsView;
				DrawDetailsView();
				if (previousDetailsView != null && innerGrid != null && innerGrid.Children.Remove(previousDetailsView))
				{
					innerGrid.Children.Add(detailsView, 0, 2);
				}
			}

			if (updateInternalButtons)
			{
				internalButtons = CreateInternalButtons();
				if (internalButtonContainer != null)
				{
					internalButtonContainer.Children.Clear();
					foreach (var internalButton in internalButtons)
					{
						internalButtonContainer.Children.Add(internalButton);
					}
				}
			}
		}

		protected void ShowDetailsView()
		{
			// The null checks matter because the ShowDetails callback can fire before the arrow or
			// panel is built. Rotating to 90 over 150 ms turns the arrow from its starting -90.
			detailsArrow?.RotateTo(90, 150);
			if (detailsView != null)
			{
				detailsView.IsShowing = true;
			}
		}

		void ShowMapView()
		{
			// Returns the arrow to -90, its rotation when created, and slides the panel closed.
			detailsArrow?.RotateTo(-90, 150);
			if (detailsView != null)
			{
				detailsView.IsShowing = false;
			}
		}

		/// <summary>
		/// Static, so the drawer instance is passed in as the binding source for
		/// IsCloseButtonVisible. The tap command, by contrast, binds to CloseDrawerCommand on the
		/// inherited binding context.
		/// </summary>
		private static View CreateCloseButton(TopDrawerView topDrawerViewInstance)
		{
			var closingTap = new TapGestureRecognizer();
			closingTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseDrawerCommand");

			var closeButtonContentView = new ContentView
			{
				Padding = new Thickness(0, 15, 15, 0),
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				AutomationId = "btnClose",
				Content = new ColorableImage
				{
					ColorableImageSource = new ColorableImageSource("IconClose.png"),
					TintColor = ColorPalette.Black,
					HeightRequest = 16,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End
				}
			};

			closeButtonContentView.GestureRecognizers.Add(closingTap);

			closeButtonContentView.SetBinding(IsVisibleProperty,
				new Binding("IsCloseButtonVisible", BindingMode.TwoWay, source: topDrawerViewInstance));

			return closeButtonContentView;
		}

		private View CreateButtons()
		{
			// Cleared first so that, when DetailsAreVisible is false, no arrow from an earlier
			// build is left for ShowDetailsView to rotate.
			detailsArrow = null;

			Layout<View> buttonView = CreateButtonsContainer();
			foreach (var externalButton in CreateExternalButtons())
			{
				buttonView.Children.Add(externalButton);
			}

			var internalButtonView = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = 10
				};
			// The ReverseBooleanConverter hides the whole internal group when
			// IsExternallySharedContent is true, leaving only the external buttons and the toggle.
			internalButtonView.SetBinding(IsVisibleProperty, "IsExternallySharedContent",
					converter: new ReverseBooleanConverter());
			// Kept so that UpdateSubviews can clear and refill this same container.
			internalButtonContainer = internalButtonView;
			internalButtons = CreateInternalButtons();
			foreach (var internalButton in internalButtons)
			{
				internalButtonView.Children.Add(internalButton);
			}

			buttonView.Children.Add(internalButtonView);

			if (DetailsAreVisible)
			{
				AddDetailsContainer(buttonView);
			}

			return buttonView;
		}

		private View CreateLabelAndIcon()
		{
			detailsArrow = null;

			Layout<View> iconTextView = CreateLabelAndIconContainer();

			var label = CreateExternalLabel();
			var icon = CreateExternalIcon();

			iconTextView.Children.Add(icon);
			iconTextView.Children.Add(label);

			if (DetailsAreVisible)
			{
				AddIconTextDetailsContainer(iconTextView);
			}

			return iconTextView;
		}

		/// <summary>
		/// The toggle is pushed to the right end by EndAndExpand. A tap runs ToggleDetailsCommand
		/// on the binding context, and the label follows this view's DetailsText.
		/// </summary>
		private void AddDetailsContainer(Layout<View> buttonView)
		{
			var detailsContainer = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness(0, 0, 15, 0)
			};

			var tapRecogToggleDetailsContainer = new TapGestureRecognizer();
			tapRecogToggleDetailsContainer.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleDetailsCommand");
			detailsContainer.GestureRecognizers.Add(tapRecogToggleDetailsContainer);
			detailsContainer.SetBinding(IsVisibleProperty,
				new Binding(DetailsAreVisibleProperty.PropertyName, source: this));

			var detailsLabel = new Label
			{
				TextColor = ColorPalette.PrimaryAppColor,
				FontFamily = CustomFontFamily.Bolder,
				FontSize = FontHelper.Small,
				AutomationId = "btnDetails"
			};
			detailsLabel.SetBinding(Label.TextProperty, new Binding("DetailsText", BindingMode.TwoWay, source: this));
			detailsLabel.Effects.Add(new TextAutoFontSizeEffect());
			detailsLabel.LineBreakMode = LineBreakMode.NoWrap;
			detailsContainer.Children.Add(detailsLabel);

			// Starts at -90 so that ShowMapView's target matches the initial state; this field is
			// what ShowDetailsView and ShowMapView rotate.
			detailsArrow = new ColorableImage
			{
				ColorableImageSource = new ColorableImageSource("IconToolbarBack.png"),
				TintColor = ColorPalette.PrimaryAppColor,
				HeightRequest = 16,
				Rotation = -90
			};
			detailsContainer.Children.Add(detailsArrow);

			buttonView.Children.Add(detailsContainer);
		}

		/// <summary>
		/// Same toggle as AddDetailsContainer, appended to the icon-and-text row instead. Whichever
		/// builder runs last owns detailsArrow.
		/// </summary>
		private void AddIconTextDetailsContainer(Layout<View> iconTextView)
		{
			var detailsContainer = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness(0, 0, 15, 0)
			};

			var tapRecogToggleDetailsContainer = new TapGestureRecognizer();
			tapRecogToggleDetailsContainer.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleDetailsCommand");
			detailsContainer.GestureRecognizers.Add(tapRecogToggleDetailsContainer);
			detailsContainer.SetBinding(IsVisibleProperty,
				new Binding(DetailsAreVisibleProperty.PropertyName, source: this));

			var detailsLabel = new Label
			{
				TextColor = ColorPalette.PrimaryAppColor,
				FontFamily = CustomFontFamily.Bolder,
				FontSize = FontHelper.Small,
				AutomationId = "btnDetails"
			};
			detailsLabel.SetBinding(Label.TextProperty, new Binding("DetailsText", BindingMode.TwoWay, source: this));
			detailsLabel.Effects.Add(new TextAutoFontSizeEffect());
			detailsLabel.LineBreakMode = LineBreakMode.NoWrap;
			detailsContainer.Children.Add(detailsLabel);

			detailsArrow = new ColorableImage
			{
				ColorableImageSource = new ColorableImageSource("IconToolbarBack.png"),
				TintColor = ColorPalette.PrimaryAppColor,
				HeightRequest = 16,
				Rotation = -90
			};
			detailsContainer.Children.Add(detailsArrow);

			iconTextView.Children.Add(detailsContainer);
		}

		private void ActiveAlertStateService_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the alert text move the margin; any other property change from the
			// service is ignored.
			if (e.PropertyName == nameof(IActiveAlertStateService.ActiveAlertNotificationText))
			{
				SetDrawerMargin();
			}
		}

		private void SetDrawerMargin()
		{
			// Marshals to the main thread so the margin is always set there, whichever thread
			// raised the change. Null or empty text gives 15 on every side; any other text gives a
			// top of 70 and 15 elsewhere.
			uiThreadInvocationService.InvokeOnMainThreadAsync(() =>
			{
				if (string.IsNullOrEmpty(ActiveAlertStateService?.ActiveAlertNotificationText))
				{
					Margin = new Thickness(15);
				}
				else
				{
					Margin = new Thickness(15, 70, 15, 15);
				}
			});
		}

		public static BindableProperty ShowDetailsProperty = BindableProperty.Create(nameof(ShowDetails),
			typeof(bool), typeof(TopDrawerView), default(bool), BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				// True slides details open and turns the arrow to 90; false closes them and
				// returns it to -90. The default is false and the callback fires only on a change,
				// so the initial state matches the arrow's starting rotation.
				if ((bool)newValue)
				{
					((TopDrawerView)bindable).ShowDetailsView();
				}
				else
				{
					((TopDrawerView)bindable).ShowMapView();
				}
			});

		/// <summary>
		/// Defaults to a localized string, so the toggle label has text even when nothing sets
		/// DetailsText.
		/// </summary>
		public static BindableProperty DetailsTextProperty = BindableProperty.Create(nameof(DetailsText),
			typeof(string), typeof(TopDrawerView), StringResources.VehicleReadSegmentDetails, BindingMode.OneWay);

		public static BindableProperty DetailsAreVisibleProperty = BindableProperty.Create(nameof(DetailsAreVisible),
			typeof(bool), typeof(TopDrawerView), true, BindingMode.OneWay);

		public static BindableProperty ButtonsAndDetailsRowIsVisisbleProperty =
			BindableProperty.Create(nameof(ButtonsAndDetailsRowIsVisisble), typeof(bool), typeof(TopDrawerView), true,
				BindingMode.OneWay);

		public static BindableProperty IconAndTextDetailsRowIsVisisbleProperty =
			BindableProperty.Create(nameof(IconAndTextDetailsRowIsVisisble), typeof(bool), typeof(TopDrawerView), false,
				BindingMode.OneWay);

		public static BindableProperty IsCloseButtonVisibleProperty =
			BindableProperty.Create(nameof(IsCloseButtonVisible), typeof(bool), typeof(TopDrawerView), true,
				BindingMode.OneWay);

		/// <summary>
		/// Holds the buttons from the latest CreateInternalButtons call, replaced on each build or
		/// UpdateSubviews.
		/// </summary>
		protected IEnumerable<View> internalButtons;
		private readonly IThreadInvocationHelper uiThreadInvocationService;
		/// <summary>
		/// Null until DrawDetailsView runs, which happens only when details are visible or
		/// UpdateSubviews is called.
		/// </summary>
		private DrawerSlideView detailsView;
		private IActiveAlertStateService _activeAlertStateService;
		/// <summary>
		/// The arrow of the most recently built details toggle, or null when none was built.
		/// </summary>
		private View detailsArrow;
		private Grid innerGrid;
		private StackLayout internalButtonContainer;

		/// <summary>
		/// Its constructor never calls LayoutDrawerView, so this drawer has only the base grid's
		/// background, margin and bindings, and no children.
		/// </summary>
		public class EmptyDrawerView : TopDrawerView
		{
			public EmptyDrawerView(DeviceInformationServiceBase display)
			{
			}

			protected override View CreateSummary()
			{
				return new StackLayout();
			}

			protected override View CreateDetails()
			{
				return new ScrollView();
			}
		}
	}
}
