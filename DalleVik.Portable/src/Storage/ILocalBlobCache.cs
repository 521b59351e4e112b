/*
 * Exposes an Akavache IBlobCache through a single Local property.
 */
using Akavache;

namespace DalleVik.Portable.Storage
{
    public interface ILocalBlobCache
    {
        IBlobCache Local { get; }

    }
}
