/*
 * Renders the aligned cached image with an ImageViewAligned that center-crops and starts with top
 * and center alignment, then keeps its alignment in step with the element's Alignment property
 * through a PropertyChanged handler moved from the old element to the new one.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using FFImageLoading.Forms.Platform;
using DalleVik.Droid.CustomControls;
using DalleVik.Droid.CustomRenderers;
using DalleVik.Portable.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer (typeof(CachedImageAligned), typeof(CachedImageAlignedRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
	public class CachedImageAlignedRenderer : CachedImageRenderer
	{
		public CachedImageAlignedRenderer (Context context) : base (context)
		{
		}

		protected override void OnElementChanged (ElementChangedEventArgs<FFImageLoading.Forms.CachedImage> e)
		{	
            // The view is set only when none exists yet, and before the base call, so the base
            // renderer finds it already in place.
            if (Control == null) {
				var profileImage = new ImageViewAligned (Context);
				profileImage.SetScaleType (Android.Widget.ImageView.ScaleType.CenterCrop);
				profileImage.Alignment = Portable.Models.ImageAlignmentMask.Top | Portable.Models.ImageAlignmentMask.Center;

				SetNativeControl (profileImage);
			}

			base.OnElementChanged (e);

			if (e.OldElement != null) {
				((CachedImageAligned)e.OldElement).PropertyChanged -= PropertyChangedHandler;
			}
			if (e.NewElement != null) {
                ((CachedImageAligned)e.NewElement).PropertyChanged += PropertyChangedHandler;
			}
		}

		void PropertyChangedHandler (object sender, PropertyChangedEventArgs e)
		{
			// Only alignment changes are copied; the view keeps top and center until this property
			// changes.
			if (e.PropertyName == CachedImageAligned.AlignmentProperty.PropertyName) {
                var profileView = Control as ImageViewAligned;
                var profile = Element as CachedImageAligned;
				if (profileView != null && profile != null) {
					profileView.Alignment = profile.Alignment;
				}
			}
		}
	}
}
