using DalleVik.Portable.Models.Graphics;
using DalleVik.Portable.Models.Units;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public partial class Tile
    {
        #region Internal Fields

        /// <summary>
        /// Slice limits, checked in VerifyValid.
        /// </summary>
        internal const int MaxSlice = 255; // maximum is bias for signed integer
        internal const int MinSlice = 0;
        internal const int BitsPerPixel = 8; // alpha = 8, red = 8, green = 8, blue = 8
        /// <summary>
        /// Tiles are square: 256 × 256 pixels.
        /// </summary>
        internal const int PixelsPerTile = 256; // Width and height are same. 65536 total pixel count.
        internal const int TileMask = 0xff; //  0000 0000 0000 0000 0000 0000 1111 1111

        #endregion

        #region Public Constant Fields

        /// <summary>
        /// <para>
        /// The maximum possible <see cref="Zoom"/> value for a tile.
        /// </para>
        /// </summary>
        public const int MaxZoom = 31; // maximum is (unsigned) bias for signed integer

        /// <summary>
        /// <para>
        /// The minimum possible <see cref="Zoom"/> value for a tile.
        /// </para>
        /// </summary>
        public const int MinZoom = 0;

        #endregion

        // Lazy initializer for 'Region'.
        private Bounds region;

        #region Public Constructors

        /// <summary>
        /// Creates an instance of the <see cref="Tile"/> class with default values.
        /// </summary>
        public Tile()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="Tile"/> class with specified values.
        /// </summary>
        /// <param name="coordinateX">
        /// <para>
        /// The horizontal tile coordinate.
        /// </para>
        /// </param>
        /// <param name="coordinateY">
        /// <para>
        /// The vertical tile coordinate.
        /// </para>
        /// </param>
        /// <param name="zoom">
        /// <para>
        /// The map zoom value.
        /// </para>
        /// </param>
        public Tile(int coordinateX, int coordinateY, int zoom)
            : this(coordinateX, coordinateY, zoom, 0)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="Tile"/> class with specified values.
        /// </summary>
        /// <param name="position">
        /// <para>
        /// The latitude and longitude.
        /// </para>
        /// </param>
        /// <param name="zoom">
        /// <para>
        /// The map zoom value.
        /// </para>
        /// </param>
        public Tile(Position position, int zoom)
            : this(position, zoom, 0)
        {
        }

        #endregion

        #region Internal Constructor

        /// <summary>
        /// The tile at <paramref name="zoom"/> that holds <paramref name="position"/>.
        /// </summary>
        internal Tile(Position position, int zoom, int slice)
            : this(TileCoordinate(Position.Normalize(position).X, zoom), TileCoordinate(Position.Normalize(position).Y, zoom), zoom, slice)
        {
        }

        static int TileCoordinate(double normalized, int zoom) => (int)Math.Max(0, Math.Min(Math.Floor(normalized * (1L << zoom)), (1L << zoom) - 1));

        /// <summary>
        /// <para>
        /// Instantiates an instance of the <see cref="Tile"/> class with a known
        /// <paramref name="coordinateX"/>, <paramref name="coordinateY"/>, and
        /// <paramref name="zoom"/> level. The <paramref name="slice"/> is also set.
        /// </para>
        /// </summary>
        /// <param name="coordinateX">
        /// <para>The horizontal coordinate of the create tile.</para>
        /// </param>
        /// <param name="coordinateY">
        /// <para>The vertical coordinate of the create tile.</para>
        /// </param>
        /// <param name="zoom">
        /// <para>The zoom level for the create tile.</para>
        /// </param>
        /// <param name="slice">
        /// <para>The slice of the create tile.</para>
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="zoom"/> is negative.</para>
        /// <para>-or-</para>
        /// <para><paramref name="zoom"/> is greater than 31.</para>
        /// <para>-or-</para>
        /// <para><paramref name="slice"/> is greater than 255.</para>
        /// <para>-or-</para>
        /// <para><paramref name="slice"/> is negative.</para>
        /// </exception>
        internal Tile(int coordinateX, int coordinateY, int zoom, int slice)
        {
            // Only zoom and slice are validated. X and Y are accepted as given.
            X = coordinateX;
            Y = coordinateY;
            Zoom = zoom;
            Slice = slice;

            // Always set slice before VerifyValid.
            VerifyValid(zoom, slice);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// <para>
        /// The horizontal coordinate (x-axis) for the tile.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>The horizontal coordinate (x-axis).</para>
        /// </returns>
        public int X { get; private set; }

        /// <summary>
        /// <para>
        /// The vertical coordinate (y-axis) for the tile.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>The vertical coordinate (y-axis).</para>
        /// </returns>
        public int Y { get; private set; }

        /// <summary>
        /// <para>
        /// The map zoom value for the <see cref="Tile"/>.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>The map zoom value.</para>
        /// </returns>
        public int Zoom { get; private set; }

        /// <summary>
        /// <para>
        /// The latitude and longitude <see cref="Bounds"/> of the tile.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>The latitude and longitude area bounds.</para>
        /// </returns>
        public Bounds Region
        {
            get
            {
                // Built once and cached. X, Y and Zoom are set only in the constructor, so the
                // cached region never goes stale.
                if (region == null)
                {
                    // A tile covers 1/2^Zoom of the normalized world on each axis. Example: Zoom 2
                    // gives 4 tiles, so X = 1 spans 0.25 to 0.5.
                    double tileCount = 1L << Zoom;

                    Position topLeft = Position.Denormalize(X / tileCount, Y / tileCount);
                    Position bottomRight = Position.Denormalize((X + 1) / tileCount, (Y + 1) / tileCount);
                    
                    // The Bounds constructor orders the two corners, so Top and Bottom come out
                    // right whichever way Denormalize maps Y.
                    region = new Bounds(topLeft, bottomRight);
                }

                return region;
            }
        }

        /// <summary>
        /// <para>
        /// This is an internal property until z-buffers and volumetric
        /// map representations become available.
        /// </para>
        /// </summary>
        /// <returns>
        /// The volume slice for the tile. Currently always zero.
        /// </returns>
        internal int Slice { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// <para>
        /// Returns an <see cref="IList{Tile}"/> object containing all the 
        /// tiles for given <see cref="Bounds"/> and <see cref="Tile.Zoom"/>. 
        /// </para >
        /// </summary>
        /// <remarks>
        /// <para>
        /// Note that these tiles must have their coordinates adjusted before requesting
        ///  a tile image. Tiles are arranged according to the spherical 
        /// Mercator projection.
        /// </para>
        /// </remarks>
        /// <param name="region">
        /// <para>
        /// The bounding box to get tiles for. A large box must have a different
        /// zoom value than a small box. Zoom zero (the base unit) must fit a small
        /// bounds, and the zoom of a small box would exceed the bounds of a large
        /// bounding box.
        /// </para>
        /// </param>        
        /// <param name="zoom">
        /// <para>
        /// The map zoom value.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// An <see cref="IList{Tile}"/> object which is never
        /// <see langword="null"/>, but which may have a count
        /// of zero.
        /// </para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="region"/> is <see langword="null"/>.
        /// </exception>
        public static IList<Tile> GetTiles(Bounds region, int zoom)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }
            // Offset the edges of the boundary a bit to avoid returning tiles
            // adjacent to the given boundary.
            double adjustBounds = 0.0000001;

            // Offset to handle the north / south poles which are stretched infinitely
            // by the spherical mercator projection. This can be normalized in the 
            // renderer instead.
            double sphericalMercatorLatitudeRange = 85.0511287798066;
            
            // Offset min/max latitudes to the maximum possible latitude range.
            // Adjust the bounds by the arbitrary offsets.
            Position topLeft = new Position(
                Math.Min(region.Top, sphericalMercatorLatitudeRange) - adjustBounds,
                region.Left + adjustBounds);
            
            // The inset of 1e-7 degrees keeps a region that ends exactly on a tile edge from
            // pulling in the neighbouring row or column. 85.0511287798066 is the Web Mercator
            // latitude limit.
            Position bottomRight = new Position(
                Math.Max(region.Bottom, -sphericalMercatorLatitudeRange) + adjustBounds,
                region.Right - adjustBounds);

            Tile startTile = new Tile(topLeft, zoom);
            Tile endTile = new Tile(bottomRight, zoom);
            int ty = startTile.Y;
            int tx = startTile.X;
            var tiles = new List<Tile>();

            // Row by row from the top-left tile, left to right. The count is (endX − startX + 1) ×
            // (endY − startY + 1). If the end tile comes before the start tile on either axis, the
            // list is empty.
            for (ty = startTile.Y; ty <= endTile.Y; ty++)
            {
                for (tx = startTile.X; tx <= endTile.X; tx++)
                {
                    var tile = new Tile(tx, ty, zoom);
                    tiles.Add(tile);
                }
            }

            return tiles;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var o = obj as Tile;

            // Slice is part of identity, so the same X, Y and Zoom with different slices are
            // different tiles.
            return o != null &&
                X == o.X &&
                Y == o.Y &&
                Zoom == o.Zoom &&
                Slice == o.Slice;
        }

        /// <summary>
        /// Returns a hash code for this <see cref="Tile"/> object.
        /// </summary>
        /// <returns> 
        /// <para>
        /// A hash value for this instance of <see cref="Tile"/>.</para>
        /// </returns>
        public override int GetHashCode()
        {
            // Packs the fields into overlapping byte offsets. Equal tiles always hash alike, but
            // large X or Y values can collide.
            return (X ^ (Slice << 8)) ^ ((Y << 16) ^ (Zoom << 24));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Example: "[x3 y5 z4 s0]".
            return "[x" + X.ToString() +
                " y" + Y.ToString() +
                " z" + Zoom.ToString() +
                " s" + Slice.ToString() + "]";
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// <para>
        /// The number of tiles along each axis of the entire world at the
        /// zoom level. The value is always a power of two.
        /// </para>
        /// </summary>
        internal static long WorldTileCount(int zoom)
        {
            // Example: zoom 3 gives 8 tiles per axis.
            return 1L << zoom;
        }

        /// <summary>
        /// <para>
        /// Converts a coordinate in the plane of the tile into a raster
        /// coordinate in the plane of the entire world.
        /// </para>
        /// </summary>
        /// <param name="pixel">
        /// <para>
        /// The coordinate in the plane of the world to convert to raster space.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// A raster value in world space.
        /// </para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="tile"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        internal static Position RasterToWorld(Tile tile, PointD pixel)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // Despite the name, this is the fraction of the world that one tile covers, not a tile
            // count.
            double tileCount = 1.0 / WorldTileCount(tile.Zoom);
            double pixelScale = tileCount / PixelsPerTile;

            // Example: Zoom 1, tile X = 1, pixel X = 128 gives 0.5 + 128 × (0.5 / 256) = 0.75 of
            // the world width.
            double x = (tile.X * tileCount) + (pixel.X * pixelScale);
            double y = (tile.Y * tileCount) + (pixel.Y * pixelScale);

            return Position.Denormalize(x, y);
        }

        /// <summary>
        ///  Returns the distance between two pixels in the plane of the tile.
        /// </summary>
        /// <param name="tile">
        /// <para>
        ///     The tile to compute the resolution from.</para>
        /// </param>
        /// <returns>
        /// <para>
        /// A double-precision floating-point number representing meters per
        /// pixel.
        /// </para>
        /// </returns>
        internal static Distance Resolution(Tile tile)
        {
            // Two pixels one step apart at the vertical middle of the tile. Their distance is
            // meters per pixel at that tile's mid-latitude.
            var pointa = new PointD(0, PixelsPerTile / 2.0);
            var pointb = new PointD(1, PixelsPerTile / 2.0);
            IList<Position> positions = new List<Position> {
                RasterToWorld(tile, pointa),
                RasterToWorld(tile, pointb)
            };

            // Return meters per pixel for our position within the tile.
            return positions[0].DistanceTo(positions[1]);
        }

        /// <summary>
        /// <para>
        /// Projects a latitude and longitude value into a point that can be rendered,
        /// using the current tile.
        /// </para>
        /// </summary>
        /// <param name="tile">
        /// <para>The tile that we are using to project against.</para>
        /// </param>
        /// <param name="position">
        /// <para>The latitude and longitude that we want to project.</para>
        /// </param>
        /// <returns>
        /// <para>A point projected against the selected tile.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="tile"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="position"/> is <see langword="null"/>.</para>
        /// </exception>
        internal static PointD WorldToRaster(Tile tile, Position position)
        {
            // The result is in pixels relative to this tile's top-left corner. Example: normalized
            // (0.75, 0.3) at Zoom 1 against tile (1, 0) gives ((1.5 − 1) × 256, (0.6 − 0) × 256) =
            // (128, 153.6).
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            // Move the origin to the upper left corner and scaled between 0 and 1.
            PointD world = Position.Normalize(position);

            // Scale between tile size and no larger than the total count of the world tiles.
            double scale = WorldTileCount(tile.Zoom);

            // Get tile location and return it. The PixelsPerTile scale keeps the return
            // value in pixel units. When stretches of map geometry map far beyond the 
            // viewable point, the points will be above or below the typical bounds of
            // 0-255 (PixelsPerTile - 1), which are the expected tile width, x max index, 
            // and y max index values respectively.

            return (((world * scale) - new PointD(tile.X, tile.Y)) * PixelsPerTile);
        }

        /// <summary>
        /// <para>
        /// Transforms the pole area of geography into a coordinate space using the zoom.
        /// </para>
        /// </summary>
        /// <param name="position">
        /// <para>The latitude and longitude value to transform.</para>
        /// </param>
        /// <param name="zoom">
        /// <para>The map zoom at which the projection operates.</para>
        /// </param>
        /// <returns>
        /// <para>Returns a normalized projection of the pole area in double-precision
        /// valued coordinates.
        /// </para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="position"/> is <see langword="null"/>.
        /// </exception>
        internal static PointD ZoomToGeographicResolution(Position position, int zoom)
        {
            if (position == null) 
            {
                throw new ArgumentNullException("position");
            }

            // Test safe normalization of the position
            PointD normalPosition = Position.Normalize(position);

            // count per zoom and scale of a single pixel in both dimensions
            double count = 1L << zoom;
            // One pixel in normalized units. Example: zoom 0 gives 1/256.
            double tileScale = 1.0 / count / PixelsPerTile;
            
            // Add a single pixel to the north position
            double normalizedLongitude = normalPosition.X + tileScale;
            // Normalized Y decreases toward the north, so subtracting moves one pixel north.
            double normalizedLatitude = normalPosition.Y - tileScale;

            // Denormalize the longitude and latitude
            Position nearLongitudePole = Position.Denormalize(normalizedLongitude, normalizedLatitude);

            // Calculate the latitude and longitude differences.
            double latitudePoleDelta = nearLongitudePole.Latitude - position.Latitude;
            double longitudePoleDelta = nearLongitudePole.Longitude - position.Longitude;

            // X holds the longitude delta and Y holds the latitude delta, in that order.
            return new PointD(longitudePoleDelta, latitudePoleDelta);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Both ranges are inclusive: zoom 0–31 and slice 0–255.
        /// </summary>
        private static void VerifyValid(int zoom, int slice)
        {
            // Validate Zoom
            if (zoom < MinZoom || zoom > MaxZoom)
            {
                throw new ArgumentOutOfRangeException("zoom");
            }

            // Validate Slice
            if (slice < MinSlice || slice > MaxSlice)
            {
                throw new ArgumentOutOfRangeException("slice");
            }
        }

        #endregion
    }
}
