/*
 * A XAML-backed grid row pairs a slider with a title label and a value label, and exposes its
 * range, value, label texts, detail flags and a drag-completed command as bindable properties. The
 * constructor builds the XAML children, attaches a tint effect, fills in the title and a starting
 * "0 unit" text, and then listens to the slider. Each slider move rewrites the value label and
 * pushes the new value into SliderValue.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Effects;

namespace DalleVik.Portable.Controls
{
    public partial class SliderRow : Grid
    {
		/// <summary>
		/// Together with MaxValue and SliderValue, the defaults give a 0 to 10 range that starts at
		/// 0.
		/// </summary>
		public static readonly BindableProperty MinValueProperty =
			BindableProperty.Create("MinValue", typeof(int), typeof(SliderRow), 0, BindingMode.OneWay);

		public static readonly BindableProperty MaxValueProperty =
			BindableProperty.Create("MaxValue", typeof(int), typeof(SliderRow), 10, BindingMode.OneWay);

		/// <summary>
		/// Two-way by default, unlike the other properties here, so values written by the slider
		/// handler flow back to a bound source.
		/// </summary>
		public static readonly BindableProperty SliderValueProperty =
			BindableProperty.Create("SliderValue", typeof(int), typeof(SliderRow), 0, BindingMode.TwoWay);

		public static readonly BindableProperty IsDetailVisibleProperty =
			BindableProperty.Create("IsDetailVisible", typeof(bool), typeof(SliderRow), false, BindingMode.OneWay);

		public static readonly BindableProperty IsLastRowProperty =
			BindableProperty.Create("IsLastRow", typeof(bool), typeof(SliderRow), false, BindingMode.OneWay);

		public static readonly BindableProperty DetailTextProperty =
			BindableProperty.Create("DetailText", typeof(string), typeof(SliderRow), string.Empty, BindingMode.OneWay);

		public static readonly BindableProperty UnitValueProperty =
			BindableProperty.Create("UnitValue", typeof(string), typeof(SliderRow), string.Empty, BindingMode.OneWay);

		public static readonly BindableProperty MinValueTextProperty =
			BindableProperty.Create("MinValueText", typeof(string), typeof(SliderRow), string.Empty, BindingMode.OneWay);

		public static readonly BindableProperty MaxValueTextProperty =
			BindableProperty.Create("MaxValueText", typeof(string), typeof(SliderRow), string.Empty, BindingMode.OneWay);

		public int MinValue
		{
			get => (int)GetValue(MinValueProperty);
			set
			{
				// Skipping equal values avoids a redundant SetValue and notification. Bindings
				// call SetValue directly, so this guard only runs when code assigns the property.
				if (MinValue == value)
				{
					return;
				}

				SetValue(MinValueProperty, value);
				// SetValue already raises PropertyChanged on a real change, so this adds a second
				// notification for the same name; every setter here follows this pattern.
				OnPropertyChanged(nameof(MinValue));
			}
		}

		public int MaxValue
		{
			get => (int)GetValue(MaxValueProperty);
			set
			{
				if (MaxValue == value)
				{
					return;
				}

				SetValue(MaxValueProperty, value);
				OnPropertyChanged(nameof(MaxValue));
			}
		}

		public int SliderValue
		{
			get => (int)GetValue(SliderValueProperty);
			set
			{
				if (SliderValue == value)
				{
					return;
				}

				SetValue(SliderValueProperty, value);
				OnPropertyChanged(nameof(SliderValue));
			}
		}

		public bool IsDetailVisible
		{
			get => (bool)GetValue(IsDetailVisibleProperty);
			set
			{
				if (IsDetailVisible == value)
				{
					return;
				}

				SetValue(IsDetailVisibleProperty, value);
				OnPropertyChanged(nameof(IsDetailVisible));
			}
		}

		public bool IsLastRow
		{
			get => (bool)GetValue(IsLastRowProperty);
			set
			{
				if (IsLastRow == value)
				{
					return;
				}

				SetValue(IsLastRowProperty, value);
				OnPropertyChanged(nameof(IsLastRow));
			}
		}

		public string DetailText
		{
			get => (string)GetValue(DetailTextProperty);
			set
			{
				// The comparison is ordinal, so strings that differ only in case count as a
				// change.
				if (string.Equals(DetailText, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(DetailTextProperty, value);
				OnPropertyChanged(nameof(DetailText));
			}
		}

		public string UnitValue
		{
			get => (string)GetValue(UnitValueProperty);
			set
			{
				// This compares against the unitValue field set in the constructor, not the
				// current UnitValue, and never updates that field, so the value label keeps the
				// constructor's unit.
				if (string.Equals(unitValue, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(UnitValueProperty, value);
				OnPropertyChanged(nameof(UnitValue));
			}
		}

		public string MinValueText
        {
			get => (string)GetValue(MinValueTextProperty);
			set
			{
				if (string.Equals(MinValueText, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(MinValueTextProperty, value);
				OnPropertyChanged(nameof(MinValueText));
			}
		}

		public string MaxValueText
		{
			get => (string)GetValue(MaxValueTextProperty);
			set
			{
				if (string.Equals(MaxValueText, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(MaxValueTextProperty, value);
				OnPropertyChanged(nameof(MaxValueText));
			}
		}

		public static readonly BindableProperty DragCompletedCommandProperty =
			BindableProperty.Create("DragCompletedCommand", typeof(System.Windows.Input.ICommand), typeof(SliderRow), defaultBindingMode: BindingMode.OneWay);

		public System.Windows.Input.ICommand DragCompletedCommand
        {
			get => (System.Windows.Input.ICommand)GetValue(DragCompletedCommandProperty);
			set
            {
				if (Equals(DragCompletedCommand, value)) return;
				SetValue(DragCompletedCommandProperty, value);
				OnPropertyChanged(nameof(DragCompletedCommand));
            }
        }

		/// <summary>
		/// The unit printed after the number in the value label; only the constructor assigns it.
		/// </summary>
		private string unitValue = string.Empty;

		public SliderRow(string title, string unitText = "mph")
        {
			// Any caller passing "mph", explicitly or by default, gets the localized abbreviation
			// instead; any other unit is shown as given.
			if (unitText == "mph")
            {
				unitText = StringResources.MilesPerHourAbbreviationString;
            }
			// Creates the XAML children, so slider, sliderLabel and sliderValue can only be used
			// after this call.
			InitializeComponent();

			// Apply new tint effect
			slider.Effects.Add(new TintColorSliderEffect());

			// Initialize starting states
			sliderLabel.Text = title;
			unitValue = unitText;
			// The handler is subscribed afterwards, so this text stays until the slider first
			// moves.
			sliderValue.Text = "0 " + unitValue;

			// Subscribed last, once unitValue is set, because the handler reads it to build the
			// label.
			slider.ValueChanged += Slider_ValueChanged;
		}

		/// <summary>
		/// Keeps the value label in step with the slider. The cast truncates, but a thumb stopped at
		/// 7.8 ends at "8 mph": the two-way binding rounds it into the int SliderValue and moves the
		/// slider to 8.
		/// </summary>
		void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			// Set text for current slider value
			sliderValue.Text = $"{(int)e.NewValue} {unitValue}";

			// Update slider value
			SetValue(SliderValueProperty, e.NewValue);
		}
	}
}
