/*
 * A syncable reminder holding an id, vehicle id, title and description, built on the ModelBase
 * change-tracking pattern. Each setter skips a value equal under ordinal comparison; otherwise it
 * stores the value, sets IsChanged and raises a notification named through FieldTranslations.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class MaintenanceReminder : ModelBase, Synchronizer2.ISynchronizable
    {
        public string Id
        {
            get { return id; }
            // Ordinal comparison is case-sensitive. Changing "abc" to "ABC" counts as a change and
            // marks the reminder as changed.
            set { if (string.Equals(id, value, StringComparison.Ordinal)) return; id = value; IsChanged = true; OnPropertyChanged(FieldTranslations.Id); }
        }
        public string VehicleId
        {
            get { return vehicleId; }
            set { if (string.Equals(vehicleId, value, StringComparison.Ordinal)) return; vehicleId = value; IsChanged = true; OnPropertyChanged(FieldTranslations.VehicleId); }
        }
        public string Title
        {
            get { return title; }
            set { if (string.Equals(title, value, StringComparison.Ordinal)) return; title = value; IsChanged = true; OnPropertyChanged(FieldTranslations.Title); }
        }
        public string Description
        {
            get { return description; }
            set { if (string.Equals(description, value, StringComparison.Ordinal)) return; description = value; IsChanged = true; OnPropertyChanged(FieldTranslations.Description); }
        }

        string id;
        string vehicleId;
        string title;
        string description;
    }
}
