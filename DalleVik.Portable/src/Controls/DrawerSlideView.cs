/*
 * The IsShowing property-changed callback drives UpdateShowing. Setting ContentTemplate builds new
 * content each time, and a template that yields no View leaves Content null. The animation type is
 * fixed per instance, and the view starts hidden whatever IsShowing is.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// Shows or hides its content (made from ContentTemplate) when IsShowing changes: Slide moves
    /// it in from above, Expand just shows it in place.
    /// </summary>
    public class DrawerSlideView : ContentView
    {
        public static readonly BindableProperty IsShowingProperty =
            BindableProperty.Create(nameof(IsShowing), typeof(bool), typeof(DrawerSlideView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((DrawerSlideView)bindable).UpdateShowing());

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(DrawerSlideView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((DrawerSlideView)bindable).Content = ((DataTemplate)newValue)?.CreateContent() as View);

        private readonly DrawerAnimationType animationType;

        public DrawerSlideView() : this(DrawerAnimationType.Expand)
        {
        }

        public DrawerSlideView(DrawerAnimationType animationType)
        {
            this.animationType = animationType;
            IsVisible = false;
        }

        public bool IsShowing
        {
            get => (bool)GetValue(IsShowingProperty);
            set => SetValue(IsShowingProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public uint AnimationLength { get; set; } = 250;

        /// <summary>
        /// Declared async void so the property-changed callback can start it without awaiting it.
        /// </summary>
        private async void UpdateShowing()
        {
            if (animationType == DrawerAnimationType.Expand)
            {
                IsVisible = IsShowing;
                return;
            }
            if (IsShowing)
            {
                IsVisible = true;
                // Slides back to rest from -Height. On the first show the translation is already
                // 0, so the view simply appears.
                await this.TranslateTo(0, 0, AnimationLength, Easing.CubicOut);
            }
            else
            {
                await this.TranslateTo(0, -Height, AnimationLength, Easing.CubicIn);
                // IsVisible is set from IsShowing rather than to false, so if IsShowing turned
                // true again during the slide-out, the view stays visible.
                IsVisible = IsShowing;
            }
        }
    }
}
