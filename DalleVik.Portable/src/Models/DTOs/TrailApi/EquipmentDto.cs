using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.DTOs.TrailApi
{
    /// <summary>
    /// A piece of equipment as the equipment API carries it: the model's own JSON fields.
    /// </summary>
    public class EquipmentDto
    {
        [JsonExtensionData]
        IDictionary<string, JToken> fields = new Dictionary<string, JToken>();

        public EquipmentDto()
        {
        }

        public EquipmentDto(Equipment model)
        {
            fields = JObject.FromObject(model).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        public Equipment ToEquipmentModel() => new JObject(fields.Select(f => new JProperty(f.Key, f.Value))).ToObject<Equipment>();
    }
}
