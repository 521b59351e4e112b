/*
 * ImageGalleryFlexLayout shows an ImageModel collection as a wrapping grid of square
 * SelectableImageView tiles and keeps a second collection of the selected models. The tile size
 * comes from the layout's current width and a per-idiom minimum, and it is worked out again on
 * every size change. Tiles are rebuilt only when ImageGroupSource is assigned a collection with a
 * different count. Changes to items inside a collection do not trigger a rebuild.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Controls
{
    public class ImageGalleryFlexLayout : FlexLayout
    {
        private static readonly BindableProperty imageGroupProperty = BindableProperty.Create(
            propertyName: nameof(ImageGroupSource),
            returnType: typeof(ObservableCollection<ImageModel>),
            declaringType: typeof(ImageGalleryFlexLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindableObject, oldValue, newValue) => ((ImageGalleryFlexLayout)bindableObject).ImageGroupChanged(bindableObject, (ObservableCollection<ImageModel>)oldValue, (ObservableCollection<ImageModel>)newValue)
        );

        /// <summary>
        /// No changed-callback is set, so replacing the selection collection leaves existing tiles'
        /// selected state as it is.
        /// </summary>
        private static readonly BindableProperty selectedImagesProperty = BindableProperty.Create(
            propertyName: nameof(SelectedImagesSource),
            returnType: typeof(ObservableCollection<ImageModel>),
            declaringType: typeof(ImageGalleryFlexLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: null
        );

        readonly double minimumImageSizePhone;
        readonly double minimumImageSizeTablet;


        double imageWidth;

        public ImageGalleryFlexLayout()
        {
            // Phones aim for tiles at least 100 wide and tablets at least 120.
            minimumImageSizePhone = 100;
            minimumImageSizeTablet = 120;

            AutomationId = nameof(ImageGalleryFlexLayout);

            // Assigning an empty collection here runs ImageGroupChanged, which exits because the
            // collection is empty, so no tiles are created yet.
            ImageGroupSource = new ObservableCollection<ImageModel>();
            SelectedImagesSource = new ObservableCollection<ImageModel>();

            BackgroundColor = ColorPalette.LightGray;

            Wrap = FlexWrap.Wrap;
            AlignContent = FlexAlignContent.End;

            double minimumImageSize = minimumImageSizePhone;
            int spacingPerImage = 2;
            if (Device.Idiom == TargetIdiom.Tablet)
                minimumImageSize = minimumImageSizeTablet;

            // Before the first layout Width is -1, so this first result is 0, and the SizeChanged
            // handler sets the real size.
            imageWidth = CalculateImageWidth(minimumImageSize, spacingPerImage);

            SizeChanged += (sender, e) =>
            {
                imageWidth = CalculateImageWidth(minimumImageSize, spacingPerImage);
                ResizeSelectableImageViews();
            };
        }

        public static BindableProperty ImageGroupProperty => imageGroupProperty;

        public static BindableProperty SelectedImagesProperty => selectedImagesProperty;

        public ObservableCollection<ImageModel> ImageGroupSource
        {
            get => (ObservableCollection<ImageModel>)GetValue(imageGroupProperty);
            set
            {
                // object.Equals compares these collections by reference, so assigning the same
                // instance again does nothing.
                if (Equals(ImageGroupSource, value))
                    return;

                SetValue(imageGroupProperty, value);
                OnPropertyChanged(nameof(ImageGroupSource));
            }
        }

        public ObservableCollection<ImageModel> SelectedImagesSource
        {
            get => (ObservableCollection<ImageModel>)GetValue(selectedImagesProperty);
            set
            {
                if (Equals(SelectedImagesSource, value))
                    return;

                SetValue(selectedImagesProperty, value);
                OnPropertyChanged(nameof(SelectedImagesSource));
            }
        }

        /// <summary>
        /// AddSelectedImage does not check for duplicates, so adding the same model twice stores it
        /// twice.
        /// </summary>
        public void AddSelectedImage(ImageModel image)
        {
            if (image == null)
                return;

            SelectedImagesSource.Add(image);
        }

        public void RemoveSelectedImage(ImageModel image)
        {
            if (image == null)
                return;

            SelectedImagesSource.Remove(image);
        }

        private void ImageGroupChanged(BindableObject bindable, ObservableCollection<ImageModel> oldValue, ObservableCollection<ImageModel> newValue)
        {
            // The reload is skipped when the new collection is null or empty, or when its count
            // equals the old one's; a null old value counts as different from any new count.
            if (ImageGroupSource == null || !ImageGroupSource.Any() || oldValue?.Count == newValue?.Count)
                return;

            ReloadSelectableImageViews();
        }

        private void ReloadSelectableImageViews()
        {
            // Every tile is rebuilt from scratch, and the selected state is taken from the
            // selection collection.
            Children.Clear();

            foreach (var imageModel in ImageGroupSource)
            {
                var image = new SelectableImageView(this)
                {
                    Margin = new Thickness(1),
                    WidthRequest = imageWidth,
                    HeightRequest = imageWidth
                };

                // Matching is done by Guid, so a selected model that is a different instance with
                // the same Guid still marks the tile.
                if (SelectedImagesSource.Any(img => img.Guid == imageModel.Guid))
                    image.IsSelected = true;

                if (image is View bob)
                {
                    // Each tile's BindingContext is its ImageModel.
                    bob.BindingContext = imageModel;
                    Children.Add(bob);
                }
            }
        }

        private void ResizeSelectableImageViews()
        {
            foreach (var child in Children)
            {
                // The cast assumes every child is a VisualElement, which holds for the tiles added
                // in ReloadSelectableImageViews.
                var view = (VisualElement)child;
                view.WidthRequest = imageWidth;
                view.HeightRequest = imageWidth;
            }
        }

        /// <summary>
        /// The row is split into as many tiles as fit at the minimum size, and each tile then
        /// shrinks by the spacing. For example, a width of 375 with a minimum of 100 gives 3 per
        /// row and 375/3 - 2 = 123, and the 1-unit margin on each side brings each tile back to
        /// 125.
        /// </summary>
        private double CalculateImageWidth(double minimumImageSize, double spacingPerImage)
        {
            double totalWidth = Width;
            if (totalWidth > -1)
            {
                int imagesPerRow = (int)(totalWidth / minimumImageSize);
                double imageWidth = (totalWidth / imagesPerRow) - spacingPerImage;
                return imageWidth;
            }

            return 0;
        }
    }
}
