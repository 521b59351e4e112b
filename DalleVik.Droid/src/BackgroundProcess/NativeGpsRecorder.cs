/*
 * Records GPS fixes to a text file and passes each sensor update on to the app. The constructor
 * starts a DroidGpsSensor right away. Its updates go first to the NotifyLocationUpdate callback
 * and then through a LocationFilter. Fixes read from JSON by ProcessExternalGPS go through the
 * same filter but never reach the callback. Only updates the filter accepts, and only while
 * isRecording is set, are appended to the file named in StartRecording, one PositionDetail line
 * each. StartRecording can also write the filter's last good fix at once if it is fresh enough.
 */
using System;
using System.Globalization;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Extensions;
using static Android.Manifest;
using Android.Util;

namespace DalleVik.Droid.BackgroundProcess
{
    /// <summary>
    /// Records filtered GPS positions to a file and forwards location updates to the app.
    /// </summary>
    public class NativeGpsRecorder : Java.Lang.Object
    {
        static readonly string LOGTAG = "RideRecording " + typeof(NativeGpsRecorder).FullName;

        /// <summary>
        /// A BestUpdate younger than this many minutes is written as the first point when recording
        /// starts; an older one is skipped.
        /// </summary>
        const int MaxMinutesToBeConsideredCurrentPosition = 5;
        /// <summary>
        /// Gets every sensor update before filtering, so the app sees rejected fixes too; an
        /// exception it throws is logged and swallowed.
        /// </summary>
        public Action<LocationUpdateMessage> NotifyLocationUpdate { get; set; }
        /// <summary>
        /// Decides which updates count as good fixes; it stays alive across recording sessions, so
        /// BestUpdate can come from before StartRecording.
        /// </summary>
        LocationFilter filter;
        bool isRecording = false;
        string filename;
        private DroidGpsSensor gpsSender;


        /// <summary>
        /// The sensor starts here, before any recording, so the filter can already hold a fix when
        /// StartRecording is called.
        /// </summary>
        public NativeGpsRecorder(Context context)
        {
            Android.Util.Log.Info(LOGTAG, "GPS NGR.ctor");

            this.gpsSender = new DroidGpsSensor(context, new RideGpsValidator());
            this.gpsSender.LocationUpdated += OnLocationReceived;
            this.gpsSender.Start();

            this.filter = new LocationFilter();
        }

        /// <summary>
        /// Stops the sensor and unsubscribes, so neither the callback nor the file sees later
        /// updates; the recording flag is left as it is.
        /// </summary>
        public void TearDown()
        {
            Android.Util.Log.Info(LOGTAG, "GPS NGR.TearDown");

            this.gpsSender.Stop();
            this.gpsSender.LocationUpdated -= this.OnLocationReceived;
        }
        /// <summary>
        /// Returns false if a recording is already running, or if the sensor is stopped and GPS is
        /// disabled; otherwise stores the file name, marks recording and returns true.
        /// </summary>
        public bool StartRecording(string logFile)
        {
            Android.Util.Log.Warn(LOGTAG, "GPS START RECORDING");

            if (isRecording)
            {
                return false;
            }

            // A sensor stopped by TearDown is restarted here, but only when GPS is enabled on the
            // device.
            if (!gpsSender.IsStarted)
            {
                if (!DroidGpsSensor.GpsEnabled)
                {
                    return false;
                }

                this.gpsSender.Start();
            }

            // The name is taken relative to AppDataDirectory and is reused for every later write
            // until the next StartRecording.
            filename = logFile;

            
            // Is the BestUpdate stale?
            if (filter.BestUpdate != null
                && filter.BestUpdate.Timestamp.AddMinutes(MaxMinutesToBeConsideredCurrentPosition) >
                                                                          DalleVik.Portable.Services.SyncTime.UtcNow)
            {
                // Example: a BestUpdate stamped 10:00 is written if SyncTime.UtcNow is before
                // 10:05; at 10:05 or later the first point comes from the next accepted fix.
                WritePosition(filter.BestUpdate);
            }
            else
            {
                Android.Util.Log.Warn(LOGTAG, "Must wait for next GPS");
            }

            // The flag is set only after the optional first write, which goes through
            // WritePosition directly and does not depend on it.
            isRecording = true;

            return true;
        }

        /// <summary>
        /// Only clears the flag; the sensor keeps running and the filter keeps its state. It always
        /// returns true, even when nothing was recording.
        /// </summary>
        public bool StopRecording()
        {
            Android.Util.Log.Warn(LOGTAG, $"GPS STOP RECORDING");

            isRecording = false;
            return true;
        }

