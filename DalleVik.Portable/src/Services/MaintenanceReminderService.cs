/*
 * Reads and deletes maintenance reminders through the injected repository, adding only a vehicle
 * filter when listing and a lookup by Id beside the repository's lookup by guid.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace DalleVik.Portable.Services
{
    using System.Linq;
    using System.Threading.Tasks;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Storage;

    public class MaintenanceReminderService : IMaintenanceReminderService
    {
        private readonly IRepository<MaintenanceReminder> maintenanceReminderRepository;

        public MaintenanceReminderService(IRepository<MaintenanceReminder> maintenanceReminderRepository)
        {
            this.maintenanceReminderRepository = maintenanceReminderRepository;
        }

        public async Task<IEnumerable<MaintenanceReminder>> GetAll(string vehicleId = "", bool includeSoftDeleted = false)
        {
            var all = await this.maintenanceReminderRepository.GetAll(includeSoftDeleted);
            // Only the empty-string default skips filtering; a null vehicleId is not equal to
            // string.Empty, so it keeps only reminders whose VehicleId is null.
            if (vehicleId != string.Empty)
            {
                return all.Where(rem => rem.VehicleId == vehicleId);
            }
            else
            {
                return all;
            }
        }

        public async Task<MaintenanceReminder> Get(string guid, bool includeSoftDeleted = false)
        {
            return await this.maintenanceReminderRepository.Get(guid, includeSoftDeleted);
        }

        public async Task<MaintenanceReminder> GetById(string maintenanceReminderId, bool includeSoftDeleted = false)
        {
            // Loads every reminder and scans for the first matching Id, so the cost grows with the
            // whole table; returns null if none matches.
            return (await this.maintenanceReminderRepository.GetAll(includeSoftDeleted)).FirstOrDefault(rem => rem.Id == maintenanceReminderId);
        }

        public async Task Delete(string guid, bool softDelete = true, bool setLastModified = true)
        {
            await this.maintenanceReminderRepository.Delete(guid, softDelete, setLastModified);
        }
    }
}
