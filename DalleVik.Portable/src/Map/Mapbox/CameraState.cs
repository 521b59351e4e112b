using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Graphics;
using PointD = DalleVik.Portable.Models.PointD;
using DalleVik.Portable.Models.Units;
using System;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// A camera state has zoom, center and bearing properties.
    /// </summary>
    public class CameraState
    {
        /// <summary>
        /// Camera changes are described as deltas to the camera state.
        /// </summary>
        /// <param name="zoom">delta zoom level.</param>
        /// <param name="center">delta center in degrees latitude/longitude.</param>
        /// <param name="bearing">delta bearing in degrees.</param>
        /// <param name="tilt">delta tilt in degrees.</param>
        /// <param name="visibleBounds">area on map that should be visible after update.</param>
        /// <param name="milliseconds">the time this change should take</param>
        public CameraState(float zoom = 0f, ILatLon center = null, float bearing = 0f, float tilt = 0f,
            Bounds visibleBounds = null, int milliseconds = 0)
        {
            Zoom = zoom;
            Center = center;
            Bearing = bearing;
            Tilt = tilt;
            VisibleBounds = visibleBounds;
            AnimationTime = milliseconds;
        }

        public float Zoom { get; set; }
        public ILatLon Center { get; set; }
        public float Bearing { get; set; }
        public float Tilt { get; set; }
        public Bounds VisibleBounds { get; set; }

        public int AnimationTime { get; set; }

        /// <summary>
        /// Any positive AnimationTime counts as animated, and 0 means an immediate move.
        /// </summary>
        public bool IsAnimating { get { return AnimationTime > 0; } }
        /// <summary>
        /// Tilt and bearing within 0.1 degrees of zero count as flat and north-up, which absorbs
        /// float noise.
        /// </summary>
        public bool Is3D { get { return Math.Abs(Tilt) > 0.1f; } }
        public bool IsNorthUp { get { return Math.Abs(Bearing) < 0.1f; } }

        public override string ToString()
        {
            return string.Format(string.Format(
                "[{0}: c:{1} z:{2} b:{3} t:{4} vb:{5} a:{6}]",
                GetType().Name, Center, Zoom, Bearing, Tilt, VisibleBounds, AnimationTime));
        }
    }

    /// <summary>
    /// A camera update is a changeset on top of the camera state.
    /// </summary>
    public class CameraUpdate : CameraState
    {
        /// <summary>
        /// NaN marks a numeric field as not part of the update, and null does the same for Center
        /// and VisibleBounds.
        /// </summary>
        private const float NoUpdate = float.NaN;

        /// <summary>
        /// IsNaN is needed because NaN never compares equal, not even to itself.
        /// </summary>
        public bool ZoomUpdated { get { return !float.IsNaN(Zoom); } }
        /// <summary>
        /// A Center that is set but not valid counts as not updated.
        /// </summary>
        public bool CenterUpdated { get { return Center != null && Center.IsValid(); } }
        public bool BearingUpdated { get { return !float.IsNaN(Bearing); } }
        public bool TiltUpdated { get { return !float.IsNaN(Tilt); } }
        public bool VisibleBoundsUpdated { get { return VisibleBounds != null && VisibleBounds.IsValid; } }

        public bool AnyUpdated
        {
            get
            {
                return ZoomUpdated | CenterUpdated | BearingUpdated | TiltUpdated | VisibleBoundsUpdated;
            }
        }

        public Action CompletionHandlerAction { get; set; }

        /// <summary>
        /// The zeros from the base constructor are overwritten, so a fresh update changes nothing
        /// and AnyUpdated is false.
        /// </summary>
        public CameraUpdate() : base(0, null, 0, 0)
        {
            // Set all unupdated values.
            Center = null;
            Tilt = NoUpdate;
            Bearing = NoUpdate;
            Zoom = NoUpdate;
            VisibleBounds = null;
        }

        /// <summary>
        /// Duplicate a camera update.
        /// </summary>
        /// <returns>the copy.</returns>
        public CameraUpdate Clone()
        {
            // AnimationTime and CompletionHandlerAction are not copied, so the copy starts with
            // AnimationTime 0.
            var other = new CameraUpdate();
            other.Center = Center;
            other.Bearing = Bearing;
            other.Tilt = Tilt;
            other.Zoom = Zoom;
            other.VisibleBounds = VisibleBounds;
            return other;
        }

        /// <summary>
        /// Combine two camera updates; values set in the second one take precedence.
        /// </summary>
        /// <param name="a">the base update (not modified).</param>
        /// <param name="b">the update applied on top of it.</param>
        /// <returns>a new combined update.</returns>
        public static CameraUpdate operator +(CameraUpdate a, CameraUpdate b)
        {
            CameraUpdate result = a.Clone();
            if (b.CenterUpdated) result.Center = b.Center;
            if (b.BearingUpdated) result.Bearing = b.Bearing;
            if (b.TiltUpdated) result.Tilt = b.Tilt;
            if (b.VisibleBoundsUpdated) result.VisibleBounds = b.VisibleBounds;
            if (b.ZoomUpdated) result.Zoom = b.Zoom;
            // The result always takes AnimationTime from b, even when b changes no value.
            result.AnimationTime = b.AnimationTime;
            return result;
        }

        /// <summary>
        /// Compute the changes of an update that differ from the given camera state.
        /// </summary>
        /// <param name="c1">the requested update.</param>
        /// <param name="c0">the current camera state.</param>
        /// <returns>an update holding only the values that differ.</returns>
        public static CameraUpdate operator -(CameraUpdate c1, CameraState c0)
        {
            CameraUpdate result = new CameraUpdate();
            // Visible bounds take over the whole update, and the center, zoom, bearing and tilt of
            // c1 are then dropped.
            if (c1.VisibleBoundsUpdated)
            {
                result.VisibleBounds = c1.VisibleBounds;
            }
            else
            {
                // Center is passed through without comparing it to c0.
                if (c1.CenterUpdated) result.Center = c1.Center;
                // Differences of up to 0.01 zoom levels, or 0.1 degrees of bearing or tilt, count
                // as no change. For example, a current zoom of 12.005 and a requested zoom of
                // 12.01 give no zoom change.
                if (c1.ZoomUpdated && Math.Abs(c0.Zoom - c1.Zoom) > 0.01f) result.Zoom = c1.Zoom;
                // The bearing difference goes through Angle.Reduce before it is compared.
                if (c1.BearingUpdated && Math.Abs(Angle.Reduce(c0.Bearing - c1.Bearing)) > 0.1f) result.Bearing = c1.Bearing;
                if (c1.TiltUpdated && Math.Abs(c0.Tilt - c1.Tilt) > 0.1f) result.Tilt = c1.Tilt;
            }
            result.AnimationTime = c1.AnimationTime;
            return result;
        }

        /// <summary>
        /// Beam the view into the specified center location.
        /// </summary>
        /// <param name="center">where to look.</param>
        /// <param name="zoom">distance from origin.</param>
        /// <param name="bearing">compass heading (north=0).</param>
        /// <param name="tilt">tilt angle (normal=0).</param>
        /// <returns>a camera update that encapsulates these changes.</returns>
        public static CameraUpdate LookAt(ILatLon center, float zoom = float.NaN, float bearing = 0, float tilt = 0)
        {
            // Bearing and tilt default to 0, so a call without them also resets rotation and tilt.
            return new CameraUpdate()
            {
                Center = center,
                Zoom = zoom,
                Bearing = bearing,
                Tilt = tilt
            };
        }

        /// <summary>
        /// Zoom into the bounding rectangle.
        /// </summary>
        /// <param name="bounds">the area to show.</param>
        /// <param name="paddingTop">top padding as a fraction of the view.</param>
        /// <param name="paddingBottom">bottom padding as a fraction of the view.</param>
        /// <param name="paddingLeft">left padding as a fraction of the view.</param>
        /// <param name="paddingRight">right padding as a fraction of the view.</param>
        /// <returns>a camera update that encapsulates these changes.</returns>
        public static CameraUpdate FitBounds(Bounds bounds,
            double paddingTop = 0, double paddingBottom = 0, double paddingLeft = 0, double paddingRight = 0)
        {
            // Works in raster pixels of the single zoom-0 tile.
            var tile = new Tile(0, 0, 0);
            PointD swPixels = Tile.WorldToRaster(tile, bounds.TopLeft);
            PointD nePixels = Tile.WorldToRaster(tile, bounds.BottomRight);

            var viewSize = nePixels - swPixels;

            double paddingXFactor = (1 - paddingLeft - paddingRight);
            double paddingYFactor = (1 - paddingTop - paddingBottom);

            // Padding is a fraction of the padded view, so each side is scaled by 1 / (1 - both
            // sides). For example, left 0.1 and right 0.1 on an 800 px box give 800 × 0.1 / 0.8 =
            // 100 px per side, a total of 1000 px, and the box fills 80%.
            var topLeftPadding = new PointD(viewSize.X * (paddingLeft / paddingXFactor), viewSize.Y * (paddingTop / paddingYFactor));
            var bottomRightPadding = new PointD(viewSize.X * (paddingRight / paddingXFactor), viewSize.Y * (paddingBottom / paddingYFactor));

            var swPaddedPixels = swPixels - topLeftPadding;
            var nePaddedPixels = nePixels + bottomRightPadding;

            Bounds paddedBounds = new Bounds(Tile.RasterToWorld(tile, swPaddedPixels),
                Tile.RasterToWorld(tile, nePaddedPixels));
            // If padding produces invalid bounds, the unpadded bounds are used instead.
            if (!paddedBounds.IsValid) paddedBounds = bounds;

            // Bearing and tilt reset to 0. Zoom and center stay unset, and VisibleBounds decides
            // what is shown.
            return new CameraUpdate()
            {
                VisibleBounds = paddedBounds,
                Bearing = 0,
                Tilt = 0
            };
        }

    }
}
