/*
 * Specializes the generic repository for trail systems and passes the given Akavache blob cache to
 * its base.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Akavache;

namespace DalleVik.Portable
{
    public class TrailSystemRepository : Repository<TrailSystem>
    {
        public TrailSystemRepository (IBlobCache blobCache) : base (blobCache)
        {
        }
    }
}
