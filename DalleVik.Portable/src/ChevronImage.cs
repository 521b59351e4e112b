/*
 * Image showing the embedded Chevron.png resource at a requested 20 by 12 size, vertically
 * centred, and end-aligned unless given other options.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class ChevronImage : Image
	{
		public ChevronImage () : this (LayoutOptions.End)
		{
		}

		public ChevronImage (LayoutOptions options)
		{
			Source = ImageSource.FromResource ("DalleVik.Portable.Resources.Chevron.png");
			HorizontalOptions = options;
			VerticalOptions = LayoutOptions.Center;
			HeightRequest = 12;
			WidthRequest = 20;
		}
	}
}
