/*
 * Builds the ride-details grid in code: converters and styles go into Resources, row 0 holds an
 * editable notes Editor or a read-only Label, row 1 a border, and row 2 a stats grid whose cells
 * the static helpers create and place.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using DalleVik.Portable.ViewModels;

namespace DalleVik.Portable.Pages
{
	public partial class ActiveRideDetailsView : Grid
	{
		/// <summary>
		/// The elevation cells and the second stats row's height all bind to ShowElevation; the
		/// height goes through boolToAbsoluteGridHeightConverter with parameter "55".
		/// </summary>
		private void InitializeComponent()
		{
			var reverseBooleanConverter = new ReverseBooleanConverter();
			var rideDurationConverter = new RideDurationSecondsToHrsMinConverter { DisplayIfNull = "--" };
			var rideDistanceConverter = new RideDistanceWithUnitsConverter { DisplayIfNull = "--" };
			var speedConverter = new SpeedConverter { DisplayIfNull = "--" };
			var userUnitsConverter = UserUnitsConverter.CreateForElevation();
			var boolToAbsoluteGridHeightConverter = new BoolToAbsoluteGridHeightConverter();

			Padding = new Thickness(0);
			Margin = new Thickness(0);
			ColumnSpacing = 0;
			RowSpacing = 0;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.Start;
			AutomationId = "activeRideDetailsView";

			Resources.Add("reverseBooleanConverter", reverseBooleanConverter);
			Resources.Add("rideDurationSecondsToHrsMinConverter", rideDurationConverter);
			Resources.Add("rideDistanceWithUnitsConverter", rideDistanceConverter);
			Resources.Add("speedConverter", speedConverter);
			Resources.Add("userUnitsConverter", userUnitsConverter);
			Resources.Add("boolToAbsoluteGridHeightConverter", boolToAbsoluteGridHeightConverter);

			var valueLabelStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = CustomFontFamily.None },
					new Setter { Property = Label.FontSizeProperty, Value = FontHelper.BodyText },
					new Setter { Property = Label.TextColorProperty, Value = ColorPalette.Black },
					new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation }
				}
			};
			Resources.Add("ValueLabelStyle", valueLabelStyle);

			var descLabelStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = CustomFontFamily.None },
					new Setter { Property = Label.FontSizeProperty, Value = FontHelper.LabelText },
					new Setter { Property = Label.TextColorProperty, Value = ColorPalette.Gray },
					new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation }
				}
			};
			Resources.Add("DescLabelStyle", descLabelStyle);

			var iconStyle = new Style(typeof(ColorableImage))
			{
				Setters =
				{
					new Setter { Property = ColorableImage.TintColorProperty, Value = ColorPalette.Black },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0, 15, 10, 0) },
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 20d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start }
				}
			};
			Resources.Add("IconStyle", iconStyle);

			var labelLayoutStyle = new Style(typeof(StackLayout))
			{
				Setters =
				{
					new Setter { Property = StackLayout.SpacingProperty, Value = 0d },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical }
				}
			};
			Resources.Add("LabelLayoutStyle", labelLayoutStyle);

			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var backgroundBoxView = new BoxView
			{
				AutomationId = "backgroundBoxView",
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			backgroundBoxView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReadOnly", converter: reverseBooleanConverter));
			Grid.SetRow(backgroundBoxView, 0);
			Children.Add(backgroundBoxView);

			var notesEditor = new Editor
			{
				AutomationId = "edtNotes",
				AutoSize = EditorAutoSizeOption.TextChanges,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = Color.White,
				Placeholder = Translate("RideDrawerViewNotesPlaceHolder"),
				Margin = new Thickness(20, 15),
				MaxLength = 4000,
				FontSize = FontHelper.BodyText,
				PlaceholderColor = ColorPalette.Gray
			};
			notesEditor.SetBinding(Editor.TextProperty, new Binding("Ride.Description"));
			notesEditor.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReadOnly", converter: reverseBooleanConverter));
			Grid.SetRow(notesEditor, 0);
			notesEditor.Effects.Add(new RemoveEntryUnderlineEffect());
			Children.Add(notesEditor);

			var notesLabel = new Label
			{
				AutomationId = "edtNotesLabel",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(20, 15),
				FontSize = FontHelper.BodyText
			};
			notesLabel.SetBinding(Label.TextProperty, new Binding("Ride.Description"));
			notesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowReadonlyNotes"));
			Grid.SetRow(notesLabel, 0);
			Children.Add(notesLabel);

			var notesBorder = new BorderLine { VerticalOptions = LayoutOptions.Start };
			Grid.SetRow(notesBorder, 1);
			Children.Add(notesBorder);

			var statsGrid = new Grid
			{
				Margin = new Thickness(20, 0, 20, 0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			Grid.SetRow(statsGrid, 2);

			statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
			statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

			statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
			var elevationRow = new RowDefinition();
			elevationRow.SetBinding(RowDefinition.HeightProperty, new Binding("ShowElevation", converter: boolToAbsoluteGridHeightConverter, converterParameter: "55"));
			statsGrid.RowDefinitions.Add(elevationRow);
			statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
			statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
			statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });

			statsGrid.Children.Add(CreateIcon("IconDistance.png", iconStyle, 0, 0));

			statsGrid.Children.Add(CreateLabelLayout(labelLayoutStyle, new Thickness(0, 15), 1, 0,
				CreateValueLabel("lblDistanceValue", valueLabelStyle, "TotalRideDistance", rideDistanceConverter),
				CreateDescLabel("lblDistanceDesc", descLabelStyle, "RideDrawerViewDistanceDescription")));

			var elevationIcon = CreateIcon("IconElevation.png", iconStyle, 2, 0);
			elevationIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowElevation"));
			statsGrid.Children.Add(elevationIcon);

			var elevationChangeLayout = CreateLabelLayout(labelLayoutStyle, new Thickness(0, 15), 3, 0,
				CreateValueLabel("lblElevationChangeValue", valueLabelStyle, "ElevationChange", userUnitsConverter),
				CreateDescLabel("lblElevationChangeDesc", descLabelStyle, "RideDrawerViewElevationDescription"));
			elevationChangeLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowElevation"));
			statsGrid.Children.Add(elevationChangeLayout);

			var minElevationLayout = CreateLabelLayout(labelLayoutStyle, new Thickness(0, 0, 0, 15), 1, 1,
				CreateValueLabel("lblMinElevationValue", valueLabelStyle, "MinElevation", userUnitsConverter),
				CreateDescLabel("lblMinElevationDesc", descLabelStyle, "RideDrawerViewMinElevationDescription"));
			minElevationLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowElevation"));
			statsGrid.Children.Add(minElevationLayout);

			var maxElevationLayout = CreateLabelLayout(labelLayoutStyle, new Thickness(0, 0, 0, 15), 3, 1,
				CreateValueLabel("lblMaxElevationValue", valueLabelStyle, "MaxElevation", userUnitsConverter),
				CreateDescLabel("lblMaxElevationDesc", descLabelStyle, "RideDrawerViewMaxElevationDescription"));
			maxElevationLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowElevation"));
			statsGrid.Children.Add(maxElevationLayout);

			statsGrid.Children.Add(CreateBorder(2));

			statsGrid.Children.Add(CreateIcon("IconSpeed.png", iconStyle, 0, 3));

			statsGrid.Children.Add(CreateLabelLayout(labelLayoutStyle, new Thickness(0, 15), 1, 3,
				CreateValueLabel("lblAvgSpeedValue", valueLabelStyle, "AverageSpeed", speedConverter),
				CreateDescLabel("lblAvgSpeedDesc", descLabelStyle, "RideDrawerViewSpeedAverageDescription")));

			statsGrid.Children.Add(CreateBorder(4));

			statsGrid.Children.Add(CreateIcon("IconDuration.png", iconStyle, 0, 5));

			statsGrid.Children.Add(CreateLabelLayout(labelLayoutStyle, new Thickness(0, 15), 1, 5,
				CreateValueLabel("lblTotalDurationValue", valueLabelStyle, "TotalRideDurationInSeconds", rideDurationConverter),
				CreateDescLabel("lblTotalDurationDesc", descLabelStyle, "RideDrawerViewDurationTotalDescription")));

			statsGrid.Children.Add(CreateLabelLayout(labelLayoutStyle, new Thickness(0, 0, 0, 15), 1, 6,
				CreateValueLabel("lblMovingDurationValue", valueLabelStyle, "MovingRideDurationInSeconds", rideDurationConverter),
				CreateDescLabel("lblMovingDurationDesc", descLabelStyle, "RideDrawerViewDurationActiveDescription")));

			statsGrid.Children.Add(CreateLabelLayout(labelLayoutStyle, new Thickness(0, 0, 0, 15), 3, 6,
				CreateValueLabel("lblStoppedDurationValue", valueLabelStyle, "StoppedRideDurationInSeconds", rideDurationConverter),
				CreateDescLabel("lblStoppedDurationDesc", descLabelStyle, "RideDrawerViewDurationPausedDescription")));

			Children.Add(statsGrid);
		}

		private static string Translate(string key)
		{
			// TranslateExtension is used outside XAML by calling ProvideValue directly with a null
			// service provider.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private static ColorableImage CreateIcon(string source, Style style, int column, int row)
		{
			var icon = new ColorableImage { Style = style };
			icon.SetValue(ColorableImage.ColorableImageSourceProperty, (ColorableImageSource)source);
			Grid.SetColumn(icon, column);
			Grid.SetRow(icon, row);
			return icon;
		}

		/// <summary>
		/// The value label is added first, so it sits above its description.
		/// </summary>
		private static StackLayout CreateLabelLayout(Style style, Thickness margin, int column, int row, Label valueLabel, Label descLabel)
		{
			var layout = new StackLayout { Style = style, Margin = margin };
			Grid.SetColumn(layout, column);
			Grid.SetRow(layout, row);
			layout.Children.Add(valueLabel);
			layout.Children.Add(descLabel);
			return layout;
		}

		private static Label CreateValueLabel(string automationId, Style style, string path, IValueConverter converter)
		{
			var label = new Label { AutomationId = automationId, Style = style };
			label.SetBinding(Label.TextProperty, new Binding(path, converter: converter));
			return label;
		}

		private static Label CreateDescLabel(string automationId, Style style, string textKey)
		{
			return new Label { AutomationId = automationId, Style = style, Text = Translate(textKey) };
		}

		/// <summary>
		/// Spans columns 1 to 3, so icon column 0 gets no divider.
		/// </summary>
		private static BorderLine CreateBorder(int row)
		{
			var border = new BorderLine();
			Grid.SetColumn(border, 1);
			Grid.SetColumnSpan(border, 3);
			Grid.SetRow(border, row);
			return border;
		}
	}
}
