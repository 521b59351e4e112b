/*
 * ImageResourceExtension is a XAML markup extension that turns a resource name into an ImageSource
 * loaded from this class's own assembly, and it returns null when no name is given.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// ContentProperty lets the resource name be written as the extension's unnamed content.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            string image = Source;

            // Resources are looked up only in the assembly that contains this class.
            return ImageSource.FromResource(image, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
