// Stands in for Mono.Android's Android.Views and Android.Widget: no screen, views keep their state and children, events fire when raised.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    /// <summary>
    /// Keeps view state, child lists and events in memory with nothing shown on screen; layout,
    /// touch and animation calls mostly store values or do nothing, and LayoutInflater builds view
    /// trees from layout files embedded in loaded assemblies.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 0x40000000 }
    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 255 }
    [Flags] public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17, Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112 }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024, TranslucentStatus = 0x04000000, DrawsSystemBarBackgrounds = int.MinValue }


    [Register("android/view/MotionEvent", DoNotGenerateAcw = true)]
    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
        /// <summary>
        /// Only the action and the coordinates are kept; downTime, eventTime and metaState are
        /// ignored, unlike Android, which records them in the event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
    }

    public interface IMenuItem : IJavaObject, Java.Interop.IJavaPeerable
    {
        int ItemId { get; }
        bool IsChecked { get; }
    }

    public interface IMenu : IJavaObject, Java.Interop.IJavaPeerable { }

    [Register("android/view/View", DoNotGenerateAcw = true)]
    public class View : Java.Lang.Object
    {
        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }
        public View(Context context) { Context = context; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public Drawable Background { get; set; }
        public float Alpha { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public float Elevation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float Rotation { get; set; }
        public string ContentDescription { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public bool ClipToOutline { get; set; }
        public ViewOutlineProvider OutlineProvider { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        /// <summary>
        /// Any view with a parent counts as attached here, and a view with no parent never does; in
        /// Android a view is attached only when its tree is in a window.
        /// </summary>
        public bool IsAttachedToWindow => Parent != null;
        public bool HasFocus { get; private set; }
        /// <summary>
        /// Each call gives a new Binder, whereas Android gives the same token for every view of one
        /// window.
        /// </summary>
        public Android.OS.IBinder WindowToken => IsAttachedToWindow ? new Android.OS.Binder() : null;
        public View RootView => (Parent as View)?.RootView ?? this;
        public T FindViewById<T>(int id) where T : View => Find(id) as T;
        internal virtual View Find(int id) => Id == id ? this : null;
        public View FindViewById(int id) => FindViewById<View>(id);
        public void SetElevation(float elevation) => Elevation = elevation;
        public void AddChildrenForAccessibility(IList<View> outChildren) { }
        public void SetBackground(Drawable background) => Background = background;
        public Java.Lang.Object StateListAnimator { get; set; }
        protected virtual Android.OS.IParcelable OnSaveInstanceState() => null;
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.System;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// Returns false for every view, while Android's default returns true for clickable or
        /// long-clickable views.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        /// <summary>Calls the click listeners, as a tap does; false when there are none.</summary>
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        public bool PerformLongClick() { var e = new LongClickEventArgs(true); LongClick?.Invoke(this, e); return LongClick != null && e.Handled; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// The resource id is ignored and the background stays as it was; Android loads that
        /// drawable as the background.
        /// </summary>
        public void SetBackgroundResource(int resid) { }
        public void SetBackgroundDrawable(Drawable d) => Background = d;
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        /// <summary>
        /// Both minimum setters are ignored, so measuring never honours a minimum as Android does.
        /// </summary>
        public void SetMinimumHeight(int minHeight) { }
        public void SetMinimumWidth(int minWidth) { }
        /// <summary>
        /// Each call adds another handler, and earlier listeners keep running; Android's setter
        /// replaces the previous listener.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener l) => Touch += (s, e) => e.Handled = l != null && l.OnTouch(this, e.Event);

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        /// <summary>
        /// Takes the spec size whatever the mode, so an Unspecified spec of 0 measures 0, whereas
        /// Android falls back to the suggested minimum size for Unspecified.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            int ol = Left, ot = Top, or = Right, ob = Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            // OnSizeChanged is never called here, while Android calls it when a layout changes the
            // size.
            OnLayout(changed, l, t, r, b);
            if (changed) LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
        }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }
        public virtual void Draw(Canvas canvas) { OnDraw(canvas); DispatchDraw(canvas); }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void DrawableStateChanged() { }
        protected virtual void OnRestoreInstanceState(Android.OS.IParcelable state) { }
        /// <summary>
        /// Invalidate, PostInvalidate and RequestLayout do nothing; Android schedules a redraw or a
        /// layout pass.
        /// </summary>
        public void Invalidate() { }
        public void PostInvalidate() { }
        public virtual void RequestLayout() { }
        public bool Post(Action action) { Android.OS.Looper.MainLooper.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public interface IOnClickListener : IJavaObject, Java.Interop.IJavaPeerable { void OnClick(View v); }
        public interface IOnTouchListener : IJavaObject, Java.Interop.IJavaPeerable { bool OnTouch(View v, MotionEvent e); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            { Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }
    }

    public interface IViewParent : IJavaObject, Java.Interop.IJavaPeerable { }

    [Register("android/view/ViewPropertyAnimator", DoNotGenerateAcw = true)]
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        /// <summary>
        /// Values land on the view at once, SetDuration is ignored and Start does nothing, where
        /// Android animates toward them over the duration.
        /// </summary>
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator TranslationX(float value) { view.TranslationX = value; return this; }
        public ViewPropertyAnimator TranslationY(float value) { view.TranslationY = value; return this; }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public void Start() { }
    }

    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();
        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public bool ClipChildren { get; set; } = true;
        public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;
        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            // An index past the end appends, and a child that already has a parent is added again,
            // whereas Android throws in both cases.
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }
        public virtual void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child); }
        public virtual void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        public virtual void RemoveView(View view) { if (children.Remove(view)) { view.Parent = null; OnViewRemoved(view); } }
        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));
        public void RemoveAllViews() { while (ChildCount > 0) RemoveViewAt(0); }
        public virtual void OnViewAdded(View child) { }
        public virtual void OnViewRemoved(View child) { }
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child) { Parent = parent; Child = child; }
            public View Parent { get; }
            public View Child { get; }
        }

        [Register("android/view/ViewGroup$LayoutParams", DoNotGenerateAcw = true)]
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source?.Width ?? WrapContent, source?.Height ?? WrapContent) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        [Register("android/view/ViewGroup$MarginLayoutParams", DoNotGenerateAcw = true)]
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    [Register("android/view/ViewOutlineProvider", DoNotGenerateAcw = true)]
    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        /// <summary>
        /// Background here is the same bounds rectangle as Bounds; Android's Background provider
        /// takes the outline from the background drawable.
        /// </summary>
        public static ViewOutlineProvider Background { get; } = new BoundsProvider();
        public static ViewOutlineProvider Bounds { get; } = new BoundsProvider();
        sealed class BoundsProvider : ViewOutlineProvider { public override void GetOutline(View view, Outline outline) => outline.SetRect(0, 0, view.Width, view.Height); }
        public abstract void GetOutline(View view, Outline outline);
    }

    [Register("android/view/Window", DoNotGenerateAcw = true)]
    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public View DecorView { get; } = new Android.Widget.FrameLayout(null);
        public View CurrentFocus => null;
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public WindowManagerFlags Flags { get; set; }
    }

    public interface IWindowManager : IJavaObject, Java.Interop.IJavaPeerable
    {
        Display DefaultDisplay { get; }
    }

    [Register("android/view/Display", DoNotGenerateAcw = true)]
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            // Only width and height are copied; density and the other fields of outMetrics stay as
            // they were, unlike Android, which fills them all.
            var screen = Android.Content.Res.Resources.System.DisplayMetrics;
            outMetrics.WidthPixels = screen.WidthPixels;
            outMetrics.HeightPixels = screen.HeightPixels;
        }
    }

    public sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    [Register("android/view/GestureDetector", DoNotGenerateAcw = true)]
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }
        /// <summary>
        /// Only Down and Up reach the listener; scroll, fling, long press and double taps are never
        /// detected as Android's detector does, and Up reports a tap even after a move.
        /// </summary>
        public bool OnTouchEvent(MotionEvent ev) => ev.Action switch
        {
            MotionEventActions.Down => listener.OnDown(ev),
            MotionEventActions.Up => listener.OnSingleTapUp(ev),
            _ => false,
        };

        public interface IOnGestureListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnDoubleTapEvent(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        [Register("android/view/GestureDetector$SimpleOnGestureListener", DoNotGenerateAcw = true)]
        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }
}

