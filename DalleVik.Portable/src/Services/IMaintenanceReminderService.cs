using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Local store of maintenance reminders; soft deletion keeps the record marked as deleted, so
    /// it can still be read with includeSoftDeleted.
    /// </summary>
    public interface IMaintenanceReminderService
    {
        /// <summary>
        /// Gets all records associated to particular VIN. Note: a Blank string is given for in the VIN field is for initial downloading of data.
        /// </summary>
        /// <returns>The all records in term of collection</returns>
        Task<IEnumerable<MaintenanceReminder>> GetAll(string vehicleId = "", bool includeDeleted = false);
        /// <summary>
        /// Gets the record.
        /// </summary>
        /// <returns>The record.</returns>
        /// <param name="guid">Unique Id of entity</param>
        Task<MaintenanceReminder> Get(string guid, bool includeSoftDeleted = false);

        /// <summary>
        /// Gets the record by id (e.g. tells search to ignore case sensitivity)
        /// </summary>
        /// <returns>The record.</returns>
        /// <param name="maintenanceReminderId">Unique Id of entity</param>
        Task<MaintenanceReminder> GetById(string maintenanceReminderId, bool includeSoftDeleted = false);

        /// <summary>
        /// Safely delete the local record
        /// </summary>
        /// <returns>The record.</returns>
        /// <param name="guid">Unique Id of entity</param>
        Task Delete(string guid, bool softDelete = true, bool setLastModified = true);

    }
}
