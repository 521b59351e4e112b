// Stand-in for FFImageLoading's ImageService (the image loader and its caches); nothing is loaded or cached here.
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false) => Task.CompletedTask;
    }
}
