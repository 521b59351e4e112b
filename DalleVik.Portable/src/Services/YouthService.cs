/*
 * Clears geofence slots on the device through the MiniZeus service, using the same passcode for
 * every call. Clearing all slots first sets the selected geofence to None and then clears the
 * three slots, merging both results into one.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Threading.Tasks;
    using DalleVik.Portable.Models;

    public class YouthService : IYouthService
    {
        private IMiniZeusService miniZeusService;

        public YouthService(IMiniZeusService miniZeusService)
        {
            this.miniZeusService = miniZeusService;
        }

        /// <summary>
        /// Runs the second call even if the first fails; the merged result succeeds only if both
        /// succeeded, adds their write and read times, and joins the error messages as "A, B".
        /// </summary>
        public async Task<MiniZeusSyncResult> ClearAllGeofenceSlots(string passcode)
        {
            var resultSetSelected = await this.miniZeusService.SetSelectedGeofence(MiniZeusService.SelectedGeofence.None, passcode);
            var resultClearGeofences = await this.miniZeusService.ClearGeofences(passcode, slot1: true, slot2: true, slot3: true);

            bool wasSuccess = resultSetSelected.WasSuccess && resultClearGeofences.WasSuccess;
            long writeTimeMs = resultSetSelected.WriteTimeInMs + resultClearGeofences.WriteTimeInMs;
            long readTimeMs = resultSetSelected.ReadTimeInMs + resultClearGeofences.ReadTimeInMs;
            string errorMessage = $"{resultSetSelected.ErrorMessage}, {resultClearGeofences.ErrorMessage}";

            return new MiniZeusSyncResult(wasSuccess, writeTimeMs, readTimeMs, errorMessage);
        }

        /// <summary>
        /// Index 2 keeps slot 1 and clears slots 2 and 3; index 3 keeps slots 1 and 2 and clears
        /// slot 3.
        /// </summary>
        public async Task<MiniZeusSyncResult> ClearUnusedGeofenceSlots(string passcode, int geofenceSlotIndex)
        {
            if (geofenceSlotIndex == 2)
            {
                return await this.miniZeusService.ClearGeofences(passcode, slot1: false, slot2: true, slot3: true);
            }
            else if (geofenceSlotIndex == 3)
            {
                return await this.miniZeusService.ClearGeofences(passcode, slot1: false, slot2: false, slot3: true);
            }

            // Any other index, including 1, makes no device call and returns a failed result with
            // zero times naming the index.
            return new MiniZeusSyncResult(false, 0, 0, $"geofenceSlotIndex out of range: {geofenceSlotIndex}");
        }
    }
}
