/*
 * A bindable, syncable image record. Each setter returns early on an equal value; otherwise it
 * stores the value, sets IsChanged and raises a FieldTranslations-named notification through the
 * base. Setters for inputs read by the two computed ImageSource properties also raise
 * notifications for those sources, so bound views re-read them. The sources choose between
 * in-memory bytes, a local file, remote URLs and the cache path, and are left out of JSON.
 * HasBeenSynced alone picks the sync action. Clone copies every own field, then hands inherited
 * state to the base.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using DalleVik.Portable.Synchronizer2;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class ImageModel : ModelWithLocation, ISynchronizableWithSyncScenarioOverride, ICloneable<ImageModel>
    {
        #region Public Properties
        public AppSku AppSku
        {
            get { return appSku; }
            set { if (appSku == value) return; appSku = value; IsChanged = true; OnPropertyChanged(FieldTranslations.AppSku); }
        }

        public string CachePath
        {
            get { return cachePath; }
            // CachePath is the last fallback of both image sources, so changing it raises
            // LargeImageSource and SmallImageSource as well as its own name.
            set { if (string.Equals(cachePath, value, StringComparison.Ordinal)) return; cachePath = value; IsChanged = true; OnPropertyChanged(FieldTranslations.LargeImageSource); OnPropertyChanged(FieldTranslations.SmallImageSource); OnPropertyChanged(FieldTranslations.CachePath); }
        }

        public string ImagePath
        {
            get { return imagePath; }
            set { if (string.Equals(imagePath, value, StringComparison.Ordinal)) return; imagePath = value; IsChanged = true; OnPropertyChanged(FieldTranslations.LargeImageSource); OnPropertyChanged(FieldTranslations.SmallImageSource); OnPropertyChanged(FieldTranslations.ImagePath); }
        }

        public int ImagePathOrientationInDegrees
        {
            get { return imagePathOrientationInDegrees; }
            set { if (imagePathOrientationInDegrees == value) return; imagePathOrientationInDegrees = value; IsChanged = true; OnPropertyChanged(FieldTranslations.ImagePathOrientationInDegrees); }
        }

        public string ThumbnailPath
        {
            get { return thumbnailPath; }
            // Unlike the other path and URL setters, this one raises no image-source notification,
            // because neither computed source reads ThumbnailPath.
            set { if (string.Equals(thumbnailPath, value, StringComparison.Ordinal)) return; thumbnailPath = value; IsChanged = true; OnPropertyChanged(FieldTranslations.ThumbnailPath); }
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set { if (string.Equals(imageUrl, value, StringComparison.Ordinal)) return; imageUrl = value; IsChanged = true; OnPropertyChanged(FieldTranslations.LargeImageSource); OnPropertyChanged(FieldTranslations.SmallImageSource); OnPropertyChanged(FieldTranslations.ImageUrl); }
        }

        public string ThumbnailUrl
        {
            get { return thumbnailUrl; }
            set { if (string.Equals(thumbnailUrl, value, StringComparison.Ordinal)) return; thumbnailUrl = value; IsChanged = true; OnPropertyChanged(FieldTranslations.LargeImageSource); OnPropertyChanged(FieldTranslations.SmallImageSource); OnPropertyChanged(FieldTranslations.ThumbnailUrl); }
        }

        public DateTime? TimeStamp
        {
            get { return imageTimeStamp; }
            // Nullable.Equals treats two nulls as equal, so assigning null over null raises
            // nothing and leaves IsChanged untouched.
            set { if (Nullable.Equals(TimeStamp, value)) return; imageTimeStamp = value; IsChanged = true; OnPropertyChanged(FieldTranslations.TimeStamp); }
        }

        public int OriginalHeight
        {
            get { return originalHeight; }
            set { if (originalHeight == value) return; originalHeight = value; IsChanged = true; OnPropertyChanged(FieldTranslations.OriginalHeight); }
        }

        public int OriginalWidth
        {
            get { return originalWidth; }
            set { if (originalWidth == value) return; originalWidth = value; IsChanged = true; OnPropertyChanged(FieldTranslations.OriginalWidth); }
        }

        public bool HasBeenSynced
        {
            get { return hasBeenSynced; }
            set { if (hasBeenSynced == value) return; hasBeenSynced = value; IsChanged = true; OnPropertyChanged(FieldTranslations.HasBeenSynced); }
        }
        public byte[] ImageAsByteArray
        {
            get { return imageAsByteArray; }
            // object.Equals on arrays compares references. A new array with identical bytes
            // therefore counts as a change, while reassigning the same instance does not.
            set { if (object.Equals(ImageAsByteArray, value)) return; imageAsByteArray = value; IsChanged = true; OnPropertyChanged(FieldTranslations.LargeImageSource); OnPropertyChanged(FieldTranslations.SmallImageSource); OnPropertyChanged(FieldTranslations.ImageAsByteArray); }
        }

        [JsonIgnore]
        public ImageSource LargeImageSource
        {
            get
            {
                // Order of preference is bytes, ImagePath, ImageUrl, ThumbnailUrl, then CachePath.
                // With no bytes, an empty ImagePath and both URLs set, this returns the full
                // ImageUrl.
                if (ImageAsByteArray != null)
                {
                    // The lambda builds a fresh MemoryStream over the current array each time it
                    // is invoked, so the source can be opened more than once.
                    return ImageSource.FromStream(() => new MemoryStream(ImageAsByteArray));
                }
                else if (!string.IsNullOrEmpty(ImagePath))
                {
                    return ImageSource.FromFile(ImagePath);
                }
                else if (!string.IsNullOrEmpty(ImageUrl))
                {
                    // new Uri needs an absolute URI string; a relative or malformed ImageUrl makes
                    // this getter throw.
                    return ImageSource.FromUri(new Uri(ImageUrl));
                }
                else if (!string.IsNullOrEmpty(ThumbnailUrl))
                {
                    return ImageSource.FromUri(new Uri(ThumbnailUrl));
                }
                // Reached when every other input is null or empty. CachePath itself is not checked
                // for emptiness.
                return ImageSource.FromFile(CachePath);
            }
        }

        [JsonIgnore]
        public ImageSource SmallImageSource
        {
            get
            {
                // Same order as LargeImageSource except that ThumbnailUrl comes before ImageUrl.
                // In the case where both URLs are set, this returns the thumbnail while the large
                // source returns the full image.
                if (ImageAsByteArray != null)
                {
                    return ImageSource.FromStream(() => new MemoryStream(ImageAsByteArray));
                }
                else if (!string.IsNullOrEmpty(ImagePath))
                {
                    return ImageSource.FromFile(ImagePath);
                }
                else if (!string.IsNullOrEmpty(ThumbnailUrl))
                {
                    return ImageSource.FromUri(new Uri(ThumbnailUrl));
                }
                else if (!string.IsNullOrEmpty(ImageUrl))
                {
                    return ImageSource.FromUri(new Uri(ImageUrl));
                }
                return ImageSource.FromFile(CachePath);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The scenario is not consulted: an image never synced yields LocalStore, a synced one
        /// RemoteStore.
        /// </summary>
        public SyncAction? OverrideForScenario(SyncScenario scenario)
        {
            return HasBeenSynced ? SyncAction.RemoteStore : SyncAction.LocalStore;
        }

        #endregion

        #region ICloneable<ImageModel>

        /// <summary>
        /// Returns a new instance filled by PopulateClone. A caller holding a derived instance can
        /// reuse PopulateClone on its own target.
        /// </summary>
        public ImageModel Clone()
        {
            var clone = new ImageModel();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Values are assigned through the setters. On a fresh clone, each non-default value sets
        /// the clone's IsChanged and raises its notifications. base.PopulateClone runs last.
        /// </summary>
        public void PopulateClone(ImageModel clone)
        {
            clone.AppSku = this.AppSku;
            clone.CachePath = this.CachePath;
            clone.ImagePath = this.ImagePath;
            clone.ImagePathOrientationInDegrees = this.ImagePathOrientationInDegrees;
            clone.ThumbnailPath = this.ThumbnailPath;
            clone.ImageUrl = this.ImageUrl;
            clone.ThumbnailUrl = this.ThumbnailUrl;
            clone.TimeStamp = this.TimeStamp;
            clone.OriginalHeight = this.OriginalHeight;
            clone.OriginalWidth = this.OriginalWidth;
            clone.HasBeenSynced = this.HasBeenSynced;
            // Array.Clone gives the copy its own byte array, so editing one instance's bytes
            // leaves the other's alone. A null array stays null.
            clone.ImageAsByteArray = (byte[])this.ImageAsByteArray?.Clone();
            base.PopulateClone(clone);
        }

        #endregion

        /// <summary>
        /// Backing fields. Within this class each is written only by its property's setter, which
        /// is where the change tracking happens.
        /// </summary>
        AppSku appSku;
        string cachePath;
        string imagePath;
        int imagePathOrientationInDegrees;
        string thumbnailPath;
        string imageUrl;
        string thumbnailUrl;
        DateTime? imageTimeStamp;
        int originalHeight;
        int originalWidth;
        bool hasBeenSynced = false;
        byte[] imageAsByteArray;
    }
}
