/*
 * Extends the cached image control with an Alignment bindable property that defaults to Center and
 * binds two-way.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class CachedImageAligned : CachedImage
    {
        private static BindableProperty alignmentProperty = BindableProperty.Create(nameof(Alignment),
            typeof(ImageAlignmentMask),
            typeof(CachedImageAligned),
            ImageAlignmentMask.Center,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => { ((CachedImageAligned)bindable).Alignment = (ImageAlignmentMask)newValue; });

        public static BindableProperty AlignmentProperty => alignmentProperty;

        public ImageAlignmentMask Alignment
        {
            get => (ImageAlignmentMask)GetValue(AlignmentProperty);
            set
            {
                // Skipping equal values keeps the callback's write-back from calling SetValue and
                // OnPropertyChanged again.
                if (Alignment == value)
                {
                    return;
                }

                SetValue(AlignmentProperty, value);

                OnPropertyChanged();
            }
        }


        public CachedImageAligned()
        {
        }
    }
}
