/*
 * Draws a checkbox by stacking a background box, a rounded border frame and a tinted checkmark
 * image in an absolute layout. If constructed with isAlwaysChecked false, the three layers bind to
 * EnableCheckbox, so setting it shows the checkmark, fills the background and hides the border;
 * otherwise the checked look is fixed.
 */
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class Checkbox : AbsoluteLayout
    {
		public static readonly BindableProperty EnableCheckboxProperty =
			BindableProperty.Create(nameof(EnableCheckbox), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay);

		public bool EnableCheckbox
		{
			get => (bool)GetValue(EnableCheckboxProperty);
			set
			{
				// Returning on an equal value avoids a redundant change notification.
				if (EnableCheckbox == value)
					return;

				SetValue(EnableCheckboxProperty, value);
				OnPropertyChanged(nameof(EnableCheckbox));
			}
		}

		/// <summary>
		/// Null colours fall back to a black checkmark and border and a transparent background.
		/// </summary>
		public Checkbox(bool isAlwaysChecked = true, Color? backgroundColor = null, Color? checkmarkColor = null, Color? borderColor = null)
		{
			var checkmarkImage = new ColorableImage
			{
				AutomationId = "imgCheckmark",
				ColorableImageSource = new ColorableImageSource("IconCheckmark.png"),
				TintColor = checkmarkColor ?? Color.Black,
				BindingContext = this
			};

			var border = new Frame
			{
				AutomationId = "checkboxFrame",
				BackgroundColor = Color.Transparent,
				BorderColor = borderColor ?? Color.Black,
				CornerRadius = 4,
				HasShadow = false,
				BindingContext = this
			};

			var background = new BoxView
			{
				AutomationId = "checkboxBackground",
				BackgroundColor = backgroundColor ?? Color.Transparent,
				CornerRadius = 4,
				BindingContext = this
			};

			if (!isAlwaysChecked)
			{
				checkmarkImage.SetBinding(IsVisibleProperty, "EnableCheckbox");
				// While checked the background takes the given colour; while unchecked it is
				// transparent.
				background.SetBinding(BackgroundColorProperty, "EnableCheckbox",
					converter: new SourceToTargetTypeConverter<bool, Color>(b => b ? backgroundColor ?? Color.Transparent : Color.Transparent));
				// The border does the reverse: it is transparent while checked and shown while
				// unchecked.
				border.SetBinding(Frame.BorderColorProperty, "EnableCheckbox",
					converter: new SourceToTargetTypeConverter<bool, Color>(b => b ? Color.Transparent : borderColor ?? Color.Black));
			}

			// With AbsoluteLayoutFlags.All these values are proportional: 0.5,0.5 centres a child
			// and 1,1 fills the control, so the checkmark's 0.82 takes 82% of each side.
			var rectangle = new Rectangle(0.5, 0.5, 1, 1);
			AbsoluteLayout.SetLayoutBounds(checkmarkImage, new Rectangle(0.5, 0.5, 0.82, 0.82));
			AbsoluteLayout.SetLayoutFlags(checkmarkImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(border, rectangle);
			AbsoluteLayout.SetLayoutFlags(border, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(background, rectangle);
			AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);

			// Add order sets the stacking, so the background is at the bottom and the checkmark on
			// top.
			Children.Add(background);
			Children.Add(border);
			Children.Add(checkmarkImage);
		}
    }
}
