/*
 * Wraps an IDTCServiceClient so callers get a boolean or a list instead of an exception. Each
 * write operation awaits the matching client call and returns true if it completes. If the call
 * throws, the method logs the exception through Splat and returns false. GetDtcsAsync also keeps
 * the last fetched list in DTCList, and a failed fetch replaces it with an empty list rather than
 * leaving the previous result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
    public class DTCService : IDTCService, IEnableLogger
    {
        /// <summary>
        /// Starts as an empty list, so reading it before any fetch gives no codes rather than null.
        /// </summary>
        public List<VehicleDiagnosticTroubleCodes> DTCList { get; set; } = new List<VehicleDiagnosticTroubleCodes>();
        private readonly IDTCServiceClient dtcServiceClient;
        private bool showDebugInfo = false;

        public DTCService(IDTCServiceClient dtcServiceClient)
        {
            this.dtcServiceClient = dtcServiceClient;
        }

        public async Task<bool> DeleteDtcsAsync(string vin)
        {
            try
            {
                await this.dtcServiceClient.DeleteDtcsAsync(vin);
                // True only means the client call did not throw; with DTCServiceClient that
                // includes the HTTP status check.
                return true;
            }
            catch (System.Exception ex)
            {
                // The full exception is passed to the logger and also formatted into the message
                // text.
                this.Log().Error(ex, $"Failed to delete DTC: {ex}");
                return false;
            }
        }

        public async Task<List<VehicleDiagnosticTroubleCodes>> GetDtcsAsync(string vin, bool? viewDismissed = null)
        {
            try
            {
                // The client's list replaces the cached one, and that same list object is returned
                // below.
                this.DTCList = await this.dtcServiceClient.GetDtcsAsync(vin, viewDismissed);
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged here, at warning level, unlike the write
                // operations, which log errors.
                this.Log().Warn($"Failed to retrieve DTC list for VIN '{vin}': {e.Message}");
                // Resetting to empty keeps callers from reading codes that belonged to an earlier,
                // possibly different, vehicle.
                this.DTCList = new List<VehicleDiagnosticTroubleCodes>();
            }

            return this.DTCList;
        }

        public async Task<bool> MarkDtcsAsReadAsync(string vin)
        {
            try
            {
                await this.dtcServiceClient.MarkDtcsAsReadAsync(vin);
                return true;
            }
            catch (System.Exception ex)
            {
                this.Log().Error(ex, $"Failed to mark DTC as read: {ex}");
                return false;
            }
        }

        public async Task<bool> MarkSingleDtcAsReadAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes)
        {
            try
            {
                await this.dtcServiceClient.MarkSingleDtcAsReadAsync(vehicleDiagnosticTroubleCodes);
                return true;
            }
            catch (System.Exception ex)
            {
                this.Log().Error(ex, $"Failed to mark DTC as read: {ex}");
                return false;
            }
        }

        public async Task<bool> DismissDtcsAsync(string vin)
        {
            try
            {
                await this.dtcServiceClient.DismissDtcsAsync(vin);
                return true;
            }
            catch (System.Exception ex)
            {
                this.Log().Error(ex, $"Failed to dismiss DTCs: {ex}");
                return false;
            }
        }

        public async Task<bool> DismissSingleDtcAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes)
        {
            try
            {
                await this.dtcServiceClient.DismissSingleDtcAsync(vehicleDiagnosticTroubleCodes);
                return true;
            }
            catch (System.Exception ex)
            {
                this.Log().Error(ex, $"Failed to dismiss DTC: {ex}");
                return false;
            }
        }
    }

}
