/*
 * Adds a text entry to the base cell's input column and keeps its text and CellInputProperty in
 * step: every TextChanged event stores the new text in the property, and a new property value is
 * written into the entry.
 */
using System;

using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class InputCellText : InputCellBase
	{
		public static BindableProperty CellInputProperty {
			get { return cellInputProperty; }
		}

		public string Placeholder {
			get { return TextInput.Placeholder; }
			set {
				if (string.Equals (Placeholder, value, StringComparison.Ordinal)) {
					return;
				}

				TextInput.Placeholder = value;
				OnPropertyChanged ("Placeholder");
			}
		}

		CustomFontEntry textInput;
		CustomFontEntry TextInput {
			get { return textInput; }
			set {
				if (textInput == value) {
					return;
				}

				textInput = value;
				// Placeholder is read from this entry, so replacing the entry also changes
				// Placeholder.
				OnPropertyChanged ("Placeholder");
				OnPropertyChanged ("TextInput");
			}
		}

		public InputCellText (double dipWidth, string entryStyleId = null) : base (dipWidth)
		{
			TextInput = new CustomFontEntry {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				StyleId = entryStyleId
			};

			TextInput.TextChanged += (sender, e) => {
				SetValue(CellInputProperty, e.NewTextValue);
			};

			InputContainer.Children.Add (TextInput);
		}

		/// <summary>
		/// Two-way by default, so a bound source sees each edit as it is typed.
		/// </summary>
		static BindableProperty cellInputProperty = BindableProperty.Create<InputCellText, string> (
			sender => sender.TextInput.Text,
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((InputCellText)bindable).TextInput.Text = newValue);
	}
}
