/*
 * Remote contract for maintenance reminders that is also a synchronizable source; by default its
 * list call has no received-after filter and includes deleted reminders.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System;

namespace DalleVik.Portable.Services
{
    
    public interface IMaintenanceReminderServiceClient : ISynchronizableSource<MaintenanceReminder>
    {
        Task<List<MaintenanceReminder>> GetMaintenanceReminders(DateTime? receivedAfter = null, bool includeDeleted = true);
        Task DeleteMaintenanceReminder(MaintenanceReminder maintenanceReminder);
    }
}
