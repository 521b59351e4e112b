using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Caches Warranty records, retrieved and deleted by VIN string, with a clear-all.
    /// </summary>
    public interface IWarrantyCache
    {
        Task<Warranty> Retrieve(string vin);
        Task Store(Warranty warranty);
        Task Delete(string vin);
        Task DeleteAll();
    }
}
