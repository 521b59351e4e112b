/*
 * Fetches the premium point-of-interest list or a single point of interest by string id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public interface IPOIService
    {
        Task<IEnumerable<PointOfInterest>> GetPremiumPOIList();
        Task<PointOfInterest> Get(string id);
        
    }
}
