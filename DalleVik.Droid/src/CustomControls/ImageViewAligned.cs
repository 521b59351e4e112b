/*
 * Shows an image in Matrix scale mode, enlarged to cover the view whenever the view is larger than
 * the image in either dimension, then placed according to an alignment bit mask. The matrix is
 * rebuilt on each layout pass, and setting Alignment requests a new layout so the position is
 * recomputed.
 */
using System;

using Android.Content;
using Android.Util;

using FFImageLoading.Forms.Platform;

using DalleVik.Portable.Models;

namespace DalleVik.Droid.CustomControls
{
    public class ImageViewAligned : CachedImageView
    {
        private ImageAlignmentMask alignment;

        public ImageViewAligned(Context context) : base(context)
        {
            Setup();
        }

        public ImageViewAligned(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Setup();
        }

        public ImageViewAligned(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
            Setup();
        }

        public ImageAlignmentMask Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                // Asks for a new layout so that OnLayout rebuilds the matrix with the new
                // alignment.
                this.RequestLayout();
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (Drawable != null)
            {
                var availW = right - left;
                var availH = bottom - top;

                var bitmapW = Drawable.IntrinsicWidth;
                var bitmapH = Drawable.IntrinsicHeight;
                var scaleFactor = 1f;
                // The image is only enlarged, never shrunk. An image larger than the view in both
                // dimensions stays at scale 1 and is cropped by the alignment.
                if (availW > bitmapW || availH > bitmapH)
                {
                    var scaleWidth = (float)availW / (float)bitmapW;
                    // Choosing the larger ratio covers the view in both directions. For example, a
                    // 400x300 view and a 200x200 image give ratios 2 and 1.5, so the scale is 2
                    // and the image becomes 400x400.
                    scaleFactor = Math.Max(availH / (float) bitmapH, scaleWidth);
                }

                var scaledW = bitmapW * scaleFactor;
                var scaledH = bitmapH * scaleFactor;
                var matrix = ImageMatrix;
                matrix.SetScale(scaleFactor, scaleFactor, 0, 0);

                // With no alignment bits set the image is centred. In the 400x400 example, transY
                // is (300-400)/2 = -50, so 50 pixels are cropped from the top and from the bottom.
                var transX = (availW - scaledW) / 2f;
                var transY = (availH - scaledH) / 2f;

                // Left takes precedence over Right when both bits are set.
                if (((int)Alignment & (int)ImageAlignmentMask.Left) != 0)
                {
                    transX = 0;
                } else if (((int)Alignment & (int) ImageAlignmentMask.Right) != 0)
                {
                    transX = availW - scaledW;
                }

                // Top takes precedence over Bottom. In the example, Top gives transY 0 and Bottom
                // gives 300-400 = -100.
                if(((int)Alignment & (int) ImageAlignmentMask.Top) != 0)
                {
                    transY = 0;
                } else if (((int)Alignment & (int)ImageAlignmentMask.Bottom) != 0)
                {
                    transY = availH - scaledH;
                }
                
                matrix.PostTranslate(transX, transY);
                ImageMatrix = matrix;
            }
            base.OnLayout(changed, left, top, right, bottom);
        }

        private void Setup()
        {
            // The Matrix scale type makes the view draw with the ImageMatrix that OnLayout builds.
            SetScaleType(ScaleType.Matrix);
        }
    }
}
