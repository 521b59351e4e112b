/*
 * Reads, writes and deletes planned ride feature collections as JSON files in the app data
 * directory. Each file access runs through LockFile, which waits on one static mutex shared by all
 * instances, so reads, writes and deletes are serialized on it. A null name, a missing file or a
 * missing directory ends the call without throwing.
 */
namespace DalleVik.Portable.Storage.V2
{
    using Newtonsoft.Json;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models.V2;
    using Splat;
    using DalleVik.Portable.Services;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// File based <see cref="IPlannedRideFileRepository"/> implementation.
    /// </summary>
    /// <seealso cref="IEnableLogger" />
    /// <seealso cref="IPlannedRideFileRepository" />
    public class PlannedRideFileRepository : IEnableLogger, IPlannedRideFileRepository
    {
        /// <summary>
        /// Static, so separate repository instances still queue on the same lock.
        /// </summary>
        private static readonly SafeMutex fileLock = new SafeMutex();

        private readonly IXamarinEssentialsService essentialsService;
        private readonly FileHelpers fileHelpers;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlannedRideFileRepository"/> class.
        /// </summary>
        /// <param name="essentialsService">The essentials service.</param>
        public PlannedRideFileRepository(IXamarinEssentialsService essentialsService)
        {
            this.essentialsService = essentialsService;
            // FileHelpers resolves a name to an existing file for DeleteFile and ParseFile, while
            // WriteFile searches the directory itself.
            fileHelpers = new FileHelpers(essentialsService);
        }

        /// <inheritdoc />
        public async Task WriteFile(string file, PlannedRideFeatureCollection features) => await LockFile(() =>
        {
            var directoryObject = new DirectoryInfo(essentialsService.AppDataDirectory);
            if (!directoryObject.Exists)
            {
                return;
            }

            // The name match is exact and case-sensitive; when no file matches, a FileInfo for the
            // new path in the same directory is used.
            var fileObject = directoryObject.GetFiles().FirstOrDefault(x => x.Name.Equals(file, StringComparison.Ordinal)) ?? new FileInfo(Path.Combine(directoryObject.FullName, file));

            // FileMode.Create makes the file or cuts an existing one to zero length, so old
            // content is fully replaced rather than partly overwritten.
            using var stream = fileObject.Open(FileMode.Create, FileAccess.Write);
            using var sw = new StreamWriter(stream);
            using var json = new JsonTextWriter(sw);
            new JsonSerializer().Serialize(json, features);
        });

        /// <inheritdoc />
        public async Task DeleteFile(string file)
        {
            var fileObject = fileHelpers.GetExistingFile(file);
            // The existence check runs before the lock is taken, so a missing file returns without
            // waiting on the mutex.
            if (fileObject?.Exists != true)
            {
                return;
            }

            await LockFile(() => fileObject.Delete());
        }

        /// <inheritdoc />
        public async Task<PlannedRideFeatureCollection> ParseFile(string fileName)
        {
            if (fileName == null)
            {
                this.Log().Debug("Null file string passed to ParseFile");
                return null;
            }

            PlannedRideFeatureCollection results = null;
            var file = fileHelpers.GetExistingFile(fileName);
            // results stays null when the file is missing, so callers get null both for a null
            // name and for an absent file.
            if (file != null && file.Exists)
            {
                await LockFile(() =>
                {
                    using var stream = file.OpenRead();
                    using var streamReader = new StreamReader(stream);
                    using var reader = new JsonTextReader(streamReader);
                    var serializer = new JsonSerializer();
                    results = serializer.Deserialize<PlannedRideFeatureCollection>(reader);
                });
            }

            return results;
        }

        /// <summary>
        /// Runs the synchronous operation while holding the mutex; the finally block releases it
        /// even when the operation throws, and only when WaitAsync reported it taken.
        /// </summary>
        private static async Task LockFile(Action fileOperation)
        {
            var isLocked = false;
            try
            {
                isLocked = await fileLock.WaitAsync();
                fileOperation();
            }
            finally
            {
                if (isLocked)
                {
                    fileLock.Release();
                }
            }
        }
    }
}
