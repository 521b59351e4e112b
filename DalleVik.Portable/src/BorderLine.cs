/*
 * A thin divider view. When IsHorizontal is true, it is 1 unit tall and fills the width; when
 * false, it is 1 unit wide and fills the height. Its color defaults to the palette's gray divider
 * color. Changing IsHorizontal reruns ConfigureLayout through the bindable property's changed
 * handler.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class BorderLine : BoxView
	{
		public static readonly BindableProperty BorderLineColorProperty = BindableProperty.Create(nameof(BorderLineColor), typeof(Color), typeof(BorderLine), ColorPalette.GrayDividerLine, BindingMode.OneWay, null, BorderLinePropertyChangedHandler);
		public static readonly BindableProperty IsHorizontalProperty = BindableProperty.Create(nameof(IsHorizontal), typeof(bool), typeof(BorderLine), true, BindingMode.OneWay, null, IsHorizontalPropertyChangedHandler);

		#region Properties

		public Color BorderLineColor
		{
			get
			{
				return (Color)GetValue(BorderLineColorProperty);
			}
			set
			{
				// Equal values return early, so no SetValue or notification happens.
				if (BorderLineColor == value)
					return;
				SetValue(BorderLineColorProperty, value);
				OnPropertyChanged(nameof(BorderLineColor));
			}
		}

		public bool IsHorizontal
		{
			get
			{
				return (bool)GetValue(IsHorizontalProperty);
			}
			set
			{
				if (IsHorizontal == value)
					return;
				SetValue(IsHorizontalProperty, value);
				OnPropertyChanged(nameof(IsHorizontal));
			}
		}

		#endregion

		public BorderLine() : this(true)
		{
		}

		/// <summary>
		/// Passing true matches the default, so the setter returns without running the changed
		/// handler. That is why ConfigureLayout is called explicitly below. Passing false makes it
		/// run twice, which has no further effect.
		/// </summary>
		public BorderLine(bool isHorizontal)
		{
			IsHorizontal = isHorizontal;
			BackgroundColor = BorderLineColor;
			ConfigureLayout();
		}

		#region Bindable Properties Changed Handlers

		static void BorderLinePropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			var borderLine = bindable as BorderLine;
			if (newValue != null)
				borderLine.Background = (Color)newValue;
		}

		static void IsHorizontalPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			var borderLine = bindable as BorderLine;
			borderLine.ConfigureLayout();
		}

		#endregion

		private void ConfigureLayout()
		{
			if (IsHorizontal == true)
			{
				HeightRequest = 1;
				HorizontalOptions = LayoutOptions.FillAndExpand;
			}
			else
			{
				WidthRequest = 1;
				VerticalOptions = LayoutOptions.FillAndExpand;
			}
		}
	}
}
