// Stands in for FFImageLoading's Xamarin.Forms Android renderer (CachedImageRenderer, CachedImageView): the renderer hosts an image view; no image is loaded or drawn.
using System;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageView : global::Android.Widget.ImageView
    {
        public CachedImageView(Context context) : base(context) { }
        public CachedImageView(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public CachedImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class CachedImageRenderer : ViewRenderer<CachedImage, CachedImageView>
    {
        public CachedImageRenderer(Context context) : base(context) { }
        public static void Init(bool? enableFastRenderer) { }
        protected override CachedImageView CreateNativeControl() => new CachedImageView(Context);
    }
}
