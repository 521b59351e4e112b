/*
 * Declares async delete, parse and write operations that move a PlannedRideFeatureCollection to
 * and from a named file.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Storage.V2
{
  public interface IPlannedRideFileRepository
  {
    Task DeleteFile(string file);

    Task<PlannedRideFeatureCollection> ParseFile(string fileName);

    Task WriteFile(string file, PlannedRideFeatureCollection features);
  }
}
