/*
 * Builds a tappable button out of a one-cell Grid that stacks a rounded-corner background, a
 * label-and-icon row, and a transparent Button on top to catch taps. Bindable properties
 * registered in the static constructor push new text and icon values into the child Label and
 * Image through their change callbacks. A tap runs a short fade animation and then executes the
 * bound ButtonTappedCommand. The alignment argument decides the order, orientation and font size
 * of label and icon.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace DalleVik.Portable
{
	public class ButtonWithTextAndIcon : Grid
	{
		/// <summary>
		/// Backing slots for the registered bindable properties, assigned once in the static
		/// constructor and exposed read-only through the public getters below.
		/// </summary>
		static BindableProperty buttonIconImageSourceProperty { get; set; }
		static BindableProperty buttonLabelTextProperty { get; set; }
		static BindableProperty buttonTappedCommandProperty { get; set; }

		Label buttonLabel;
		Image buttonIcon;

		public static BindableProperty ButtonIconImageSourceProperty { get { return buttonIconImageSourceProperty; } }
		public static BindableProperty ButtonLabelTextProperty { get { return buttonLabelTextProperty; } }
		public static BindableProperty ButtonTappedCommandProperty { get { return buttonTappedCommandProperty; } }

		public CommandEx ButtonTappedCommand
		{
			get { return (CommandEx)GetValue(ButtonTappedCommandProperty); }
			set
			{
				// Returns early on the same reference, so rebinding an unchanged command raises no
				// extra change notification.
				if (ButtonTappedCommand == value)
					return;
				SetValue(ButtonTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}

		public ImageSource ButtonIconImageSource
		{
			get { return (ImageSource)GetValue(ButtonIconImageSourceProperty); }
			set
			{
				if (ButtonIconImageSource == value)
					return;
				SetValue(ButtonIconImageSourceProperty, value);
				OnPropertyChanged();
			}
		}
		public string ButtonLabelText
		{
			get { return (string)GetValue(ButtonLabelTextProperty); }
			set
			{
				// Ordinal comparison, so "OK" and "ok" count as different and the new text is
				// applied.
				if (string.Equals(ButtonLabelText, value, StringComparison.Ordinal))
					return;
				SetValue(ButtonLabelTextProperty, value);
				OnPropertyChanged();
			}
		}

		static ButtonWithTextAndIcon()
		{
			// The change callback copies each new ImageSource onto the child Image; the default is
			// null.
			buttonIconImageSourceProperty = BindableProperty.Create<ButtonWithTextAndIcon, ImageSource>(
				p => p.ButtonIconImageSource, null, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
			{
				var ctrl = (ButtonWithTextAndIcon)bindable;
				ctrl.buttonIcon.Source = newValue;
			});
			// Defaults to an empty string; the callback writes each new value into the child
			// Label's Text.
			buttonLabelTextProperty = BindableProperty.Create<ButtonWithTextAndIcon, string>(
				p => p.ButtonLabelText, string.Empty, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
			{
				var ctrl = (ButtonWithTextAndIcon)bindable;
				ctrl.buttonLabel.Text = newValue;
			});
			// Has no change callback, because the command is only read when a tap finishes
			// animating.
			buttonTappedCommandProperty = BindableProperty.Create<ButtonWithTextAndIcon, CommandEx>(
				p => p.ButtonTappedCommand, null, BindingMode.OneWay);
		}

		public ButtonWithTextAndIcon(ButtonWithTextAndIconTextAlignment alignment, bool topLeft, bool topRight,
			bool bottomLeft, bool bottomRight)
		{
			Padding = new Thickness(0);
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			RowSpacing = 0;
			ColumnSpacing = 0;

			// A single star row and column make all three children share cell 0,0 and overlap.
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
			};

			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
			};

			var stackLayout = new StackLayout
			{
				Padding = new Thickness(10),
				Spacing = 6,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// The four flags pass through to the background and choose which corners are rounded.
			var background = new BackgroundWithRoundedCorners(ColorPalette.PrimaryAppColor, topLeft, topRight, bottomLeft,
				bottomRight);

			buttonLabel = new Label
			{
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = ColorPalette.White,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof (Button)),
				FontFamily = CustomFontFamily.RegularHeavy
			};
			buttonIcon = new Image
			{
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 28
			};

			// The command runs AnimateButton, and the invisible Button covering the cell receives
			// the tap instead of the label or icon.
			var tapHandler = new CommandEx(AnimateButton);
			var tapToTransparentButton = new Button
			{
				BorderColor = ColorPalette.Transparent,
				BackgroundColor = ColorPalette.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Command = tapHandler
			};

			// Left puts the label first, filling the width and pushing the icon to the end; Right
			// centers icon then label; Bottom stacks them vertically with a Micro, non-wrapping
			// label. Any other value adds neither label nor icon to the stack.
			if (alignment == ButtonWithTextAndIconTextAlignment.Left)
			{
				buttonLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				buttonIcon.HorizontalOptions = LayoutOptions.End;
				stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
				stackLayout.Children.Add(buttonLabel);
				stackLayout.Children.Add(buttonIcon);
			}
			else if (alignment == ButtonWithTextAndIconTextAlignment.Right)
			{
				stackLayout.HorizontalOptions = LayoutOptions.Center;
				stackLayout.Children.Add(buttonIcon);
				stackLayout.Children.Add(buttonLabel);
			}
			else if (alignment == ButtonWithTextAndIconTextAlignment.Bottom)
			{
				stackLayout.Padding = new Thickness(0);
				stackLayout.Spacing = 4;
				stackLayout.Orientation = StackOrientation.Vertical;
				stackLayout.HorizontalOptions = LayoutOptions.Center;
				stackLayout.VerticalOptions = LayoutOptions.Center;
				buttonLabel.FontAttributes = FontAttributes.None;
				buttonLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof (Label));
				buttonLabel.LineBreakMode = LineBreakMode.NoWrap;
				stackLayout.Children.Add(buttonIcon);
				stackLayout.Children.Add(buttonLabel);
			}
			// Insertion order sets the stacking, so the transparent Button, added last, lies on
			// top and gets the touches.
			Children.Add(background, 0, 0);
			Children.Add(stackLayout, 0, 0);
			Children.Add(tapToTransparentButton, 0, 0);
		}

		async Task AnimateButton()
		{
			// The label fade is started without awaiting, so it runs alongside the icon's: label
			// to 0.5 in 100 ms, icon in 150 ms, then both back to 1 in 150 ms.
			var fadeAnimations1 = buttonLabel.FadeTo(0.5, 100);
			await buttonIcon.FadeTo(0.5, 150);
			var fadeAnimations2 = buttonLabel.FadeTo(1, 150);
			await buttonIcon.FadeTo(1, 150);
			// Runs after the icon has faded back (about 300 ms), passing the control itself as the
			// parameter; the label fade tasks are then waited on.
			ButtonTappedCommand.Execute(this);
			Task.WaitAll(new[] { fadeAnimations1, fadeAnimations2 });
		}

		/// <summary>
		/// Builds a box in the primary app color that fills its cell.
		/// </summary>
		BoxView CreateBoxView()
		{
			return new BoxView
			{
				BackgroundColor = ColorPalette.PrimaryAppColor,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
		}
	}
}
