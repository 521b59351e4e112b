/*
 * Declares reading the latest telemetry for equipment, identified by Guid or by IGarageable, as an
 * IConnectedTelemetry class the caller chooses. It also declares recording telemetry for an
 * Equipment, and each method takes an optional CancellationTokenSource.
 */
using DalleVik.Portable.Models;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Equipments
{
    public interface IEquipmentTelemetryService
    {
        Task<T> GetAsync<T>(System.Guid equipmentId, System.Threading.CancellationTokenSource token = null) where T : class, IConnectedTelemetry;
        Task<T> GetAsync<T>(IGarageable garageMember, System.Threading.CancellationTokenSource token = null) where T : class, IConnectedTelemetry;
        Task RecordTelemetry(Equipment model, IConnectedTelemetry telemetry, System.Threading.CancellationTokenSource token = null);
    }
}
