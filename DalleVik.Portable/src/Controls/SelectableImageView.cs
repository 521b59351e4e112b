using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// Gallery thumbnail. A tap toggles selection, dims the image, shows the checkbox, and reports
    /// the pick to the owning gallery.
    /// </summary>
    public class SelectableImageView : AbsoluteLayout
    {
        public SelectableImageView(ImageGalleryFlexLayout parentGallery)
        {
            // Used for Xamarin UI Test custom Id in the inspect visual tree in Xamarin Test Recorder
            // blue-print to refer to the control in the Xamarin UI Tests
            this.AutomationId = nameof(SelectableImageView);

            this.parentGallery = parentGallery;

            // BindingContext is still null here. OnBindingContextChanged passes later contexts on
            // to the image.
            imageContent = new CachedImage
            {
                // Used for Xamarin UI Test custom Id in the inspect visual tree
                // in Xamarin Test Recorder
                // blue-print to refer to the control in the Xamarin UI Tests
                AutomationId = "imgContent",
                Aspect = Aspect.AspectFill,
                BitmapOptimizations = true,
                LoadingPlaceholder = "IconPlaceholderPhoto.png",
                BackgroundColor = ColorPalette.Gray,
                DownsampleUseDipUnits = true,
                BindingContext = this.BindingContext
            };

            var checkbox = new Checkbox
            {
                // Used for Xamarin UI Test custom Id in the inspect visual tree
                // in Xamarin Test Recorder
                // blue-print to refer to the control in the Xamarin UI Tests
                AutomationId = "checkbox",

                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(10),
                BindingContext = this
            };

            // The checkbox is bound to this view, so it shows only while IsSelected is true. That
            // relies on the setter raising "IsSelected".
            checkbox.SetBinding(IsVisibleProperty, "IsSelected");

            // Proportional x of 1 and y of 0 pin the checkbox to the top-right corner.
            AbsoluteLayout.SetLayoutBounds(checkbox, new Rectangle(1, 0, 20, 20));
            AbsoluteLayout.SetLayoutFlags(checkbox, AbsoluteLayoutFlags.PositionProportional);

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            IsClippedToBounds = true;

            Children.Add(imageContent);
            Children.Add(checkbox);

            var tapper = new TapGestureRecognizer();

            tapper.Tapped += (s, e) =>
            {
                // The state flips first, so the gallery hears add or remove to match the new
                // value. BindingContext must be an ImageModel or the cast throws.
                IsSelected = !IsSelected;

                if (IsSelected)
                {
                    this.parentGallery.AddSelectedImage((ImageModel)BindingContext);
                }
                else
                {
                    this.parentGallery.RemoveSelectedImage((ImageModel)BindingContext);
                }
            };

            GestureRecognizers.Add(tapper);

            SizeChanged += ((sender, e) =>
            {
                // Uses WidthRequest, not the measured width, and makes the image a square of that
                // size.
                var myWidth = ((SelectableImageView)sender).WidthRequest;

                if (imageContent.WidthRequest != myWidth)
                {
                    imageContent.WidthRequest = myWidth;
                    imageContent.HeightRequest = myWidth;
                }
            });
        }

        bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Repeated sets raise no notification, so the opacity is not reapplied.
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                OnPropertyChanged();
            }
        }

        readonly ImageGalleryFlexLayout parentGallery;

        readonly CachedImage imageContent;

        protected override void OnBindingContextChanged()
        {
            // The image follows this view's context, since it was created before one was assigned.
            imageContent.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "IsSelected")
            {
                if (IsSelected)
                {
                    // Selected images are shown at half opacity beneath the checkbox.
                    imageContent.Opacity = 0.5;
                }
                else
                {
                    imageContent.Opacity = 1;
                }
            }
        }
    }
}
