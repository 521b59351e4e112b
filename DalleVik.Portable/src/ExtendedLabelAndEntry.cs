/*
 * Lays out a label and a borderless extended entry side by side in an absolute layout, splitting
 * the width at a movable proportion. The constructor creates both children, marks their bounds as
 * fully proportional and applies the split before adding them. Setting EntryPosition reapplies the
 * split. The text properties forward to the children and raise a change notification only when the
 * new value differs by ordinal comparison.
 */
using System;

using Xamarin.Forms;

using XLabs.Forms.Controls;

namespace DalleVik.Portable
{
	/// <summary>
	/// A view that is an entire label/entry combo
	/// </summary>
	public class ExtendedLabelAndEntry : AbsoluteLayout
	{
		private float entryPosition = 0.50f;

		public ExtendedLabelAndEntry() : base()
		{
			Label = new Label
			{
				YAlign = TextAlignment.Center,
			};

			Entry = new ExtendedEntry()
			{
				HasBorder = false
			};

			HorizontalOptions = LayoutOptions.FillAndExpand;

			Padding = new Thickness(5, 0, 0, 5);

			// With AbsoluteLayoutFlags.All, every value in the bounds set by ConfigureProportion
			// is a fraction of the layout size, not device units.
			AbsoluteLayout.SetLayoutFlags(Label, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutFlags(Entry, AbsoluteLayoutFlags.All);

			entryPosition = 0.50f;
			ConfigureProportion();

			Children.Add(Label);
			Children.Add(Entry);
		}

		Label label; // Label to the left of the Entry
		public Label Label 
		{ 
			get{ return label; }
			private set
			{
				if (label == value) 
					return;
				
				label = value;
				OnPropertyChanged("LabelText");
				OnPropertyChanged("Label");
			}
		}

		ExtendedEntry entry;
		public ExtendedEntry Entry  
		{ 
			get { return entry; } 
			private set
			{
				if (entry == value) 
					return;
				
				entry = value;
				OnPropertyChanged("EntryText");
				OnPropertyChanged("EntryPlaceholder");
				OnPropertyChanged("Entry");
			}
		}

		/// <summary>
		/// Sets where the Entry container starts, defaults to 50% of the view space 
		/// </summary>
		/// <value>The 0.0f - 1.0f proportion</value>
		public float EntryPosition{ 
			get { return entryPosition; }
			set {
				if (entryPosition == value)
					return;

				entryPosition = value;
				OnPropertyChanged ("EntryPosition");

				ConfigureProportion ();
			}
		}

		public string LabelText
		{
			get { return Label.Text; }
			set {
				if (string.Equals (LabelText, value, StringComparison.Ordinal))
					return;
				
				Label.Text = value;
				OnPropertyChanged("LabelText");
			}
		}

		public string EntryText
		{
			get { return Entry.Text; }
			set {
				if (string.Equals (EntryText, value, StringComparison.Ordinal))
					return; 
				
				Entry.Text = value; 
				OnPropertyChanged("EntryText");
			}
		}

		public string  EntryPlaceholder
		{
			get { return Entry.Placeholder; }
			set {
				if (string.Equals (EntryPlaceholder, value, StringComparison.Ordinal))
					return;
				
				Entry.Placeholder = value; 
				OnPropertyChanged("EntryPlaceholder");
			}
		}

		private void ConfigureProportion()
		{
			// The label starts at x 0 with width EntryPosition. The entry has width
			// 1-EntryPosition and proportional x 1, which in Xamarin.Forms aligns its right edge
			// with the layout's right edge. For example, with 0.3 the label covers 0–30% and the
			// entry covers 30–100%.
			AbsoluteLayout.SetLayoutBounds(Label, 
				new Rectangle(0,0 , EntryPosition, 1)); 
			AbsoluteLayout.SetLayoutBounds(Entry, 
				new Rectangle(1, 0, 1-(EntryPosition), 1)); 
		}	
	}
}
