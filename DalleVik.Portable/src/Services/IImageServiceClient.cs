/*
 * Declares an image client whose only member of its own is Post, which sends an image model
 * together with its raw bytes.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Image upload endpoint and synchronisation source.
    /// </summary>
    public interface IImageServiceClient : ISynchronizableSource<ImageModel>
    {
        /// <summary>
        /// The cancellation source is optional, so callers may omit it; the result is a Task of
        /// ImageModel rather than a plain Task.
        /// </summary>
        Task<ImageModel> Post(ImageModel image, byte[] bytes, CancellationTokenSource tokenSource = null);
    }
}
