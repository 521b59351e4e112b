/*
 * Contract for vehicle diagnostic trouble codes, addressed by VIN or by one code record, holding a
 * settable DTCList and returning a bool from each mutating call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IDTCService
    {
        List<VehicleDiagnosticTroubleCodes> DTCList { get; set; }
        /// <summary>
        /// viewDismissed is nullable and defaults to null, so callers may leave the dismissed
        /// filter unstated.
        /// </summary>
        Task<List<VehicleDiagnosticTroubleCodes>> GetDtcsAsync(string vin, bool? viewDismissed = default);
        Task<bool> MarkDtcsAsReadAsync(string vin);
        Task<bool> DeleteDtcsAsync(string vin);
        Task<bool> MarkSingleDtcAsReadAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes);
        Task<bool> DismissDtcsAsync(string vin);
        Task<bool> DismissSingleDtcAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes);
    }
}