namespace Android.Views
{
    [Register("android/view/LayoutInflater", DoNotGenerateAcw = true)]
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        /// <summary>Builds the views of the layout the app ships for that id; a layout it does not ship gives an empty frame.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // A layout that is not found gives an empty FrameLayout, whereas Android throws
            // Resources.NotFoundException.
            var v = Read(resource) ?? new Android.Widget.FrameLayout(context);
            if (attachToRoot) root?.AddView(v);
            // When attaching, the inflated view is returned instead of root, which is what Android
            // returns in that case.
            return v;
        }

        /// <summary>The layout is the embedded Resources/layout/NAME.axml of the assembly whose Resource.Layout.NAME is that id.</summary>
        View Read(int resource)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("Resources/layout/"))))
            {
                var layout = assembly.GetTypes().FirstOrDefault(t => t.Name == "Layout" && t.DeclaringType?.Name == "Resource");
                var name = layout?.GetFields().FirstOrDefault(f => f.IsLiteral && Equals(f.GetRawConstantValue(), resource))?.Name;
                using var stream = name == null ? null : assembly.GetManifestResourceStream($"Resources/layout/{name}.axml");
                if (stream != null)
                    return Create(XElement.Load(stream), layout.DeclaringType.GetNestedType("Id"));
            }
            return null;
        }

        /// <summary>An element names an android.widget/android.view class, or a class by its registered Java name; android:id="@+id/NAME" is Resource.Id.NAME.</summary>
        View Create(XElement element, Type ids)
        {
            var tag = element.Name.LocalName;
            var type = tag.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes()).First(t => t.GetCustomAttributes(typeof(RegisterAttribute), false).OfType<RegisterAttribute>().Any(r => r.Name == tag.Replace('.', '/')))
                : Type.GetType("Android.Widget." + tag) ?? Type.GetType("Android.Views." + tag);
            // Every view gets null attributes, so only android:id is applied from the layout and
            // other attributes are ignored, unlike Android.
            var view = (View)type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }).Invoke(new object[] { context, null });
            var id = (string)element.Attribute(XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null)
                view.Id = (int)ids.GetField(id.Substring(id.IndexOf('/') + 1)).GetRawConstantValue();
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child, ids));
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Register("android/view/inputmethod/InputMethodManager", DoNotGenerateAcw = true)]
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }

    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
}

namespace Android.Views.Accessibility
{
    public enum AccessibilityEventTypes { ViewFocused = 8, ViewAccessibilityFocused = 32768 }
}
