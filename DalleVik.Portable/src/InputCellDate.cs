/*
 * Adds a date picker to the base cell's input column and keeps it in sync with CellDateProperty
 * both ways: a picked date is stored in the property, and a new property value is written into the
 * picker.
 */
using System;

using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class InputCellDate : InputCellBase
	{
		public static BindableProperty CellDateProperty {
			get { return cellDateProperty; }
		}

		DatePicker dateInput;
		DatePicker DateInput {
			get { return dateInput; }
			set {
				if (dateInput == value) {
					return;
				}

				dateInput = value;
				OnPropertyChanged ("DateInput");
			}
		}

		public InputCellDate (double dipWidth, string entryStyleId = null) : base (dipWidth)
		{
			DateInput = new DatePicker () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				StyleId = "pickerDate"
			};

			DateInput.DateSelected += (sender, e) => {
				SetValue(CellDateProperty, e.NewDate);
			};
			
			InputContainer.Children.Add (DateInput);
		}

		/// <summary>
		/// Two-way by default, so a bound source also receives dates the user picks.
		/// </summary>
		static BindableProperty cellDateProperty = BindableProperty.Create<InputCellDate, DateTime> (
			sender => sender.DateInput.Date,
			defaultValue: default(DateTime),
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue,newValue) => ((InputCellDate)bindable).DateInput.Date = newValue);
	}
}
