/*
 * Chooses which search properties dto to create from a result's "resultType" field, then lets the
 * serializer fill it from the same JSON. ReadJson loads the object once, asks
 * GetSearchPropertiesDtoType for an empty instance and populates it, so every result becomes some
 * dto. Writing is left to default serialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Models.DTOs.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchPropertiesDtoConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            // Matches only values declared as the interface itself, which is how
            // SearchFeatureDto.Properties is typed.
            return objectType == typeof(ISearchPropertiesDto);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Use default serialization");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // The type choice always returns a new instance, so ReadJson never returns null.
            ISearchPropertiesDto target = GetSearchPropertiesDtoType(jsonObject);
            // A new reader is made from the loaded JObject because JObject.Load has already
            // consumed the original reader.
            serializer.Populate(jsonObject.CreateReader(), target);

            return target;
        }

        public ISearchPropertiesDto GetSearchPropertiesDtoType(JObject jsonObject)
        {
            ISearchPropertiesDto searchPropertiesDto;
            // A result without resultType is read as a point of interest.
            if (jsonObject["resultType"] == null)
            {
                return new PoiSearchDto();
            }
            // The name match ignores case. An unrecognised name is treated as Unknown, while
            // numeric text parses to any value and may fall to default.
            SearchTypeEnum searchType;
            if (!Enum.TryParse(jsonObject["resultType"].Value<string>(), true, out searchType))
            {
                searchType = SearchTypeEnum.Unknown;
            }
            // "dealer" parses case-insensitively to Dealer and gives DealerSearchDto, while "Foo"
            // becomes Unknown and gives PoiSearchDto. An enum value added without a case here also
            // ends up as PoiSearchDto.
            switch (searchType)
            {
                case SearchTypeEnum.Area:
                    searchPropertiesDto = new GeofenceSearchDto();
                    break;
                case SearchTypeEnum.PlannedRide:
                    searchPropertiesDto = new PlannedRideSearchDto();
                    break;
                case SearchTypeEnum.TrackedRide:
                    searchPropertiesDto = new TrackRideSearchDto();
                    break;
                case SearchTypeEnum.Waypoint:
                    searchPropertiesDto = new WaypointSearchDto();
                    break;
                case SearchTypeEnum.Collection:
                    searchPropertiesDto = new CollectionSearchDto();
                    break;
                case SearchTypeEnum.Sponsor:
                    searchPropertiesDto = new SponsorSearchDto();
                    break;
                case SearchTypeEnum.Geography:
                    searchPropertiesDto = new GeographyDto();
                    break;
                case SearchTypeEnum.Dealer:
                    searchPropertiesDto = new DealerSearchDto();
                    break;
                case SearchTypeEnum.Poi:
                    searchPropertiesDto = new PoiSearchDto();
                    break;
                case SearchTypeEnum.PublicWaypoint:
                    searchPropertiesDto = new PublicWaypointSearchDto();
                    break;
                case SearchTypeEnum.TrailSystem:
                    searchPropertiesDto = new TrailSystemSearchDto();
                    break;
                case SearchTypeEnum.Unknown:
                default:
                    searchPropertiesDto = new PoiSearchDto();
                    break;
            }

            return searchPropertiesDto;
        }
    }
}
