/*
 * A Xamarin.Forms list cell that shows one small italic label in a padded stack layout, with an
 * optional divider line under it. Two bindable properties copy a bound string into the label's
 * text and a bound color into the layout's background through their change callbacks. Those
 * callbacks reach Title and Layout, so the constructor has to create both before any binding
 * applies. HasBorder adds or removes the divider on demand.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class HeaderCell : ViewCell
	{
		#region Instance Fields
		[System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private Label title;

		[System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private Xamarin.Forms.StackLayout layout;

		private BorderLine border;

		#endregion

		#region Constructors
		public HeaderCell()
		{
			this.Title = new Label {
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
				FontFamily = CustomFontFamily.ItalicBlack,
			};

			this.Layout = new StackLayout {
				Spacing = 0,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness (15,15,0, Device.OnPlatform<int> (0, 15, 0)),
				Children = { 
					Title 
				}
			};

			// The cell renders Layout, so the title and any divider appear only as children of
			// this stack.
			this.View = Layout;
		}
		#endregion

		#region Properties
		public static BindableProperty CellTitleBackgroundColorProperty
		{
			get
			{
				return cellTitleBackgroundColorProperty;
			}
		}

		public Label Title
		{
			get
			{
				return this.title;
			}

			set
			{
				if (this.title != value) {
					this.title = value;
					OnPropertyChanged ("Title");
				}
			}
		}

		/// <summary>
		/// Puts a divider line under the title.
		/// </summary>
		public bool HasBorder
		{
			get => border != null;
			set
			{
				// Returning early keeps a repeated true from adding a second BorderLine and skips
				// a change notification when nothing changes.
				if (HasBorder == value)
					return;
				if (value)
					Layout.Children.Add(border = new BorderLine());
				else
				{
					Layout.Children.Remove(border);
					border = null;
				}
				OnPropertyChanged();
			}
		}

		public StackLayout Layout
		{
			get
			{
				return this.layout;
			}

			set
			{
				if (this.layout != value) {
					this.layout = value;
					OnPropertyChanged ("Layout");
				}
			}
		}

		#endregion

		#region Constant Fields
		/// <summary>
		/// The change callback writes each new string into Title.Text; the default value is an
		/// empty string.
		/// </summary>
		public static readonly BindableProperty CellTitleProperty = BindableProperty.Create <HeaderCell, string> (
	p => p.Title.Text, string.Empty, defaultBindingMode: BindingMode.OneWay, validateValue: null,
	propertyChanged:
			(BindableObject bindable, string oldValue, string newValue)=> {
			((HeaderCell)bindable).Title.Text =newValue;
		});

		/// <summary>
		/// This field is exposed through CellTitleBackgroundColorProperty; its callback sets
		/// Layout.BackgroundColor, starting from Color.Default.
		/// </summary>
		static readonly BindableProperty cellTitleBackgroundColorProperty = BindableProperty.Create <HeaderCell, Color> (
	p => p.Layout.BackgroundColor, Color.Default, defaultBindingMode: BindingMode.OneWay, validateValue: null,
	propertyChanged:
			(BindableObject bindable, Color oldValue, Color newValue)=> {
			((HeaderCell)bindable).Layout.BackgroundColor =newValue;
		});

		#endregion
	}
}
