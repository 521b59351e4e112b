/*
 * Gives a view a rounded-rectangle outline spanning its whole size, with a 3-unit corner radius
 * scaled by density.
 */
using Android.Graphics;
using Android.Views;

namespace DalleVik.Droid.CustomRenderers
{
	internal class TopDrawerViewOutlineProvider : ViewOutlineProvider
	{
		private float density;

		public TopDrawerViewOutlineProvider(float density)
		{
			this.density = density;
		}

		public override void GetOutline(Android.Views.View view, Outline outline)
		{
			Rect rect = new Rect(0, 0, view.Width, view.Height);
			// Density 3.0 gives a 9 pixel radius.
			float radius = 3 * density;
			outline.SetRoundRect(rect, radius);
		}
	}
}
