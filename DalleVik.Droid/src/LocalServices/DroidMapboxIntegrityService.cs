using System;
using System.IO;
using System.Linq;
using Android.Database.Sqlite;
using Android.OS;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Droid.LocalServices
{
    public class DroidMapboxIntegrityService : IMapboxIntegrityService, IEnableLogger
    {
        private readonly IXamarinEssentialsService essentialsService;

        public DroidMapboxIntegrityService(IXamarinEssentialsService essentialsService)
        {
            this.essentialsService = essentialsService;
        }

        public void MakeMapboxCacheCorrupt()
        {
        }

        public async System.Threading.Tasks.Task<bool> VerifyAndRepairMapboxCache()
        {
            // Delay(0) is already complete, so the method continues synchronously on the caller's
            // thread all the way to its end.
            await System.Threading.Tasks.Task.Delay(0);

            var cacheFile = this.MapboxCacheFile();
            if (cacheFile?.Exists != true)
            {
                // A missing cache file counts as not corrupt.
                return false;
            }

            bool isCacheCorrupt = false;
            Java.Util.Timer cancelTimer = new Java.Util.Timer();
            try
            {
                var cancellationSignal = new CancellationSignal();

                using var db = SQLiteDatabase.OpenDatabase(cacheFile.FullName, null, DatabaseOpenFlags.ReadonlyFlag);
                {
                    var sqlTimerTask = new SqlTimerTask(cancellationSignal);
                    // After 1000 ms the timer task cancels the signal, which aborts a slow
                    // quick_check.
                    cancelTimer.Schedule(sqlTimerTask, 1000);

                    // quick_check(1) reports at most one problem; a healthy database returns the
                    // single row ok.
                    using var cursor = db.RawQuery("PRAGMA quick_check(1);", null, cancellationSignal);
                    if (!cancellationSignal.IsCanceled)
                    {
                        cursor.MoveToFirst();
                        isCacheCorrupt = cursor.GetString(0).ToLower() != "ok";
                        cursor.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // A timed-out check throws OperationCanceledException and is treated as not
                // corrupt; any other failure, including one while opening the file, marks the
                // cache corrupt.
                if (!(ex is Android.OS.OperationCanceledException))
                {
                    this.Log().Warn("Mapbox database CORRUPT: " + ex);
                    isCacheCorrupt = true;
                }
            }
            finally
            {
                // The timer is cancelled in every outcome so its task cannot fire after the check
                // finishes.
                cancelTimer.Cancel();
                cancelTimer.Dispose();
            }

            if (isCacheCorrupt)
            {
                try
                {
                    this.Log().Warn("Mapbox database CORRUPT. Deleting it to avoid crash...");

                    // The file is looked up again before and after deleting, so the log shows
                    // whether the deletion worked.
                    var mapboxCacheFile = this.MapboxCacheFile();
                    bool? existed = mapboxCacheFile?.Exists;
                    mapboxCacheFile?.Delete();

                    bool? existsNow = this.MapboxCacheFile()?.Exists;

                    this.Log().Info($"Mapbox database existence: {existed} {existsNow}");
                    this.Log().Warn(new SQLiteException("Mapbox database CORRUPT. Successfully reset."), "Mapbox database CORRUPT. Successfully reset.");
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged; the method still returns true.
                    this.Log().Warn(ex, "Mapbox database CORRUPT. Could not delete corrupt Mapbox database. App may crash shortly.");
                }
            }

            this.Log().Info("Mapbox database validated/fixed");
            return isCacheCorrupt;
        }

        private FileInfo MapboxCacheFile()
        {
            var appFiles = this.essentialsService.ListAppFiles();
            foreach (FileInfo fi in appFiles)
            {
                // Every app file path is logged on each lookup, and a call can make up to three
                // lookups.
                this.Log().Info($"{fi.FullName}");
            }

            return appFiles.FirstOrDefault(f => f.FullName.Contains("files/mbgl-offline.db"));
        }


        private class SqlTimerTask : Java.Util.TimerTask
        {
            private CancellationSignal cancellationSignal;

            public SqlTimerTask(CancellationSignal cancellationSignal)
            {
                this.cancellationSignal = cancellationSignal;
            }

            public override void Run()
            {
                this.cancellationSignal.Cancel();
            }
        }
    }
}
