using System;

using Xamarin.Forms;
using XLabs.Platform.Device;


namespace DalleVik.Portable
{
	/// <summary>
	/// Extension methods on IDisplay that convert between device pixels and device-independent
	/// units, using a separate density for each axis.
	/// </summary>
	public static class IDeviceExtension
	{		
		/// <summary>
		/// Converts Dip to Pixels
		/// </summary>
		/// <param name="dip"></param>
		/// <returns></returns>
		public static Size DipToPixels (this IDisplay display, Size dip)
		{			
			// Each axis is scaled by its own density, so a non-square pixel grid still maps
			// correctly; e.g. 100x50 dip at 2.0 px/dip gives 200x100 px.
			return new Size (dip.Width * display.PixelsPerDip (true), dip.Height * display.PixelsPerDip (false));
		}

		/// <summary>
		/// Returns Dip screen dimensions
		/// </summary>
		/// <returns></returns>
		public static double DipWidth (this IDisplay display)
		{			
			var width = display.Width;
			// Pixel width divided by pixels per dip; e.g. 1080 px at 3.0 px/dip gives 360 dip.
			return width / display.PixelsPerDip (true);
		}

		/// <summary>
		/// Returns Dip screen dimensions
		/// </summary>
		/// <returns></returns>
		public static double DipHeight (this IDisplay display)
		{
			var height = display.Height;
			return height / display.PixelsPerDip (false);
		}

		/// <summary>
		/// Return the ratio of device pixel density to baseline 160dpi
		/// </summary>
		/// <returns></returns>
		public static double AndroidDensityFactor (this IDisplay display)
		{
			double screenWidth = display.ScreenWidthInches ();
			double screenHeight = display.ScreenHeightInches ();
			double diagonalLengthInches = Math.Sqrt (screenHeight * screenHeight + screenWidth * screenWidth);

			var diagonalPixels = Math.Sqrt (display.Width * display.Width + (display.Height + display.Height));
			var dpi = diagonalPixels / diagonalLengthInches;			
			// 160 dpi is the Android baseline, so a 320 dpi screen yields 2.0.
			var ap = dpi / 160;

			//Android according to http://developer.android.com/guide/practices/screens-support.html

			// round this to the nearest half			
			double rounded = .5 * System.Math.Ceiling(2.0 * ap);
			// Create the 1.5, 2.0, 3.0, 4.0 options
			return rounded;
		}

		/// <summary>
		/// Return pixels per device independent pixel - derived from dpi
		/// </summary>
		/// <returns></returns>
		private static double PixelsPerDip (this IDisplay display, bool inX)
		{
			// Horizontal and vertical density can differ, hence the axis flag.
			double dpi = inX ? display.Xdpi : display.Ydpi;
			//iOS baseline
			var baseline = (double)163;

			var explicitDensityBaseline = 160;

			//Android
			var factor = display.AndroidDensityFactor();

			//a hack for resync the framework
			if (factor <= 1.5)
				explicitDensityBaseline = 160;
			else if (factor <= 2) {
				explicitDensityBaseline = 240;
			} else if (factor <= 3.0) {
				explicitDensityBaseline = 320;
			} else if (factor <= 4)
				explicitDensityBaseline = 480;
			else {
				explicitDensityBaseline = 640;
			}

			// The divisor depends on the platform: 163 on iOS, a bucket chosen from the density
			// factor on Android, and 160 on Windows Phone; e.g. 326 dpi on iOS gives 2.0.
			return dpi / Device.OnPlatform<double>(iOS: baseline, Android: explicitDensityBaseline, WinPhone: 160);

		}
	}
}
