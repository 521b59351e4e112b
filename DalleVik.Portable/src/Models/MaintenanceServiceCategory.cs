/*
 * A JSON data object for a service category and the service types it contains.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class MaintenanceServiceCategory
    {
        [JsonProperty("serviceCategoryId")]
        public Guid ServiceCategoryId { get; set; }
        [JsonProperty("serviceCategoryName")]
        public string ServiceCategoryName { get; set; }
        /// <summary>
        /// Initialized to an empty list, so a payload without a serviceTypes key leaves it empty
        /// rather than null.
        /// </summary>
        [JsonProperty("serviceTypes")]
        public List<MaintenanceServiceType> ServiceTypes { get; set; } = new List<MaintenanceServiceType>();
    }
}
