/*
 * An empty interface for the trail system service client; it declares no members.
 */
namespace DalleVik.Portable.Services
{
    public interface ITrailSystemServiceClient
    {
    }
}
