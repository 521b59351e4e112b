/*
 * Contract for images: map images to downsampled paths synchronously, downsample them
 * asynchronously, upload an image with its bytes, and read a GeoCoordinate from a file's EXIF
 * data.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IImageService
    {
        IEnumerable<ImageModel> GetDownsampledImagePaths(IEnumerable<ImageModel> images);
        Task<IEnumerable<ImageModel>> DownsampleImages(IEnumerable<ImageModel> images);
        Task PostImage(ImageModel image, byte[] bytes);
        GeoCoordinate GetImageGeoLocationFromExif(string path);
    }
}
