/*
 * Builds a table cell whose view is a horizontal stack holding a label and a custom-font entry.
 * Both are created once in the constructor and have private setters, so callers set text and
 * behaviour on the existing children directly.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
	/// <summary>
	/// A table cell holding a label and an entry side by side
	/// </summary>
	public class CustomInputCell : ViewCell
	{
		public CustomInputCell()
		{
			Label = new Label();
			Entry = new CustomFontEntry();

			// Both children fill and expand, so the row width is shared between them, and the
			// label is centred vertically against the entry.
			Label.HorizontalOptions = LayoutOptions.FillAndExpand;
			Label.VerticalOptions = LayoutOptions.Center;
			Entry.HorizontalOptions = LayoutOptions.FillAndExpand;

			var container = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { Label, Entry }
			};

			View = container;
		}

		private Label label;
		public Label Label 
		{ 
			get{ return label; }
			private set
			{
				if (label == value)
					return;
				
				label = value;
				OnPropertyChanged("Label");
			}
		}

		private CustomFontEntry entry;
		public CustomFontEntry Entry  
		{ 
			get { return entry; }
			private set
			{
				if (entry == value)
					return;
				
				entry = value;
				OnPropertyChanged("Entry");
			}
		}
	}
}
