/*
 * Base for the platform graphics services. Subclasses supply resource lookup, decoding to IImage
 * and saving to the gallery, while this class does the SkiaSharp work they share. GetThumbnailPath
 * writes a JPEG copy, bounded to 256 pixels, beside an image on first request and reuses it
 * afterwards. The DownsampleImage overloads decode a file or a byte array and write the scaled
 * JPEG.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using SkiaSharp;

namespace DalleVik.Portable.Graphics
{
    /// <summary>
    /// Image file work shared by the platforms; decoding for display and the gallery are the platform's.
    /// </summary>
    public abstract class GraphicsService
    {
        private const int ThumbnailSize = 256;

        protected GraphicsService(IXamarinEssentialsService essentialsService)
        {
        }

        public abstract bool DoesLocalResourceExist(string filename);
        public abstract IImage ImageFromFile(string sourceFile);
        public abstract IImage ImageFromByteArray(byte[] sourceArray);
        public abstract Task SaveImageToGalleryAsync(string path);

        /// <summary>
        /// Starts the save without waiting for it to finish.
        /// </summary>
        public void ImageToGallery(string path) => SaveImageToGalleryAsync(path);

        public byte[] FileToBytes(string path) => File.ReadAllBytes(path);

        /// <summary>
        /// The path of a small copy beside the image, made on first use; the image itself when it can't be made.
        /// </summary>
        public string GetThumbnailPath(string path)
        {
            // For example, /data/img.jpg gives /data/thumb_img.jpg. The content is JPEG whatever
            // extension the name keeps.
            var thumbnail = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, "thumb_" + Path.GetFileName(path));
            if (!File.Exists(thumbnail) && File.Exists(path))
                DownsampleImage(path, thumbnail, ThumbnailSize);
            // When decoding failed and nothing was written, the original image path is returned.
            return File.Exists(thumbnail) ? thumbnail : path;
        }

        public void DownsampleImage(string sourcePath, string targetPath, int maxWidthOrHeight)
        {
            using (var bitmap = SKBitmap.Decode(sourcePath))
                Downsample(bitmap, targetPath, maxWidthOrHeight);
        }

        public void DownsampleImage(byte[] source, string targetPath, int maxWidthOrHeight)
        {
            using (var bitmap = SKBitmap.Decode(source))
                Downsample(bitmap, targetPath, maxWidthOrHeight);
        }

        private static void Downsample(SKBitmap bitmap, string targetPath, int maxWidthOrHeight)
        {
            // SKBitmap.Decode gives null for data it cannot read, and then no file is written.
            if (bitmap == null)
                return;
            // The scale is capped at 1, so images are never enlarged. A 1024x512 image with max
            // 256 gets 0.25 and becomes 256x128, while a 200x100 image stays 200x100.
            var scale = Math.Min(1.0, (double)maxWidthOrHeight / Math.Max(bitmap.Width, bitmap.Height));
            // Max(1, ...) keeps a very thin image from getting a zero width or height.
            var info = new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)));
            using (var resized = scale < 1.0 ? bitmap.Resize(info, SKFilterQuality.High) : bitmap.Copy())
            using (var image = SKImage.FromBitmap(resized))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
            using (var stream = File.Create(targetPath))
                data.SaveTo(stream);
        }
    }
}
