// Stands in for Xamarin.Forms' Android renderers, effects and helpers: renderers hold their element and native view, follow its property changes and attach its effects; nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;


namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
        void SetElement(VisualElement element);
        void UpdateLayout();
    }

    public class FormsViewGroup : AViewGroup
    {
        public FormsViewGroup(Context context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        public AViewGroup ViewGroup => this;
        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                Platform.SetRenderer(element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => ElementPropertyChanged?.Invoke(this, e);
        /// <summary>
        /// The constraints are ignored and nothing is measured first, so the size is whatever was
        /// last measured; Xamarin.Forms' renderer measures with the two constraints before reading
        /// the size.
        /// </summary>
        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) => new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
        /// <summary>
        /// Does nothing here; in Xamarin.Forms it lays the native view out to the element's bounds.
        /// </summary>
        public void UpdateLayout() { }
        /// <summary>
        /// Child views are not laid out here, unlike Xamarin.Forms, whose renderer lays out what it
        /// holds.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
        protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        [Obsolete("The renderer takes the context of Forms.Init, as Xamarin.Forms' does.")]
        protected ViewRenderer() : this(Forms.Context) { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
                AddView(control);
        }

        /// <summary>
        /// Here the base class makes the native control itself when an element is set and none
        /// exists; in Xamarin.Forms each renderer calls SetNativeControl on its own.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                    SetNativeControl(control);
            }
            base.OnElementChanged(e);
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context) { }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);

        /// <summary>
        /// Only the text reaches the TextView; Xamarin.Forms' LabelRenderer also applies the
        /// label's colours, font and alignment.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control != null)
                Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName && Control != null)
                Control.Text = Element.Text;
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class PickerEditText : global::Android.Widget.EditText
    {
        public PickerEditText(Context context) : base(context) { }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }
        /// <summary>
        /// Only the native view is made; the editor's text and other properties are not copied to
        /// it, unlike Xamarin.Forms.
        /// </summary>
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new PickerEditText(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }
        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// The renderer is ignored here; Xamarin.Forms' client keeps it to report page loads back
        /// to the WebView element.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer) { }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);

        /// <summary>Realizes every row as the list's adapter does the rows it shows, each time they change: the native list holds a view per row (a group's
        /// header being one), holding the native views of its cell's views, which get their renderers and platform effects.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is not ITemplatedItemsView<Cell> list)
                return;
            void Realize()
            {
                Control.RemoveAllViews();
                var items = list.TemplatedItems;
                foreach (var cell in e.NewElement.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(items.GetGroup).SelectMany(g => Enumerable.Prepend(g, g.HeaderContent)).ToList() : items.ToList())
                {
                    var row = new global::Android.Widget.FrameLayout(Context);
                    Screen.Render(cell);
                    Pack(cell, row);
                    Control.AddView(row);
                }
            }
            list.TemplatedItems.CollectionChanged += (_, _) => Realize();
            list.TemplatedItems.GroupedCollectionChanged += (_, _) => Realize();
            Realize();
        }

        static void Pack(Element element, AViewGroup parent)
        {
            if (element is VisualElement view && Platform.GetRenderer(view) is IVisualElementRenderer renderer)
            {
                parent.AddView(renderer.View);
                parent = renderer.View as AViewGroup ?? parent;
            }
            foreach (var child in element.LogicalChildren)
                Pack(child, parent);
        }
    }

    public class TabbedRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedRenderer(Context context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use TabbedRenderer(Context) instead.")]
        public TabbedRenderer() : base(Forms.Context) { }
    }

    public abstract class CellRenderer : IRegisterable
    {
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) => convertView ?? new global::Android.Widget.LinearLayout(context);
    }

    public class TextCellRenderer : CellRenderer
    {
        /// <summary>
        /// Only the TextCell's Text is shown; Xamarin.Forms' TextCellRenderer also shows Detail and
        /// applies the cell's colours.
        /// </summary>
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            var layout = new global::Android.Widget.LinearLayout(context);
            layout.AddView(new global::Android.Widget.TextView(context) { Text = (item as TextCell)?.Text });
            return layout;
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            var layout = new global::Android.Widget.FrameLayout(context);
            if (item is ViewCell cell && cell.View != null)
                layout.AddView(Platform.CreateRendererWithContext(cell.View, context).View);
            return layout;
        }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
        internal new void SetContainer(AViewGroup container) => base.SetContainer(container);
        internal new void SetControl(AView control) => base.SetControl(control);
    }

    /// <summary>Finds and makes renderers for elements, with the renderers registered by ExportRenderer.</summary>
    public static class Platform
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => bindable != null && renderers.TryGetValue(bindable, out var r) ? r : null;

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            renderers.Remove(bindable);
            if (value != null)
                renderers.Add(bindable, value);
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
        {
            public DefaultRenderer(Context context) : base(context) { }
        }
    }

    public static class ResourceManager
    {
        /// <summary>
        /// The name is ignored and an empty drawable is returned for any name, unlike
        /// Xamarin.Forms, which looks up the drawable resource of that name.
        /// </summary>
        public static global::Android.Graphics.Drawables.Drawable GetDrawable(this Context context, string name) => new global::Android.Graphics.Drawables.Drawable();
        public static global::Android.Graphics.Drawables.Drawable GetDrawable(this global::Android.Content.Res.Resources resource, string name) => new global::Android.Graphics.Drawables.Drawable();
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
        public static global::Android.Graphics.Color ToAndroid(this Color self, Color defaultColor) => self == Color.Default ? defaultColor.ToAndroid() : self.ToAndroid();
    }

    public static class ContextExtensions
    {
        public static double FromPixels(this Context self, double pixels) => pixels / self.Resources.DisplayMetrics.Density;
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class ViewRenderer<TView, TNativeView> : Android.ViewRenderer<TView, TNativeView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context) { }
    }

    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>, Google.Android.Material.Navigation.NavigationBarView.IOnItemSelectedListener
    {
        public TabbedPageRenderer(Context context) : base(context) { }

        public bool OnNavigationItemSelected(global::Android.Views.IMenuItem item)
        {
            var index = item.ItemId;
            if (Element != null && index >= 0 && index < Element.Children.Count)
                Element.CurrentPage = Element.Children[index];
            return true;
        }
    }

    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context) { }
        /// <summary>
        /// Completes at once with true and pushes nothing; Xamarin.Forms' renderer adds the page's
        /// fragment and runs the transition before completing.
        /// </summary>
        protected virtual Task<bool> OnPushAsync(Page view, bool animated) => Task.FromResult(true);
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers { internal static class NamespaceMarker { } }
