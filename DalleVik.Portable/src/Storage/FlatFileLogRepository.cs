/*
 * Reads, writes and deletes line-based position log files in the app data directory. Each
 * operation normalises the name with EnsureLogExtension and runs its file work through LockFile.
 * LockFile serialises that work on one static SafeMutex shared by all instances. A write replaces
 * the whole file with one ToString line per position, and ParseFile turns each line back into an
 * item through a caller-supplied parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class FlatFileLogRepository : IEnableLogger
    {
        readonly IXamarinEssentialsService essentialsService;
        /// <summary>
        /// Static, so every instance in the process queues on the same lock.
        /// </summary>
        static readonly SafeMutex fileLock = new SafeMutex();

        FileHelpers fileHelpers;

        public FlatFileLogRepository(IXamarinEssentialsService essentialsService)
        {
            this.essentialsService = essentialsService;

            fileHelpers = new FileHelpers(essentialsService);
        }

        public async Task WriteFile(string file, List<GeoCoordinate> positionLogs)
        {
            // Copies only latitude, longitude and elevation into PositionDetail, then writes
            // through the PositionDetail overload.
            var convertedPositionLogs =
                positionLogs.ConvertAll(input => new PositionDetail
                {
                    Latitude = input.Latitude,
                    Longitude = input.Longitude,
                    Elevation = input.Elevation
                });

            await WriteFile(file, convertedPositionLogs);
        }

        public async Task WriteFile(string file, List<PositionDetail> positionLogs)
        {
            file = file.EnsureLogExtension();

            // lock so another thread doesn't try to write to the same file
            async Task operation()
            {
                var folder = new DirectoryInfo(essentialsService.AppDataDirectory);

                // If the data directory is missing, the write is skipped with no error or log.
                if (!folder.Exists)
                {
                    return;
                }

                // The name match is ordinal, so it is case-sensitive.
                var fileObject = folder.GetFiles().FirstOrDefault(x => x.Name.Equals(file, StringComparison.Ordinal));

                // create the file if it doesn't exist
                if (fileObject == null)
                {
                    fileObject = new FileInfo(Path.Combine(folder.FullName, file));
                }

                // FileMode.Create truncates an existing file, so each write replaces the previous
                // log rather than appending to it.
                using (var stream = fileObject.Open(FileMode.Create, FileAccess.Write))
                using (var sw = new StreamWriter(stream))
                {
                    foreach (var positionLog in positionLogs)
                    {
                        await sw.WriteLineAsync(positionLog.ToString());
                    }
                }
            }

            await LockFile(operation);
        }

        public async Task DeleteFile(string file)
        {
            file = file.EnsureLogExtension();
            var fileObject = fileHelpers.GetExistingFile(file);

            void operation()
            {
                if (fileObject == null)
                {
                    return;
                }

                fileObject.Delete();
            }

            // Existence is checked before the lock is taken; a missing file returns without
            // locking.
            if (fileObject == null || !fileObject.Exists)
            {
                return;
            }

            await LockFile(operation);
        }

        //parse the file lines into the type specified in the deserializer
        public async Task<List<TItem>> ParseFile<TItem>(string fileName, Func<string, TItem> lineParser) where TItem : class
        {
            if(fileName == null)
            {
                this.Log().Debug("Null ride file string passed to ParseFile");
                return new List<TItem>();
            }

            fileName = fileName.EnsureLogExtension();
            var logRows = new List<TItem>();

            var file = fileHelpers.GetExistingFile(fileName);
            // A missing file gives an empty list.
            if (file == null || !file.Exists) { return logRows; }

            void operation()
            {
                using (var readStream = file.OpenRead())
                using (var reader = new StreamReader(readStream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            var row = lineParser(line);

                            // A null from the parser skips the line quietly, an exception skips it
                            // with a warning, and reading continues either way.
                            if (row == null)
                            {
                                continue;
                            }

                            logRows.Add(row);
                        }
                        catch (Exception e)
                        {
                            this.Log().Warn(e, $"Unable to parse log row: {fileName}:{line}");
                        }
                    }
                }
            }

            await LockFile(operation);

            return logRows;
        }

        /// <summary>
        /// Awaits the async operation inside the lock. Release runs only if WaitAsync reported that
        /// the lock was acquired, including when the operation throws, and the exception still
        /// propagates.
        /// </summary>
        static async Task LockFile(Func<Task> fileOperation)
        {
            var isLocked = false;
            try
            {
                isLocked = await fileLock.WaitAsync();

                await fileOperation.Invoke();
            }
            finally
            {
                if (isLocked)
                {
                    fileLock.Release();
                }
            }
        }

        /// <summary>
        /// Overload for synchronous work, used by DeleteFile and ParseFile, with the same acquire
        /// and release rule.
        /// </summary>
        static async Task LockFile(Action fileOperation)
        {
            var isLocked = false;
            try
            {
                isLocked = await fileLock.WaitAsync();

                fileOperation.Invoke();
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
