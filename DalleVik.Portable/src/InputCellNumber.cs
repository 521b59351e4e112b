/*
 * Adds a numeric-keyboard entry to the base cell's input column and ties its text to
 * CellNumberProperty, with Placeholder passed straight through to the entry.
 */
using System;

using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class InputCellNumber : InputCellBase
	{
		public static BindableProperty CellNumberProperty {
			get { return cellNumberProperty; }
		}

		public string Placeholder {
			get { return NumberInput.Placeholder; }
			set {
				if (string.Equals (Placeholder, value, StringComparison.Ordinal)) {
					return;
				}

				NumberInput.Placeholder = value;
				OnPropertyChanged ("Placeholder");
			}
		}

		CustomFontEntry numberInput;
		CustomFontEntry NumberInput {
			get { return numberInput; }
			set {
				if (numberInput == value) {
					return;
				}

				numberInput = value;
				// Placeholder is read from this entry, so swapping the entry changes it as well.
				OnPropertyChanged ("Placeholder");
				OnPropertyChanged ("NumberInput");
			}
		}

		public InputCellNumber(double dipWidth,string entryStyleId = null) : base(dipWidth)
		{
			NumberInput = new CustomFontEntry {
				Keyboard = Keyboard.Numeric,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				StyleId = entryStyleId
			};

			NumberInput.TextChanged += UpdateText;

			// Unfocused passes focus event arguments, not TextChangedEventArgs, so UpdateText
			// takes no action for it.
			NumberInput.Unfocused += UpdateText;

			InputContainer.Children.Add (NumberInput);
		}

		/// <summary>
		/// Copies new text into the property only while the entry is focused or its text is empty;
		/// typing "12" in the focused entry stores "12", while a change to non-empty text on an
		/// unfocused entry is not copied.
		/// </summary>
		void UpdateText(object sender,EventArgs e){
			if (string.IsNullOrEmpty(NumberInput.Text) || NumberInput.IsFocused) {
				var textChangedEvent = e as TextChangedEventArgs;

				if (textChangedEvent != null) {
					SetValue (cellNumberProperty, textChangedEvent.NewTextValue);
				}
			}
		}

		static BindableProperty cellNumberProperty = BindableProperty.Create<InputCellNumber, string> (
			sender => sender.NumberInput.Text,
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((InputCellNumber)bindable).NumberInput.Text = newValue);
	}
}
