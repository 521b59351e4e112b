/*
 * Two lookup results turned into app models. One is an error code with description and
 * corrective-action texts keyed by locale; the other is a vehicle model's specification with
 * attribute groups. Each conversion replaces a null code, null dictionaries and null attribute
 * groups with empty values.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.VehicleSpecs;

namespace DalleVik.Portable.Models.DTOs.EtcApi
{
    /// <summary>An error code looked up by vehicle group, with its texts per locale.</summary>
    public class VehicleErrorCodeDto
    {
        public string Code { get; set; }

        public Dictionary<string, string> DescriptionLocaleDictionary { get; set; }

        public Dictionary<string, string> CorrectiveActionLocaleDictionary { get; set; }

        public VehicleErrorCode ConvertToVehicleError()
        {
            // E.g. a response carrying only a code yields empty dictionaries, so a locale lookup
            // finds nothing instead of failing on null.
            return new VehicleErrorCode
            {
                Code = Code ?? string.Empty,
                DescriptionLocaleDictionary = DescriptionLocaleDictionary ?? new Dictionary<string, string>(),
                CorrectiveActionLocaleDictionary = CorrectiveActionLocaleDictionary ?? new Dictionary<string, string>()
            };
        }
    }

    /// <summary>A vehicle model's specifications.</summary>
    public class VehicleSpecDto
    {
        public string Name { get; set; }

        public string ClassCode { get; set; }

        public string ModelYear { get; set; }

        public string ModelId { get; set; }

        public List<VehicleSpecAttributeGroup> AttributeGroups { get; set; }

        public VehicleSpec ConvertToVehicleSpec()
        {
            // AttributeGroups becomes an empty sequence when null; the text fields pass through,
            // nulls included.
            return new VehicleSpec { Name = Name, ClassCode = ClassCode, ModelYear = ModelYear, ModelId = ModelId, AttributeGroups = AttributeGroups ?? Enumerable.Empty<VehicleSpecAttributeGroup>() };
        }
    }
}
