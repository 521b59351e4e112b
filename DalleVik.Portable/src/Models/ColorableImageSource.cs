/*
 * Wraps an image name together with an image source that is built only on Android, and lets a
 * plain string convert implicitly into an instance.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class ColorableImageSource
    {
        public ColorableImageSource()
        {

        }

        public ColorableImageSource(string imageName) : this(imageName, null)
        {
        }

        public ColorableImageSource(string imageName, ImageSource imageSource = null)
        {
            ImageName = imageName;
            // On other platforms ImageSource stays null, even when one is passed in.
            if (Device.RuntimePlatform == Device.Android)
            {
                ImageSource = imageSource ?? GetImageSource();
            }
        }

        public string ImageName { get; private set; }
        public ImageSource ImageSource { get; private set; }

        public bool IsImageInResources
        {
            get
            {
                // Any name under the DalleVik.Portable.Resources prefix counts as embedded. After
                // the parameterless constructor ImageName is null, and this check throws.
                if (ImageName.StartsWith("DalleVik.Portable.Resources"))
                {
                    return true;
                }
                return false;
            }
        }

        public static implicit operator ColorableImageSource(string s)
        {
            return new ColorableImageSource(s);
        }

        public override string ToString()
        {
            return ImageName;
        }

        private ImageSource GetImageSource()
        {
            // Delegates to the converter with the current culture and no parameter.
            return (ImageSource)new StringToImageSourceConverter(false).Convert(ImageName, typeof(ImageSource), null, CultureInfo.CurrentCulture);
        }
    }
}
