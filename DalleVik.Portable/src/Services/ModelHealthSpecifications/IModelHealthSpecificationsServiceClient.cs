using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.ModelHealthSpecifications
{
    /// <summary>
    /// Fetches the ModelHealthSet for any IGarageable vehicle; the call takes no cancellation
    /// argument.
    /// </summary>
    public interface IModelHealthSpecificationsServiceClient
    {
        Task<ModelHealthSet> GetAsync(IGarageable vehicle);
    }
}
