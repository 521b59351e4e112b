/*
 * Contract for an asynchronous model migration that takes no inputs and returns no result.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.V2
{
    public interface IModelMigrator
    {
        Task Migrate();
    }
}
