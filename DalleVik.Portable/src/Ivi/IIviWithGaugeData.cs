/*
 * A display adapter that can also supply VehicleData on request.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Ivi
{
    public interface IIviWithGaugeData
    {
        Task<VehicleData> GetVehicleData();
    }
}
