namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Notifies what Maintenance reminder was reminder
    /// </summary>
    public class MaintenanceReminderCompleted
    {
        /// <summary>
        /// The record can be replaced afterwards, because the property has a public setter.
        /// </summary>
        public MaintenanceReminderCompleted(MaintenanceServiceRecord record)
        {
            MaintenanceRecord = record;
        }

        /// <summary>
        /// Gets the Maintenance reminder
        /// </summary>
        public MaintenanceServiceRecord MaintenanceRecord{get;set;}
    }
}
