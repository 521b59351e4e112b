using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
	/// <summary>
	/// Custom tab item with an icon
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnderlinedTabItemWithIcon : TabTextItem
	{
		/// <summary>
		/// Sets the tab item's icon
		/// </summary>
		public string Icon
		{
			set
			{
				// IconImage exists only after InitializeComponent. Each assignment builds a fresh
				// ColorableImageSource, and there is no getter.
				IconImage.ColorableImageSource = new Models.ColorableImageSource(value);
			}
		}

		/// <summary>
		/// Creates a new tab item, with an underline, and icon
		/// </summary>
		public UnderlinedTabItemWithIcon()
		{
			InitializeComponent();
		}
	}
}
