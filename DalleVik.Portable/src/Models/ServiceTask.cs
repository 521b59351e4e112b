/*
 * Holds a service task's ID, name and description. The JsonProperty attributes tell
 * Newtonsoft.Json to use the lower-case names id, name and description.
 */
using Newtonsoft.Json;
using System;

namespace DalleVik.Portable.Models
{
    public class ServiceTask
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
