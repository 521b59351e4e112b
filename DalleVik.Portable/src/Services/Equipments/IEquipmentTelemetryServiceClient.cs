/*
 * Declares fetching the latest telemetry by an equipment id string, and publishing telemetry for a
 * piece of equipment.
 */
using DalleVik.Portable.Models;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Equipments
{
    public interface IEquipmentTelemetryServiceClient
    {
        Task<T> GetLatestTelemetry<T>(string equipmentId, System.Threading.CancellationTokenSource token = null) where T : class, IConnectedTelemetry;
        /// <summary>
        /// Unlike GetLatestTelemetry, this method gives the token no default, so it must be
        /// supplied.
        /// </summary>
        Task PublishTelemetry(Equipment equipment, IConnectedTelemetry telemetry, System.Threading.CancellationTokenSource token);
    }
}
