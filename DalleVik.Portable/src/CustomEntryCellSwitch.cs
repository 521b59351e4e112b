/*
 * Builds a list cell with an icon and text label on the left and a switch pushed to the right, and
 * exposes three bindable properties for the text, the image and the switch state. Each property's
 * change callback copies the new value into the inner icon or switch, so values set through
 * SetValue or a binding reach the visible controls. The switch state flows both ways: toggling the
 * inner switch writes into SwitchToggledProperty. The icon image is also bound to the cell's whole
 * binding context through a converter.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;
namespace DalleVik.Portable {
	public class CustomEntryCellSwitch : ViewCell {
		static BindableProperty textProperty = BindableProperty.Create<CustomEntryCellSwitch, string>(ctrl => ctrl.icon.IconLabelText, string.Empty, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			(bindable as CustomEntryCellSwitch).icon.IconLabelText = newValue;
		});
		static BindableProperty iconSourceProperty = BindableProperty.Create<CustomEntryCellSwitch, ImageSource>(ctrl => ctrl.icon.IconImageSource, default(ImageSource), BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			(bindable as CustomEntryCellSwitch).icon.IconImageSource = newValue;
		});
		/// <summary>
		/// TwoWay by default so the value written from the Toggled handler below reaches a bound
		/// source; the change callback then sets IsToggled to the value it already holds.
		/// </summary>
		static BindableProperty switchToggledProperty = BindableProperty.Create<CustomEntryCellSwitch, bool>(ctrl => ctrl.switchCell.IsToggled, false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => {
			(bindable as CustomEntryCellSwitch).switchCell.IsToggled = newValue;
		});
		public static BindableProperty TextProperty {
			get { return textProperty; }
		}
		public static BindableProperty IconSourceProperty {
			get { return iconSourceProperty; }
		}
		public static BindableProperty SwitchToggledProperty {
			get { return switchToggledProperty; }
		}
		public string IconLabelText {
			get { return (string) GetValue (TextProperty); }
			// The ordinal check skips a redundant SetValue and notification; bindings call
			// SetValue themselves and bypass this setter.
			set {
				if (String.Equals (IconLabelText, value, StringComparison.Ordinal))
					return;
				SetValue (TextProperty, value);
				OnPropertyChanged ("IconLabelText");
			}
		}
		public ImageSource IconImageSource {
			get { return (ImageSource) GetValue (IconSourceProperty); }
			set {
				if (IconImageSource == value)
					return;
				SetValue (IconSourceProperty, value);
				OnPropertyChanged ("IconImageSource");
			}
		}

		public bool SwitchToggled {
			get { return (bool) GetValue (SwitchToggledProperty); }
			set {
				if (SwitchToggled == value)
					return;
				SetValue (SwitchToggledProperty, value);
				OnPropertyChanged ("SwitchToggled");
			}
		}
		CustomSwitch switchCell;
		DalleVik.Portable.Controls.IconCell icon;
		public CustomEntryCellSwitch () {
			switchCell = new CustomSwitch () {
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				TextOn = String.Empty,
				TextOff = String.Empty,
				StyleId = IconLabelText,
			};
			switchCell.Toggled += (sender, e) => {
				SetValue (CustomEntryCellSwitch.SwitchToggledProperty, e.Value);
			};

			icon = new DalleVik.Portable.Controls.IconCell () { 
				Padding = 0, TextAlignment = DalleVik.Portable.Controls.IconCellTextAlignment.Right, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand
			};
			// Path "." binds to the binding context object itself, so the converter receives the
			// whole item rather than one of its members.
			icon.SetBinding (DalleVik.Portable.Controls.IconCell.IconImageSourceProperty, ".", BindingMode.Default, new MaintenanceRecordTypeConverter ());

			View = new StackLayout () {
				Padding = new Thickness (15f, 0f, 15f, 0f),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = {
					icon,
					switchCell

				}
			};
		}
	}

}
