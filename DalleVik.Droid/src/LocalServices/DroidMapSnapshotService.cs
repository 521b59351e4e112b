/*
 * Renders a Mapbox style to a PNG byte array, framed either by bounds or by a center and zoom,
 * with optional extra sources and layers. Each implemented overload builds MapSnapshotter options
 * through GetSnapshotOptionsAsync and hands them to PerformGeneration. GetSnapshotOptionsAsync
 * converts sizes from dips to pixels and converts portable sources and layers to native ones on
 * the main thread. PerformGeneration runs the snapshotter on the main thread and waits for
 * SnapshotterCallback to complete a TaskCompletionSource. It then compresses the resulting bitmap
 * on a background thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Snapshotter;
using Java.Lang;
using Naxam.Controls.Mapbox.Platform.Droid;
using Naxam.Mapbox.Platform.Droid.Extensions;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Essentials;
using NMBounds = DalleVik.Portable.Models.Bounds;



namespace DalleVik.Droid.LocalServices
{
    public class DroidMapSnapshotService : MapSnapshotServiceBase
    {
        private readonly IThreadInvocationHelper threadHelper;

        public DroidMapSnapshotService(
            IXamarinEssentialsService essentialsService,
            IThreadInvocationHelper threadHelper) : base(essentialsService)
        {
            this.threadHelper = threadHelper;
        }

        public override Task<byte[]> GenerateSnapshot(string styleUrl, NMBounds bounds, int dipWidth, int dipHeight)
        {
            // The short overloads pass null sources and layers, which GetSnapshotOptionsAsync
            // treats as having no extras.
            return this.GenerateSnapshot(styleUrl, bounds, dipWidth, dipHeight, null, null);
        }

        public override Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight)
        {
            return this.GenerateSnapshot(styleUrl, center, zoom, dipWidth, dipHeight, null, null);
        }

        public override async Task<byte[]> GenerateSnapshot(string styleUrl, NMBounds bounds, int dipWidth, int dipHeight, Naxam.Mapbox.Sources.Source[] sources, Naxam.Mapbox.Layers.Layer[] layers)
        {
            var options = await this.GetSnapshotOptionsAsync(styleUrl, dipWidth, dipHeight, sources, layers);

            options.WithRegion(
                bounds
                    .ToNaxamBounds()
                    .ToLatLngBounds());

            return await this.PerformGeneration(options);
        }

        public override async Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, Naxam.Mapbox.Sources.Source[] sources, Naxam.Mapbox.Layers.Layer[] layers)
        {
            var builder = new CameraPosition.Builder()
                 .Target(new LatLng(center.Latitude, center.Longitude))
                 .Zoom(zoom);
            var cameraPosition = builder.Build();
            // Only the builder's Java peer is released here; the built CameraPosition is a
            // separate object and is used below.
            builder.Dispose();
            
            var options = await this.GetSnapshotOptionsAsync(styleUrl, dipWidth, dipHeight, sources, layers);
            options.WithCameraPosition(cameraPosition);

            return await this.PerformGeneration(options);
        }

        public override Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, IEnumerable<ILatLon> positions, System.Drawing.Color color, double zoom, int dipWidth, int dipHeight, string fileName)
        {
            /**
             * Not ready for Android
             */
            throw new System.NotImplementedException("This Method is for iOS only.");
        }

        private async Task<byte[]> PerformGeneration(MapSnapshotter.Options options)
        {
            var snapshot = await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // RunContinuationsAsynchronously keeps the awaiting code from running inline
                // inside the Mapbox callback that completes this source.
                var tcs = new TaskCompletionSource<MapSnapshot>(TaskCreationOptions.RunContinuationsAsynchronously);
                var callback = new SnapshotterCallback(tcs);
                MapSnapshotter snapshotter = null;
                try
                {
                    snapshotter = new MapSnapshotter(MainActivity.Activity, options);
                    snapshotter.Start(callback, callback /* pass callback for error handling */);
                }
                catch (System.Exception ex)
                {
                    // Routing construction or start failures through the callback faults the task,
                    // so the await below rethrows them instead of waiting.
                    callback.OnError(ex);
                }
                await Task.Yield();
                try
                {
                    return await tcs.Task;
                }
                finally
                {
                    // The snapshotter is disposed only after the result or failure arrives, so it
                    // stays alive while rendering is in progress.
                    snapshotter?.Dispose();
                    snapshotter = null;
                }
            });


            // Compression runs on a background thread to keep the main thread free; PNG is
            // lossless, so the 0 quality hint does not lower image quality.
            return await this.threadHelper.InvokeOnBackgroundThread(() =>
            {
                var bitmap = snapshot.Bitmap;
                using var memoryStream = new MemoryStream();
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, memoryStream);
                return memoryStream.ToArray();
            });
        }

        private class SnapshotterCallback : Java.Lang.Object,
            MapSnapshotter.ISnapshotReadyCallback,
            MapSnapshotter.IErrorHandler
        {
            private readonly TaskCompletionSource<MapSnapshot> tcs;

            public SnapshotterCallback(TaskCompletionSource<MapSnapshot> tcs)
            {
                this.tcs = tcs;
            }

            public void OnError(string p0)
            {
                // A Mapbox error message cancels the task, so the awaiting caller gets a
                // TaskCanceledException rather than the message text.
                tcs.SetCanceled();
            }

            public void OnError(System.Exception ex)
            {
                // Used for exceptions thrown while creating or starting the snapshotter; the
                // original exception surfaces at the await.
                tcs.SetException(ex);
            }

            public void OnSnapshotReady(MapSnapshot p0)
            {
                this.tcs.SetResult(p0);
            }
        }

        private async Task<MapSnapshotter.Options> GetSnapshotOptionsAsync(
            string styleUrl, int dipWidth, int dipHeight, Naxam.Mapbox.Sources.Source[] sources, Naxam.Mapbox.Layers.Layer[] layers)
        {
            var density = 1.0;
            Com.Mapbox.Mapboxsdk.Style.Sources.Source[] nativeSources = null;
            Com.Mapbox.Mapboxsdk.Style.Layers.Layer[] nativeLayers = null;

            // Display density and the native conversions are read inside this main-thread call,
            // and the locals captured here are used after it returns.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                density = DeviceDisplay.MainDisplayInfo.Density;
                // Null or empty arrays leave the native arrays null, so no WithSources or
                // WithLayers call is made.
                if (sources?.Any() == true)
                {
                    nativeSources = sources
                        .Select(this.ToNativeSource)
                        .ToArray();
                }

                if (layers?.Any() == true)
                {
                    nativeLayers = layers
                        .Select(this.ToNativeLayer)
                        .ToArray();
                }
            });

            // Dips become pixels by multiplying by density and truncating: 300 dip at density
            // 2.625 gives 787.5, which is cast to 787 px.
            var widthPx = (int)(dipWidth * density);
            var heightPx = (int)(dipHeight * density);

            var builder = new Style.Builder()
                .FromUri(styleUrl);

            if (nativeSources != null)
            {
                builder.WithSources(nativeSources);
            }

            if (nativeLayers != null)
            {
                builder.WithLayers(nativeLayers);
            }

            return new MapSnapshotter.Options(widthPx, heightPx)
                .WithStyleBuilder(builder)
                .WithLogo(false);
        }

        /// <summary>
        /// A null entry maps to a null native source rather than throwing; the activity is passed
        /// as the Android Context that the conversion needs.
        /// </summary>
        private Com.Mapbox.Mapboxsdk.Style.Sources.Source ToNativeSource(Naxam.Mapbox.Sources.Source nxSource)
        {
            if (nxSource == null)
            {
                return null;
            }
            return nxSource.ToSource((Android.Content.Context)MainActivity.Activity);
        }

        private Com.Mapbox.Mapboxsdk.Style.Layers.Layer ToNativeLayer(Naxam.Mapbox.Layers.Layer nxLayer)
        {
            // Null layers likewise map to null.
            if (nxLayer == null)
            {
                return null;
            }
            return nxLayer.ToNative();
        }
    }
}
