/*
 * Gives the hold button press-and-hold behaviour on Android: a touch listener reports press and
 * release, which set the element's Pressed flag, darken or restore its background and run the
 * matching command. The native view also gets a raised, outline-clipped shape.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using DalleVik.Droid.CustomRenderers;
using DalleVik.Portable;
using DalleVik.Portable.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HoldButton), typeof(HoldButtonRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class HoldButtonRenderer : VisualElementRenderer<ContentView>
    {
        public HoldButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ContentView> e)
        {
            base.OnElementChanged(e);

            if (this.Element == null || this.ViewGroup == null)
                return;

            // A new listener is made on each element change; SetOnTouchListener replaces any
            // earlier one.
            var controller = new ButtonTouchListener();
            controller.Pressed += (p) => {
                HoldButton button = this.Element as HoldButton;
                button.Pressed = p;

                if(button.Pressed == true)
                {
                    // Pressing uses the primary color at luminosity 0.15, a darker shade; release
                    // restores the plain primary color.
                    button.BackgroundColor = ColorPalette.PrimaryAppColor.WithLuminosity(0.15);
                    button.PressedCommand?.Execute(null);
                }
                else if(button.Pressed == false)
                {
                    button.BackgroundColor = ColorPalette.PrimaryAppColor;
                    button.ReleasedCommand?.Execute(null);
                }
            };

            this.ViewGroup.SetOnTouchListener(controller);

            // 2.5 dp of elevation converted to pixels, e.g. 7.5 px at density 3.
            this.ViewGroup.Elevation = 2.5f * this.Context.Resources.DisplayMetrics.Density;
            this.ViewGroup.ClipToOutline = true;
            this.ViewGroup.OutlineProvider = new HoldButtonOutlineProvider(this.Context.Resources.DisplayMetrics.Density);
        }
    }
}
