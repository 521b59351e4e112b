/*
 * Renders the shared OutlinedLabel on Android through an OutlinedTextView. It pushes the outline
 * color and width to the native control when an element is attached, and again whenever either
 * property changes. The width is converted from device-independent units to pixels using the main
 * display density.
 */
using Android.Content;
using Android.Widget;
using DalleVik.Droid.CustomControls;
using DalleVik.Portable.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.Controls.OutlinedLabel), typeof(DalleVik.Droid.CustomRenderers.OutlinedLabelRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class OutlinedLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// These casts yield null before the control or element exists, and the update methods
        /// return early in that case.
        /// </summary>
        protected OutlinedTextView OutlinedControl => Control as OutlinedTextView;
        protected OutlinedLabel OutlinedElement => Element as OutlinedLabel;

        public OutlinedLabelRenderer(Context context) : base(context)
        {

        }

        protected override TextView CreateNativeControl()
        {
            return new OutlinedTextView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            // On detach there is no element to read outline values from, so nothing is pushed to
            // the control.
            if (e.NewElement == null)
            {
                return;
            }

            UpdateOutlineColor();
            UpdateOutlineWidth();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each property updates only its own setting; any other property name gets only the
            // base handling.
            if (e.PropertyName == OutlinedLabel.OutlineColorProperty.PropertyName)
            {
                UpdateOutlineColor();

                return;
            }

            if (e.PropertyName == OutlinedLabel.OutlineWidthProperty.PropertyName)
            {
                UpdateOutlineWidth();

                return;
            }
        }

        private void UpdateOutlineColor()
        {
            if (OutlinedElement == null || OutlinedControl == null)
            {
                return;
            }

            var converted = OutlinedElement.OutlineColor.ToAndroid();

            OutlinedControl.SetOutlineColor(converted);
        }

        private void UpdateOutlineWidth()
        {
            if (OutlinedElement == null || OutlinedControl == null)
            {
                return;
            }

            // An outline width of 2 on a display with density 1.5 becomes 3 pixels.
            var converted = OutlinedElement.OutlineWidth * Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

            OutlinedControl.SetOutlineWidth((float) converted);
        }
    }
}
