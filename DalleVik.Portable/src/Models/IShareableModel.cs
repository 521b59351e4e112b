/*
 * Models that can build a share request for themselves.
 */
namespace DalleVik.Portable.Models
{
    public interface IShareableModel
    {
        ShareRequest ToShareRequest();
    }
}
