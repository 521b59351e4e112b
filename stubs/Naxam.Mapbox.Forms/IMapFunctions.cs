// Stand-in for Naxam.Controls.Forms.IMapFunctions, the calls a map renderer offers to shared code.
using System.Threading.Tasks;
using Naxam.Mapbox;

namespace Naxam.Controls.Forms
{
    public interface IMapFunctions
    {
        Task<byte[]> TakeSnapshotAsync(LatLngBounds bounds = default);
    }
}
