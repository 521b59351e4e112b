/*
 * Displays an image with an optional caption as a stack layout, and exposes bindable properties
 * whose change callbacks copy each new value into the inner ColorableImage or Label. The static
 * constructor builds the image-source and label-text properties from getter expressions. The color
 * and colorable-source properties come from static field initializers, which run before that
 * constructor body. Both the instance constructor and the TextAlignment setter call UpdateLayout,
 * which picks the orientation, label visibility and font.
 */
using System;
using System.Linq.Expressions;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
	public class IconCell : StackLayout
	{
		/// <summary>
		/// Candidate values for IconSize; the default size is SmallSize.
		/// </summary>
		public const int SmallSize = 24;
		public const int LargeSize = 40;
		public const int ExtraLargeSize = 60;

		/// <summary>
		/// Assigned once in the static constructor and read only through the static properties
		/// below.
		/// </summary>
		static BindableProperty iconImageSourceProperty;
		static BindableProperty iconLabelTextProperty;
		readonly ColorableImage iconImage;
		readonly Label iconLabel;
		IconCellTextAlignment textAlignment;
		int iconSize = SmallSize;

		public IconCell()
		{
			VerticalOptions = LayoutOptions.CenterAndExpand;
			HorizontalOptions = LayoutOptions.Center;

			// Only the height is requested, and AspectFit keeps the picture's ratio inside that
			// height.
			iconImage = new ColorableImage { Aspect = Aspect.AspectFit, HeightRequest = iconSize };
			iconLabel = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontFamily = CustomFontFamily.ItalicMedium
			};

			Children.Add(iconImage);
			Children.Add(iconLabel);

			// Applies the default alignment here, because the TextAlignment setter returns early
			// when the value is unchanged and would never lay out the default.
			UpdateLayout();
		}

		/// <summary>
		/// Bindings write through SetValue and bypass the CLR wrapper, so this callback is what
		/// forwards the tint to the image.
		/// </summary>
		public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconCell), Color.Transparent,
			propertyChanged: (bindable, oldValue, newValue) => ((IconCell)bindable).iconImage.TintColor = (Color)newValue);

		public static readonly BindableProperty IconColorableImageSourceProperty = BindableProperty.Create(nameof(IconColorableImageSource), typeof(ColorableImageSource), typeof(IconCell),
			propertyChanged: (bindable, oldValue, newValue) => ((IconCell)bindable).iconImage.ColorableImageSource = (ColorableImageSource)newValue);

		public Color IconColor
		{
			get => (Color)GetValue(IconColorProperty);
			set => SetValue(IconColorProperty, value);
		}

		public ColorableImageSource IconColorableImageSource
		{
			get => (ColorableImageSource)GetValue(IconColorableImageSourceProperty);
			set => SetValue(IconColorableImageSourceProperty, value);
		}

		public static BindableProperty IconImageSourceProperty
		{
			get
			{
				return iconImageSourceProperty;
			}
		}

		public static BindableProperty IconLabelTextProperty
		{
			get
			{
				return iconLabelTextProperty;
			}
		}

		public ImageSource IconImageSource
		{
			get
			{
				return (ImageSource)GetValue(IconImageSourceProperty);
			}

			set
			{
				// Skips an equal source, so a repeated assignment raises no change notice.
				if (IconImageSource == value)
					return;
				SetValue(IconImageSourceProperty, value);
				OnPropertyChanged();
			}
		}

		public string IconLabelText
		{
			get
			{
				return (string)GetValue(IconLabelTextProperty);
			}

			set
			{
				if (string.Equals(IconLabelText, value, StringComparison.Ordinal))
					return;
				SetValue(IconLabelTextProperty, value);
				OnPropertyChanged();
			}
		}

		public int IconSize
		{
			get
			{
				return iconSize;
			}

			set
			{
				if (iconSize == value)
					return;
				iconSize = value;
				OnPropertyChanged();
				// Only the image height follows the size; for example, setting 40 (LargeSize)
				// requests a 40-unit-tall image.
				iconImage.HeightRequest = iconSize;
			}
		}

		public IconCellTextAlignment TextAlignment
		{
			get
			{
				return textAlignment;
			}

			set
			{
				if (textAlignment == value)
					return;
				textAlignment = value;
				OnPropertyChanged();
				UpdateLayout();
			}
		}

		/// <summary>
		/// Bottom stacks the label under the image, Right places it beside the image in a regular
		/// medium font at Medium size, and None only hides the label without changing the
		/// orientation. Bottom does not reset the font, so after Right the label keeps Right's font
		/// and size.
		/// </summary>
		void UpdateLayout()
		{
			switch (textAlignment)
			{
				case IconCellTextAlignment.None:
					iconLabel.IsVisible = false;
					break;

				case IconCellTextAlignment.Bottom:
					iconLabel.IsVisible = true;

					Orientation = StackOrientation.Vertical;

					iconLabel.HorizontalOptions = LayoutOptions.Center;
					iconLabel.VerticalOptions = LayoutOptions.Start;
					break;

				case IconCellTextAlignment.Right:
					iconLabel.IsVisible = true;
					iconLabel.FontFamily = CustomFontFamily.RegularMedium;
					iconLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

					Orientation = StackOrientation.Horizontal;

					iconLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
					iconLabel.VerticalOptions = LayoutOptions.Center;
					break;
			}
		}

		/// <summary>
		/// Each property is named by a lambda over its getter, which is found by reflecting on the
		/// accessor name, and each lambda has its own parameter. The one-way mode and change
		/// callback push values into the child control.
		/// </summary>
		static IconCell()
		{
			var ctrl = Expression.Parameter(typeof(IconCell), "ctrl");
			var ctrl2 = Expression.Parameter(typeof(IconCell), "ctrl");
			iconImageSourceProperty = BindableProperty.Create<IconCell, ImageSource>(
				Expression.Lambda<Func<IconCell, ImageSource>>
					(Expression.Property(ctrl, typeof(IconCell).GetMethod("get_IconImageSource", new Type[] { })), ctrl),
				default(ImageSource),
				BindingMode.OneWay,
				null,
				(bindable, oldValue, newValue) =>
				{
					var instance = (IconCell)bindable;
					instance.iconImage.Source = newValue;
				});

			iconLabelTextProperty = BindableProperty.Create<IconCell, string>(
				Expression.Lambda<Func<IconCell, string>>
					(Expression.Property(ctrl2, typeof(IconCell).GetMethod("get_IconLabelText", new Type[] { })), ctrl2),
				string.Empty,
				BindingMode.OneWay,
				null,
				(bindable, oldValue, newValue) =>
				{
					// Null or empty text still leaves the label visible; only TextAlignment.None
					// hides it.
					var instance = (IconCell)bindable;
					instance.iconLabel.Text = newValue;
				});
		}
	}
}
