/*
 * Draws a text view's text twice, first as a stroked outline and then as filled text on top of it,
 * but only when both an outline width and a colour have been set. The colour and shadow settings
 * are swapped around the two passes and put back afterwards.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views.Accessibility;
using Android.Widget;
using Java.Lang;

namespace DalleVik.Droid.CustomControls
{
    public class OutlinedTextView : TextView
    {
        private float outlineWidth = 0;
        private Color? outlineColor = null;

        public OutlinedTextView(Context context) : base(context)
        {
        }

        public override void SetText(ICharSequence text, BufferType type)
        {
            base.SetText(text, type); 
        }

        public void SetOutlineWidth(float width)
        {
            this.outlineWidth = width;
            PostInvalidate();
        }

        public void SetOutlineColor(Color color)
        {
            this.outlineColor = color;
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Until SetOutlineWidth sets a value above zero and SetOutlineColor sets a colour, the
            // view draws as a normal TextView.
            if (outlineWidth <= 0 || !outlineColor.HasValue)
            {
                base.OnDraw(canvas);
                return;
            }

            // The shadow is saved here because the fill pass clears it and the end of the method
            // restores it.
            var shadowRadius = ShadowRadius;
            var shadowDx = ShadowDx;
            var shadowDy = ShadowDy;
            var shadowColor = ShadowColor;
            

            //draw outline first so the colored text can overlap it
            var currentTextColor = CurrentTextColor;
            Paint.SetStyle(Paint.Style.Stroke);
            // The stroke is centred on the glyph edges, so only about half of this width shows
            // outside the filled text.
            Paint.StrokeWidth = outlineWidth;
            Paint.StrokeJoin = Paint.Join.Round;
            SetTextColor(outlineColor.Value);
            base.OnDraw(canvas);

            //then real text again on top
            Paint.SetStyle(Paint.Style.Fill);
            // Puts the real text colour back for the fill pass, using the value saved before the
            // outline colour replaced it.
            SetTextColor(new Color(currentTextColor));
            // The shadow is removed for the fill pass, so only the outline pass draws it and it is
            // not drawn twice.
            SetShadowLayer(0, 0, 0, Color.Transparent);
            base.OnDraw(canvas);

            //restore shadow
            SetShadowLayer(shadowRadius, shadowDx, shadowDy, shadowColor);
        }
    }
}
