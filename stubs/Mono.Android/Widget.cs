// Stands in for Mono.Android's Android.Widget: widgets keep their text, style and children; nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Widgets keep text, style, selection and children as plain properties; many setters are
    /// ignored, and nothing is measured or drawn.
    /// </summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    [Flags] public enum LayoutRules { AlignParentTop = 10, AlignParentBottom = 12, AlignParentLeft = 9, AlignParentRight = 11, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, Below = 3, Above = 2, RightOf = 1, LeftOf = 0, AlignParentStart = 20, AlignParentEnd = 21 }

    [Register("android/widget/FrameLayout", DoNotGenerateAcw = true)]
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    [Register("android/widget/LinearLayout", DoNotGenerateAcw = true)]
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    [Register("android/widget/RelativeLayout", DoNotGenerateAcw = true)]
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            /// <summary>
            /// Rules are discarded, whereas Android stores them to position the child.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int subject) { }
        }
    }

    [Register("android/widget/TextView", DoNotGenerateAcw = true)]
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Setting text raises neither TextChanged nor AfterTextChanged, unlike Android, whose text
        /// watchers see each change.
        /// </summary>
        public string Text { get => TextFormatted?.ToString(); set => TextFormatted = value == null ? null : new Java.Lang.String(value); }
        public Java.Lang.ICharSequence TextFormatted { get; set; }
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; set; }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public int CurrentTextColor { get; private set; }
        /// <summary>
        /// Always 1, whereas Android counts the laid-out lines.
        /// </summary>
        public int LineCount => 1;
        public float LetterSpacing { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public Paint Paint { get; } = new Paint();
        public IInputFilter[] GetFilters() => filters;
        IInputFilter[] filters = new IInputFilter[0];

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(string text, BufferType type) => Text = text;
        public virtual void SetText(Java.Lang.ICharSequence text, BufferType type) => TextFormatted = text;
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb;
        public void SetTextColor(Android.Content.Res.ColorStateList colors) => CurrentTextColor = colors.DefaultColor;
        /// <summary>
        /// The unit is ignored, so the size is stored as given; Android converts it to pixels.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
        /// <summary>
        /// The style argument is ignored; Android applies it to the typeface.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        /// <summary>
        /// False leaves MaxLines as it was, whereas Android lifts the line limit.
        /// </summary>
        public void SetSingleLine(bool singleLine) { if (singleLine) MaxLines = 1; }
        public void SetLineSpacing(float add, float mult) { }
        public void SetAllCaps(bool allCaps) { }
        public void SetTextIsSelectable(bool selectable) { }
        public void SetWidth(int pixels) { }
        public void SetRawInputType(InputTypes type) => InputType = type;
        public void SetFilters(IInputFilter[] filters) => this.filters = filters;
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) { }
        public void SetAutoSizeTextTypeWithDefaults(AutoSizeTextType type) { }
        public void SetAutoSizeTextTypeUniformWithConfiguration(int min, int max, int step, int unit) { }
        public void SetShadowLayer(float radius, float dx, float dy, Color color) { ShadowRadius = radius; ShadowDx = dx; ShadowDy = dy; ShadowColor = color.ToArgb; }
        public void SetShadowLayer(float radius, float dx, float dy, int color) => SetShadowLayer(radius, dx, dy, new Color(color));
        public float ShadowRadius { get; private set; }
        public float ShadowDx { get; private set; }
        public float ShadowDy { get; private set; }
        public int ShadowColor { get; private set; }
        public int LineHeight => (int)(TextSize * 1.2f);
        /// <summary>
        /// Always four nulls, unlike Android, which returns the drawables that were set.
        /// </summary>
        public Drawable[] GetCompoundDrawables() => new Drawable[4];
        public Android.Content.Res.ColorStateList CompoundDrawableTintList { get; set; }
        public PorterDuff.Mode CompoundDrawableTintMode { get; set; }

        public class TextChangedEventArgs : EventArgs
        {
            public TextChangedEventArgs(System.Collections.Generic.IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
            public System.Collections.Generic.IEnumerable<char> Text { get; }
            public int Start { get; }
            public int BeforeCount { get; }
            public int AfterCount { get; }
        }

        public class AfterTextChangedEventArgs : EventArgs
        {
            public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
            public IEditable Editable { get; }
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public enum AutoSizeTextType { None = 0, Uniform = 1 }

    [Register("android/widget/EditText", DoNotGenerateAcw = true)]
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        /// <summary>
        /// Indexes are not checked against the text length, whereas Android throws for an index out
        /// of range.
        /// </summary>
        public void SetSelection(int index) { SelectionStart = SelectionEnd = index; }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
        public void SetSelectAllOnFocus(bool selectAllOnFocus) { }
    }

    [Register("android/widget/Button", DoNotGenerateAcw = true)]
    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("android/widget/ImageView", DoNotGenerateAcw = true)]
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Drawable Drawable { get; private set; }
        public Matrix ImageMatrix { get; set; } = new Matrix();
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetScaleType(ScaleType scaleType) { }
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(ColorFilter cf) { }

        public enum ScaleType { Matrix, FitXy, FitStart, FitCenter, FitEnd, Center, CenterCrop, CenterInside }
    }

    [Register("android/widget/SeekBar", DoNotGenerateAcw = true)]
    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }
        public Drawable ProgressDrawable { get; set; }
        public Drawable Thumb { get; set; }
    }

    [Register("android/widget/ListView", DoNotGenerateAcw = true)]
    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Drawable Divider { get; set; }
        public Drawable Selector { get; set; }
    }

    [Register("android/widget/Toast", DoNotGenerateAcw = true)]
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public void Show() => Console.WriteLine("[toast] " + text);
    }
}
