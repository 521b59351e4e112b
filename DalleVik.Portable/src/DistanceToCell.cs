/*
 * A list cell that shows a title on the left and a gray distance with a chevron on the right, all
 * in one horizontal row. The two bindable string properties copy bound values into the Text of the
 * Title and Distance labels through their change callbacks. Because of this, the labels must exist
 * before a binding is applied, so the constructor builds them first and then sets the row as the
 * cell's View.
 */
using System.Linq.Expressions;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class DistanceToCell : ViewCell
	{
		/// <summary>
		/// The default is an empty string, and each change writes the new value into Title.Text.
		/// Binding to CellTitleProperty is what updates the visible label.
		/// </summary>
		private static BindableProperty cellTitleProperty = BindableProperty.Create<DistanceToCell, string>(p => p.Title.Text, string.Empty,
			BindingMode.OneWay, null, (bindable, oldValue, newValue) => { ((DistanceToCell)bindable).Title.Text = newValue; });
		public static BindableProperty CellTitleProperty
		{
			get { return cellTitleProperty; }
		}

		/// <summary>
		/// Same pattern as the title property, feeding Distance.Text.
		/// </summary>
		private static BindableProperty cellDistanceProperty = BindableProperty.Create<DistanceToCell, string>(p => p.Distance.Text, string.Empty,
			BindingMode.OneWay, null, (bindable, oldValue, newValue) => { ((DistanceToCell)bindable).Distance.Text = newValue; });
		public static BindableProperty CellDistanceProperty
		{
			get { return cellDistanceProperty; }
		}

		Label title;
		public Label Title
		{
			get
			{
				return title;
			}
			set
			{
				if (title == value)
					return;
				title = value;
				OnPropertyChanged("Title");
			}
		}

		Label distance;
		public Label Distance
		{
			get
			{
				return distance;
			}
			set
			{
				if (distance == value)
					return;
				distance = value;
				OnPropertyChanged("Distance");
			}
		}

		StackLayout cellLayout;
		protected StackLayout CellLayout
		{
			get
			{
				return cellLayout;
			}
			set
			{
				if (cellLayout == value)
					return;
				cellLayout = value;
				OnPropertyChanged("CellLayout");
			}
		}

		public DistanceToCell() 
		{
			Title = new Label {
				HorizontalOptions = LayoutOptions.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.None,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = CustomFontFamily.RegularMedium,
			};
			var rightArrowImage = new ChevronImage (LayoutOptions.End);
			// EndAndExpand with end-aligned, non-wrapping text keeps the distance pressed against
			// the chevron at the right edge.
			Distance = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				XAlign = TextAlignment.End,
				LineBreakMode = LineBreakMode.NoWrap,
				VerticalOptions = LayoutOptions.Center,
				TextColor = ColorPalette.Gray,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = CustomFontFamily.RegularMedium,
			};
			// The left group holds the truncating title. The right group fills the remaining
			// width, with a width request of 100, so the distance and chevron sit at the far
			// right. Row padding is 10 on the left and 5 on the right.
			CellLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness(10,0,5,0),
				Children = {
					new StackLayout {
						HorizontalOptions = LayoutOptions.Start, 
						Orientation = StackOrientation.Horizontal,
						Padding = 0,
						Spacing = 0,
						Children = { Title }
					}, 
					new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						WidthRequest = 100,
						Padding = 0,
						Spacing = 0,
						Children = { Distance, rightArrowImage },
					}
				}
			};
			View = CellLayout;
		}
	}
}
