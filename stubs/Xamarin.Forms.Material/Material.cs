// Stands in for Xamarin.Forms' Material visual for Android (FormsMaterial.Init, MaterialButtonRenderer): the renderer is itself the native MaterialButton.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class FormsMaterial
    {
        public static void Init(Context context, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Material.Android
{
    public class MaterialButtonRenderer : Google.Android.Material.Button.MaterialButton, IVisualElementRenderer
    {
        public MaterialButtonRenderer(Context context) : base(context) { }
        public MaterialButtonRenderer(Context context, BindableObject element) : base(context) { SetElement(element as VisualElement); }

        public VisualElement Element { get; private set; }
        public global::Android.Views.View View => this;
        protected global::Android.Widget.Button Control => this;
        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element is Button button)
            {
                button.PropertyChanged += OnElementPropertyChanged;
                Text = button.Text;
                Platform.Android.Platform.SetRenderer(element, this);
            }
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(old, element));
        }

        /// <summary>
        /// Only Text follows the Button here. The Xamarin.Forms renderer also carries over changes
        /// to colors, font, border and padding.
        /// </summary>
        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Button.TextProperty.PropertyName)
                Text = ((Button)Element).Text;
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) => new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
        public void UpdateLayout() { }
    }
}
