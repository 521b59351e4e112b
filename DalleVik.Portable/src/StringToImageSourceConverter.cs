/*
 * Turns a bound string into a Xamarin.Forms ImageSource by checking its form in order: blank gives
 * null, a resource-prefixed name loads an embedded resource, an absolute non-file URI loads
 * remotely, and a file URI, cached file name or any other string loads from disk. When constructed
 * with useThumbnail, file paths are first mapped through GraphicsService to a thumbnail path.
 * Dependencies come from the TinyIoC container, and the FileHelpers instance is static, so every
 * converter shares one. ConvertBack only returns the ImageSource's ToString text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Acr.XamForms.Mobile.IO;
using Splat;
using DalleVik.Portable.Graphics;
using TinyIoC;

namespace DalleVik.Portable
{
  public class StringToImageSourceConverter : IValueConverter, IEnableLogger
  {
      public StringToImageSourceConverter() : this(false)
      {
      }

      public StringToImageSourceConverter(bool useThumbnail)
      {
          this.useThumbnail = useThumbnail;
          this.graphics = TinyIoCContainer.Current.Resolve<GraphicsService>();
      }

      private static FileHelpers fileHelpers = new FileHelpers(TinyIoCContainer.Current.Resolve<IFileSystem>());

      private bool useThumbnail;
      private GraphicsService graphics;

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
          ImageSource result = null;
          // A non-string value makes this cast throw; a null passes and ends in the blank branch
          // with a null result.
          var valueString = (string)value;

          this.Log().Debug("StringToImageSourceConverter " + valueString);
          if (String.IsNullOrWhiteSpace(valueString))
          {

          }
          else if (valueString.StartsWith("DalleVik.Portable.Resources")){
              result = ImageSource.FromResource(valueString);
         }
         else {
              Uri uri;
              var isValidUri = Uri.TryCreate(valueString, UriKind.Absolute, out uri);
              if (isValidUri && !uri.IsFile)
              {
                  result = ImageSource.FromUri(uri);
              }
              else if (isValidUri && uri.IsFile)
              {
                    if(useThumbnail)
                    {
                        var newUri = graphics.GetThumbnailPath((string)value);
                        result = ImageSource.FromFile(newUri);
                    }
                    else
                        result = ImageSource.FromFile((string)value);
              }
              else if (fileHelpers.CacheFileExists(valueString))
              {
                  // File exists, so we can point the UI to it
                  if (useThumbnail)
                  {
                      // Strings that do not parse as an absolute URI are looked up in the cache by
                      // name, and the thumbnail is derived from the resolved cache path, not the
                      // raw name.
                      var newUri = graphics.GetThumbnailPath(fileHelpers.GetCachePath(valueString));
                      result = ImageSource.FromFile(newUri);
                  }
                  else
                      result = ImageSource.FromFile(fileHelpers.GetCachePath(valueString));
              }
              else
              {
                  // A string that is neither a URI nor cached is handed to FromFile unchanged.
                  result = ImageSource.FromFile((string)value);
              }
          }

          return result;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
          // A value that is not an ImageSource makes this cast throw.
          var result = (ImageSource) value;
          return result.ToString();
      }
  }
}
