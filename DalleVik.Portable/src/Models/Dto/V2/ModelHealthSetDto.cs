/*
 * Converts the health API's specification of a vehicle model into a ModelHealthSet.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Dto.V2
{
    /// <summary>
    /// A model's health specification as the health API sends it.
    /// </summary>
    public class ModelHealthSetDto
    {
        public Guid Guid { get; set; }
        public string ModelId { get; set; }
        public int? ModelYear { get; set; }
        public string Description { get; set; }
        public string ProductLine { get; set; }
        public List<VehicleHealthValue> EquipmentHealthValues { get; set; }
        public List<MaintenanceInterval> MaintenanceIntervals { get; set; }
        public DateTime? Updated { get; set; }

        /// <summary>
        /// The two lists are passed on as the same instances, not copied. Updated becomes
        /// LastModifiedDate and stays null when the API leaves it out.
        /// </summary>
        public ModelHealthSet ConvertToModelHealthSet() => new ModelHealthSet
        {
            Guid = Guid,
            ModelId = ModelId,
            ModelYear = ModelYear,
            Description = Description,
            ProductLine = ProductLine,
            EquipmentHealthValues = EquipmentHealthValues,
            MaintenanceIntervals = MaintenanceIntervals,
            LastModifiedDate = Updated,
        };
    }
}