        /// <summary>
        /// Bad JSON or any failure in processing is logged and swallowed; a message whose IsValid
        /// is false is dropped without a log entry.
        /// </summary>
        public void ProcessExternalGPS(string locationUpdateJson)
        {
            try
            {
                var updateMessage = LocationUpdateMessage.FromJson(locationUpdateJson);

                if (updateMessage.IsValid)
                {
                    ProcessLocationUpdate(updateMessage);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOGTAG, $"Processing External GPS Failed! - {ex?.Message ?? "[No Message]"}{"------"}{ex?.StackTrace?.ToString() ?? "[No Stacktrace]"}");
            }
        }

        /// <summary>
        /// The callback runs before filtering, so the app is notified even when the filter rejects
        /// the fix.
        /// </summary>
        void OnLocationReceived(object sender, LocationUpdateMessage e)
        {
            SendLocationBackToApp(e);
            ProcessLocationUpdate(e);
        }

        void SendLocationBackToApp(LocationUpdateMessage msg)
        {
            try
            {
                this.NotifyLocationUpdate?.Invoke(msg);
            }
            catch (Exception ex)
            {
                Log.Error(LOGTAG, $"Client Callback of Location Event Failed! - {ex?.Message ?? "[No Message]"}{"------"}{ex?.StackTrace?.ToString() ?? "[No Stacktrace]"}");
            }
        }

        void ProcessLocationUpdate(LocationUpdateMessage updateMessage)
        {
            if (updateMessage != null)
            {
                if (filter.ReportUpdate(updateMessage))
                {
                    Android.Util.Log.Info(LOGTAG, "GPS LOCATION ACCEPTED: " + updateMessage.Position.Latitude.ToString(CultureInfo.InvariantCulture) + "/" + updateMessage.Position.Longitude.ToString(CultureInfo.InvariantCulture) + " - Accuracy: " + updateMessage.Error.ToString());
                    Android.Util.Log.Info(LOGTAG, "GPS LOCATION ACCEPTED2: " + isRecording.ToString() + " " + filename);

                    // Accepted fixes still update the filter when not recording; only the file
                    // write depends on the flag.
                    if (isRecording)
                    {
                        WritePosition(updateMessage);
                    }
                }
                else
                {
                    Android.Util.Log.Info(LOGTAG, "GPS LOCATION REJECTED: " + updateMessage.Position.Latitude.ToString(CultureInfo.InvariantCulture) + "/" + updateMessage.Position.Longitude.ToString(CultureInfo.InvariantCulture) + " - Accuracy: " + updateMessage.Error.ToString());
                }
            }
            else
            {
                Android.Util.Log.Warn(LOGTAG, "GPS LOCATION NULL");
            }
        }

        /// <summary>
        /// A null update or position is logged and ignored. Each call opens the file in append
        /// mode, writes one line and closes it, so a failed write loses only that point.
        /// </summary>
        void WritePosition(LocationUpdateMessage update)
        {
            if(update?.Position == null)
            {
                Log.Warn(LOGTAG,"Attempted to write GPS with no position, ignored");
                return;
            }

            try
            {
                // Heading stays null when the update has none, so the written line can be told
                // apart from a heading of 0 degrees.
                var heading = default(double?);
                if (update.Heading.HasValue)
                {
                    heading = update.Heading.Value.Degrees;
                }

                var pd = new PositionDetail()
                {
                    DateTime = update.Timestamp,
                    Heading = heading,
                    HorzAccuracy = update.Error.Meters,
                    Latitude = update.Position.Latitude,
                    Longitude = update.Position.Longitude
                };

                Log.Info(LOGTAG,$"Writing - {pd.ToString()} - to {filename}");

                var documentsPath = Xamarin.Essentials.FileSystem.AppDataDirectory;
                if(documentsPath != null)
                {
                    using(var sw = new StreamWriter(Path.Combine(documentsPath, filename), true))
                    {
                        // Written synchronously, so the line is complete before the writer is
                        // disposed.
                        sw.WriteLine(pd.ToString());
                    }
                }
                else
                {
                    Log.Error(LOGTAG, $"Write Failed! - Could not get directory");
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOGTAG, $"Write Failed! - {ex?.Message ?? "[No Message]"}{"------"}{ex?.StackTrace?.ToString() ?? "[No Stacktrace]"}");
            }

        }
    }


}
