/*
 * Builds a table row with a tail-truncated title on the left and, on the right, either a chevron
 * disclosure image, a tinted embedded icon or an empty image. Changes to the bound IconFileName or
 * IsVisible values rebuild the whole View through UpdateLayout. UpdateLayout first picks the icon
 * in SetIcon, then places the title and icon into a fresh padded grid. When IsVisible is false,
 * the row collapses to a zero-height stack instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
	public partial class LabelIconCell : ViewCell
	{
		public const int CellHeight = 44;
		public const int CellPadding = 15;

		#region Bindable Properties
		public static BindableProperty CellTitleProperty { get; } = BindableProperty.Create("Text",
			 typeof(string),
			 typeof(LabelIconCell),
			 string.Empty,
			 BindingMode.OneWay,
			 propertyChanged: (bindable, oldValue, newValue) => ((LabelIconCell)bindable).TitleLabel.Text = (string)newValue);

		/// <summary>
		/// Each distinct file name rebuilds the entire grid, not just the icon.
		/// </summary>
		public static BindableProperty IconFileNameProperty { get; } = BindableProperty.Create("IconFileName",
																typeof(string),
																typeof(LabelIconCell),
																string.Empty,
																BindingMode.OneWay,
																propertyChanged: (bindable, oldValue, newValue) =>
																 {
																	 ((LabelIconCell)bindable).IconFileName = (string)newValue;
																	 ((LabelIconCell)bindable).UpdateLayout();
																 });

		/// <summary>
		/// Switching back to true after false rebuilds the grid with a freshly created icon.
		/// </summary>
		public static BindableProperty IsVisibleProperty { get; } = BindableProperty.Create("IsVisible",
				typeof(bool),
				typeof(LabelIconCell),
				true,
				BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				 {
					 ((LabelIconCell)bindable).IsVisible = (bool)newValue;
					 ((LabelIconCell)bindable).UpdateLayout();
				 });

		public static BindableProperty StyleIdProperty { get; } = BindableProperty.Create("StyleId",
			 typeof(string),
			 typeof(LabelIconCell),
			 string.Empty,
			 BindingMode.OneWay,
			 propertyChanged: (bindable, oldValue, newValue) => ((LabelIconCell)bindable).TitleLabel.StyleId = (string)newValue);

		#endregion

		private bool showDisclosure = false;
		private Color iconColor;

		/// <summary>
		/// Only the disclosure mode builds the layout here. Without it, View is first built when
		/// IconFileName or IsVisible changes from its default.
		/// </summary>
		public LabelIconCell(bool showDisclosure = true)
		{
			iconColor = ColorPalette.IconGray;
			this.showDisclosure = showDisclosure;

			TitleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = FontHelper.DeviceWidthMedium,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			if (this.showDisclosure)
				UpdateLayout();
		}
		public Image Icon
		{
			get => _icon;
			set
			{
				if (Equals(_icon, value))
				{
					return;
				}

				_icon = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Read only when SetIcon creates a tinted icon, so a new colour appears after the next
		/// layout rebuild rather than at once.
		/// </summary>
		public Color IconColor
		{
			get => iconColor;
			set
			{
				if (iconColor == value)
				{
					return;
				}

				iconColor = value;
				OnPropertyChanged();
			}
		}

		public string IconFileName
		{
			get => (string)GetValue(IconFileNameProperty);
			set
			{
				if (string.Equals(IconFileName, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(IconFileNameProperty, value);
				OnPropertyChanged();
			}
		}
		public bool IsVisible
		{
			get => (bool)GetValue(IsVisibleProperty);
			set
			{
				if (IsVisible == value)
				{
					return;
				}

				SetValue(IsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		Image _icon;
		public Label TitleLabel
		{
			get => _titleLabel;
			set
			{
				if (Equals(_titleLabel, value))
				{
					return;
				}

				_titleLabel = value;
				OnPropertyChanged();
			}
		}
		Label _titleLabel;

		public string Title
		{
			get => (string)GetValue(CellTitleProperty);
			set
			{
				if (string.Equals(Title, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(CellTitleProperty, value);
				OnPropertyChanged();
			}
		}
		private void SetIcon()
		{
			// A disclosure chevron takes precedence, so IconFileName is ignored in that mode.
			if (showDisclosure)
			{
				Icon = new ChevronImage(LayoutOptions.End);
			}
			else
			{
				if (String.IsNullOrWhiteSpace(IconFileName))
				{
					// Null, empty or whitespace names yield a blank image, so the auto-width icon
					// column still gets a child.
					Icon = new Image();
				}
				else
				{
					Icon = new ColorableImage
					{
						ColorableImageSource = new ColorableImageSource(IconFileName),
						TintColor = IconColor,
						Aspect = Aspect.AspectFit,
						HeightRequest = 22,
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.Center
					};
				}
			}
		}

		private void UpdateLayout()
		{
			// Each call creates a new Icon and a new grid, while the same TitleLabel instance is
			// placed into every rebuilt grid.
			if (IsVisible)
			{
				SetIcon();
				// Five columns: a 15-unit margin, the star-width title, a 15-unit gap, the
				// auto-width icon and a 15-unit margin. The star rows above and below centre the
				// auto-height middle row vertically.
				var grid = new Grid
				{
					Padding = 0,
					Margin = 0,
					RowSpacing = 0,
					ColumnSpacing = 0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions = new RowDefinitionCollection
					{
						new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
						new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
						new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
					},
					ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition{Width = new GridLength(CellPadding, GridUnitType.Absolute)},
						new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
						new ColumnDefinition{Width = new GridLength(CellPadding, GridUnitType.Absolute)},
						new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)},
						new ColumnDefinition{Width = new GridLength(CellPadding, GridUnitType.Absolute)},
					}
				};
				// Both children go in row 1, the auto-height row between the two star rows.
				grid.Children.Add(TitleLabel, 1, 1);
				grid.Children.Add(Icon, 3, 1);
				View = grid;
			}
			else
			{
				View = new StackLayout
				{
					HeightRequest = 0 // just set it to be 0 so we dont see it since you can't actually change ViewCells visibility it seems
				};
			}
		}
	}
}
