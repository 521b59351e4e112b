/*
 * Defines placement options for images and for cell detail text, and both enums start at zero.
 */
namespace DalleVik.Portable.Services.Device
{
	public enum ImageOrientation
	{
		ImageToLeft = 0,
		ImageOnTop,
		ImageToRight,
		ImageOnBottom,
		ImageCentered
	}

	public enum TextCellDetailLocation
	{
		Below = 0,
		Right
	}
}
