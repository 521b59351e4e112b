/*
 * Shows one image and cross-fades to a new one whenever Source changes. The change callback on the
 * Source property runs Transition. Transition puts a transparent image in grid cell 0,0, fades it
 * in over one second, and then removes the old image. When Source becomes null or empty,
 * Transition instead fades out and removes the current image. A change to AspectRatio reaches only
 * the image shown at that moment.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable;
using Xamarin.Forms;
using System.Collections.Generic;

namespace DalleVik.Portable.Controls
{
    public class ImageWithFadeTransition : Grid
    {
        /// <summary>
        /// This is the image on screen. After a fade-in, Transition replaces it with the new image;
        /// after a fade-out, it still points at the removed one.
        /// </summary>
        private CachedImageAligned currentImage;

        public ImageWithFadeTransition()
        {
            AutomationId = "ImageWithFadeTransition";

            // Source is still the property default, string.Empty, here, so the first image starts
            // with nothing to show.
            currentImage = new CachedImageAligned{Source = Source, Aspect = AspectRatio};
            Children.Add(currentImage, 0, 0);
        }
        
        public static BindableProperty SourceProperty => sourceProperty;

        public static BindableProperty AspectRatioProperty => aspectRatioProperty;

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set
            {
                // The ordinal check returns on an equal value before SetValue, so neither the
                // change callback nor Transition runs.
                if (string.Equals(Source, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(SourceProperty, value);
                OnPropertyChanged(nameof(Source));
            }
        }

        public Aspect AspectRatio
        {
            get => (Aspect)GetValue(AspectRatioProperty);
            set
            {
                if (AspectRatio == value)
                {
                    return;
                }
                SetValue(AspectRatioProperty, value);
                OnPropertyChanged(nameof(AspectRatio));
            }
        }

        async Task Transition()
        {
            if (Source != null && Source != string.Empty)
            {
                // The new image is added after the current one and starts at opacity 0, so it sits
                // on top unseen and the fade reveals it over the old picture.
                var nextImage = new CachedImageAligned
                {
                    Opacity = 0,
                    Source = Source,
                    Aspect = AspectRatio
                };
                Children.Add(nextImage, 0, 0);
                try
                {
                    await nextImage.FadeTo(1, 1000);
                }
                catch
                {
                    // If the animation throws, the image jumps to full opacity so the swap still
                    // completes.
                    nextImage.Opacity = 1;
                }
                // The old image is removed only after the fade ends, so both images share the cell
                // for that second.
                Children.Remove(currentImage);
                currentImage = nextImage;
            }
            else
            {
                try
                {
                    await currentImage.FadeTo(0, 1000);
                }
                catch
                {
                    currentImage.Opacity = 0;
                }
                Children.Remove(currentImage);
            }
        }

        /// <summary>
        /// The async lambda sits on a void delegate, so SetValue returns at the first await rather
        /// than after the fade. Setting Source inside it hits the equal-value check and does
        /// nothing.
        /// </summary>
        static BindableProperty sourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ImageWithFadeTransition), string.Empty, BindingMode.TwoWay, null, async (bindable, oldValue, newValue) =>
        {
            var newSource = (string)newValue;
            var imageWithFadeTransition = (ImageWithFadeTransition)bindable;
            imageWithFadeTransition.Source = newSource;
            await imageWithFadeTransition.Transition();
        });

        static BindableProperty aspectRatioProperty = BindableProperty.Create(nameof(AspectRatio), typeof(Aspect), typeof(ImageWithFadeTransition), default(Aspect), BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
        {
            var newAspectRatio = (Aspect)newValue;
            var imageWithFadeTransition = (ImageWithFadeTransition)bindable;
            imageWithFadeTransition.AspectRatio = newAspectRatio;
            // An image that is mid-fade keeps the aspect it was created with, even after it
            // becomes currentImage.
            imageWithFadeTransition.currentImage.Aspect = newAspectRatio;
        });



    }
}
