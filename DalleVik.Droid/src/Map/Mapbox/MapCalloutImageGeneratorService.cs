/*
 * Renders a text callout to a bitmap. It inflates the MapMarker layout, puts the text into the
 * callout_text view, then measures, lays out and draws that detached view onto a transparent ARGB
 * canvas.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using DalleVik.Droid;

namespace DalleVik.Droid.Map.Mapbox
{
    public class MapCalloutImageGeneratorService
    {
        public Bitmap GetImagePopup(string text)
        {
            var view = LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.MapMarker, null);
            var lblCallout = view.FindViewById<Android.Widget.TextView>(Resource.Id.callout_text);
            lblCallout.Text = text;

            return SymbolGenerator.Generate(view);
        }

        private static class SymbolGenerator
        {
            public static Bitmap Generate(View view)
            {
                // A detached view has no parent to size it, so an unspecified spec lets it take
                // its natural size; without Measure and Layout its size stays zero, and
                // CreateBitmap throws on a zero width or height.
                var measureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                view.Measure(measureSpec, measureSpec);

                var measuredWidth = view.MeasuredWidth;
                var measuredHeight = view.MeasuredHeight;

                view.Layout(0, 0, measuredWidth, measuredHeight);
                var bitmap = Bitmap.CreateBitmap(measuredWidth, measuredHeight, Bitmap.Config.Argb8888);
                bitmap.EraseColor(Color.Transparent);

                var canvas = new Canvas(bitmap);
                view.Draw(canvas);
                return bitmap;
            }
        }
    }
}
