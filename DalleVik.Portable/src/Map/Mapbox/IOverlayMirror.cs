using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Map.Mapbox
{
    //------------------------------------------------------------------------------
    // #comment
    // Interface used in conjunction with FeatureMirror to create mirror mapbox
    // features that did not originate from the stylesheet. Instead they're created
    // during runtime and injected in via behind the scenes via a VectorSource.
    //------------------------------------------------------------------------------

    public interface IOverlayMirror : IMirror
    {
        /// <summary>
        /// To keep track of the source, we are using the OverlayHandle as the identifier.
        /// This way we know, when detecting features, from which overlay it originated from.
        /// </summary>
        string OverlayHandle { get; }
    }
}
