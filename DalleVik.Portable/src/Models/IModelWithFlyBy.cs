/*
 * Models that expose a fly-by URL.
 */
namespace DalleVik.Portable.Models
{
    public interface IModelWithFlyBy
    {
        string FlyByUrl { get; }
    }
}
