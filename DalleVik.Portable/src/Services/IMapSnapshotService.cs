/*
 * Contract for rendering map snapshots whose overloads form a grid. The area comes from a MapView,
 * from Bounds, or from a center and zoom; a style URL and extra sources and layers are optional.
 * Overloads taking a file name return a string, and the rest return image bytes. Sizes are given
 * as dip width and height.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Naxam.Controls.Forms;
using Naxam.Mapbox.Layers;
using Naxam.Mapbox.Sources;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IMapSnapshotService
    {
        /// <summary>
        /// Only overload driven by a live MapView instead of explicit bounds or center and zoom.
        /// </summary>
        Task<byte[]> GenerateSnapshot(Naxam.Controls.Forms.MapView map);

        Task<byte[]> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight);

        Task<byte[]> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight);

        Task<byte[]> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight);

        Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight);

        Task<string> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight, string fileName);

        Task<string> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName);

        Task<string> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight, string fileName);

        Task<string> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName);

        /// <summary>
        /// From here on, overloads also take arrays of extra sources and layers alongside the area.
        /// </summary>
        Task<byte[]> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight, Source[] sources, Layer[] layers);

        Task<byte[]> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight, Source[] sources, Layer[] layers);

        Task<byte[]> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight, Source[] sources, Layer[] layers);

        Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, Source[] sources, Layer[] layers);

        Task<string> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers);

        Task<string> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers);

        Task<string> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers);

        Task<string> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName,
            Source[] sources, Layer[] layers);

        /// <summary>
        /// Only overload taking a set of positions and a colour; it returns a string like the other
        /// file-name overloads and takes no style URL, sources or layers.
        /// </summary>
        Task<string> GenerateSnapshot(ILatLon center, IEnumerable<ILatLon> positions, System.Drawing.Color color, 
            double zoom, int dipWidth, int dipHeight, string fileName);
    }
}
