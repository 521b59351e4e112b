using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace DalleVik.Droid
{
	/// <summary>
	/// A TypefaceSpan that draws and measures its text with the given typeface (one loaded from an asset).
	/// </summary>
	public class CustomTypefaceSpan : TypefaceSpan
	{
		readonly Typeface typeface;

		public CustomTypefaceSpan(string family, Typeface typeface) : base(family)
		{
			this.typeface = typeface;
		}

		public override void UpdateDrawState(TextPaint ds) => ds.SetTypeface(typeface);

		public override void UpdateMeasureState(TextPaint paint) => paint.SetTypeface(typeface);
	}
}
