/*
 * Client contract for the same trouble code calls as IDTCService; only the fetch returns data,
 * while the mutating calls return a plain Task with no success flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IDTCServiceClient
    {
        Task<List<VehicleDiagnosticTroubleCodes>> GetDtcsAsync(string vin, bool? viewDismissed = default);
        Task MarkDtcsAsReadAsync(string vin);
        Task DeleteDtcsAsync(string vin);
        Task MarkSingleDtcAsReadAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes);
        Task DismissDtcsAsync(string vin);
        Task DismissSingleDtcAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes);
    }
}
