/*
 * Gives a view a rounded-rectangle outline spanning its whole size, with corners scaled by the
 * density passed in.
 */
using Android.Graphics;
using Android.Views;

namespace DalleVik.Droid.CustomRenderers
{
	internal class HoldButtonOutlineProvider : ViewOutlineProvider
	{
		private float density;

		public HoldButtonOutlineProvider(float density)
		{
			this.density = density;
		}

		public override void GetOutline(Android.Views.View view, Android.Graphics.Outline outline)
		{
			Rect rect = new Rect(0, 0, view.Width, view.Height);
			// For density 2.0 this gives an 8 pixel radius.
			float radius = 4 * density;
			outline.SetRoundRect(rect, radius);
		}
	}
}
