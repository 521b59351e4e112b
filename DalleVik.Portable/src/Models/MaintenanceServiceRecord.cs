/*
 * A syncable, bindable record of one maintenance visit: the item, date, odometer and engine time,
 * provider details, the services performed and a note. Setters follow the ModelBase pattern: skip
 * an equal value, then store it, set IsChanged and raise a FieldTranslations-named notification.
 * The Services setter also notifies ServiceDescriptions, a read-only summary rebuilt from the list
 * on every read. Clone makes its copy by serializing the record to JSON with Newtonsoft and
 * deserializing that text into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models
{
    public class MaintenanceServiceRecord : ModelBase, ICloneable<MaintenanceServiceRecord>, Synchronizer2.ISynchronizable
    {
        #region IMaintenanceServiceRecord

        public string GarageItemName
        {
            get { return garageItemName; }
            set { if (string.Equals(garageItemName, value, StringComparison.Ordinal)) return; garageItemName = value; IsChanged = true; OnPropertyChanged(FieldTranslations.GarageItemName); }
        }
        public Guid EquipmentId
        {
            get { return equipmentId; }
            set { if(equipmentId == value) return; equipmentId = value; IsChanged = true; OnPropertyChanged(FieldTranslations.EquipmentId); }
        }
        public Guid? VehicleCategoryId
        {
            get { return vehicleCategoryId; }
            // Nullable.Equals treats null and null as equal, so clearing an already-null category
            // raises nothing.
            set { if (Nullable.Equals(VehicleCategoryId, value)) return; vehicleCategoryId = value; IsChanged = true; OnPropertyChanged(FieldTranslations.VehicleCategoryId); }
        }
        public DateTime ServiceDate
        {
            get { return serviceDate; }
            set { if (DateTime.Equals(serviceDate, value)) return; serviceDate = value; IsChanged = true; OnPropertyChanged(FieldTranslations.ServiceDate); }
        }
        public Distance Odometer
        {
            get { return odometer; }
            // Equality uses Distance's == operator, so whether two readings count as equal depends
            // on how Distance defines it.
            set { if (odometer == value) return; odometer = value; IsChanged = true; OnPropertyChanged(FieldTranslations.Odometer); }
        }
        public Time EngineTime
        {
            get { return engineTime; }
            set { if (engineTime == value) return; engineTime = value; IsChanged = true; OnPropertyChanged(FieldTranslations.EngineTime); }
        }
        public Guid? ServiceProviderTypeId
        {
            get { return serviceProviderTypeId; }
            set { if (Nullable.Equals(ServiceProviderTypeId, value)) return; serviceProviderTypeId = value; IsChanged = true; OnPropertyChanged(FieldTranslations.ServiceProviderTypeId); }
        }

        public string OtherServiceTypeDescription
        {
            get { return otherServiceTypeDescription; }
            set { if (string.Equals(otherServiceTypeDescription, value, StringComparison.Ordinal)) return; otherServiceTypeDescription = value; IsChanged = true; OnPropertyChanged(FieldTranslations.OtherServiceTypeDescription); }
        }

        public List<MaintenanceService> Services
        {
            get { return services; }
            // Reference comparison: assigning the same list instance raises nothing. Adding or
            // removing items in place bypasses this setter, so neither IsChanged nor the
            // ServiceDescriptions notification fires.
            set { if (object.Equals(Services, value)) return; services = value; IsChanged = true; OnPropertyChanged(FieldTranslations.ServiceDescriptions); OnPropertyChanged(FieldTranslations.Services); }
        }

        /// <summary>
        /// Computed on each read and never stored. For services named "Oil change" and "Filter" it
        /// returns "Oil change, Filter".
        /// </summary>
        public string ServiceDescriptions
        {
            get
            {
                // A null or empty list gives null rather than an empty string.
                if(Services == null || Services.Count == 0)
                {
                    return null;
                }

                // string.Join writes a service whose Name is null as an empty entry, so "A" and
                // null give "A, ".
                return string.Join(", ", Services.Select(a => a.Name).ToArray());
            }
        }

        public string Note
        {
            get { return note; }
            set { if (string.Equals(note, value, StringComparison.Ordinal)) return; note = value; IsChanged = true; OnPropertyChanged(FieldTranslations.Note); }
        }

        public MaintenanceServiceProvider ServiceProvider
        {
            get { return serviceProvider; }
            // MaintenanceServiceProvider does not override Equals, so this compares references. A
            // new provider with the same fields still counts as a change.
            set { if (object.Equals(serviceProvider, value)) return; serviceProvider = value; IsChanged = true; OnPropertyChanged(FieldTranslations.ServiceProvider); }
        }

        public bool IsDealerGenerated
        {
            get { return isDealerGenerated; }
            set { if (isDealerGenerated == value) return; isDealerGenerated = value; IsChanged = true; OnPropertyChanged(FieldTranslations.IsDealerGenerated); }
        }

        #endregion

        #region ICloneable<MaintenanceServiceRecord>

        public MaintenanceServiceRecord Clone()
        {
            // The copy shares no mutable objects with the source: Services and ServiceProvider are
            // rebuilt from JSON text. Only what Newtonsoft serializes is carried over.
            // ServiceDescriptions has no setter, so it is recomputed from the copied services.
            return JsonConvert.DeserializeObject<MaintenanceServiceRecord>(JsonConvert.SerializeObject(this));
        }

        public void PopulateClone(MaintenanceServiceRecord clone)
        {
        }

        #endregion

        string garageItemName;
        Guid equipmentId;
        Guid? vehicleCategoryId;
        DateTime serviceDate;
        Distance odometer;
        Time engineTime;
        Guid? serviceProviderTypeId;
        string otherServiceTypeDescription;
        /// <summary>
        /// Starts empty, so a new record's ServiceDescriptions is null until services are added.
        /// </summary>
        List<MaintenanceService> services = new List<MaintenanceService>();
        string note;
        MaintenanceServiceProvider serviceProvider;
        bool isDealerGenerated;
    }
}
