/*
 * Builds a list cell showing a horizontal row of icon, bold title and end-aligned chevron.
 * Bindable properties for the title text and the icon source use change callbacks that copy each
 * new value into the matching child view.
 */
using Xamarin.Forms;
using System.Linq.Expressions;

namespace DalleVik.Portable
{
	public class IconStringCell : ViewCell
	{
		/// <summary>
		/// The callback casts the bindable back to the cell and writes the new string into the
		/// title label.
		/// </summary>
		private static BindableProperty textProperty =
			BindableProperty.Create<IconStringCell, string> (p => p.title.Text, string.Empty, 
				propertyChanged: (bindable, oldValue, newValue) => ((IconStringCell)bindable).title.Text = newValue);

		private static BindableProperty iconImageSourceProperty =
			BindableProperty.Create<IconStringCell, ImageSource> (p => p.icon.Source, null, 
				propertyChanged: (bindable, oldValue, newValue) => ((IconStringCell)bindable).icon.Source = newValue);


		int iconSize = 24;
		Image icon;
		Label title;
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		StackLayout cbg;

		public IconStringCell () : base ()
		{
			// Only the height is fixed; AspectFit lets the width follow the image's proportions.
			icon = new Image () {
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions=LayoutOptions.Center,
				Aspect=Aspect.AspectFit,
				HeightRequest=iconSize
			};


			title = new Label {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions=LayoutOptions.Center,
				FontAttributes=FontAttributes.Bold
			};

			var chevron=new ChevronImage (LayoutOptions.End);
			StackLayout s = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				Padding = new Thickness (10, 0, 5, 0),
				Children = { icon, title, chevron}
			};

			// The layout is stored before being shown, so CellLayout and View refer to one
			// instance.
			CellLayout = s;

			this.View = CellLayout;
		}

		public static BindableProperty TextProperty {
			get { return textProperty; }
		}

		public static BindableProperty IconImageSourceProperty {
			get { return iconImageSourceProperty; }
		}

		public ImageSource IconImageSource {
			get { return (ImageSource)GetValue (iconImageSourceProperty); }
			// Equal values return early with no callback or notification; otherwise SetValue's
			// callback updates icon.Source.
			set { if (IconImageSource == value) return;
				SetValue (iconImageSourceProperty, value);
				OnPropertyChanged ("IconImageSource");
			}

		}

		protected StackLayout CellLayout {
			get {
				return cbg;
			}
			set {
				// Assigning the same layout again raises no CellLayout notification.
				if (cbg == value)
					return;
				cbg = value;
				OnPropertyChanged ("CellLayout");
			}
		}
	}
}
