/*
 * Converts a point-of-interest search result into a PoiSearch model. The ToPointOfInterest
 * override adds search type, extended data, suggest data, and an asset pair of search type and
 * category. ToModel then sets the position from a point geometry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Models.Search;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class PoiSearchDto : PlacesSearchDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        [JsonProperty("suggest", NullValueHandling = NullValueHandling.Ignore)]
        public SuggestDto SuggestDto { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            var model = ToPointOfInterest() as PoiSearch;
            if (searchGeometry is SearchPointGeometry searchPointGeometry && model != null)
            {
                model.GeoCoordinate = new GeoCoordinate(searchPointGeometry.Latitude, searchPointGeometry.Longitude);
            }

            return model;
        }

        public override PointOfInterest ToPointOfInterest()
        {
            var pointOfInterest = base.ToPointOfInterest();
            if (pointOfInterest is PoiSearch poiSearch)
            {
                poiSearch.SearchType = SearchType;
                poiSearch.ExtendedData = ExtendedData;
                // A missing suggest block leaves SearchSuggest null rather than failing.
                poiSearch.SearchSuggest = SuggestDto?.ToSuggest();
                // The category comes from the inherited ConvertToPoiCategoryEnum, so ["gas"] pairs
                // the search type with "fuel".
                poiSearch.AssetsData = new KeyValuePair<SearchTypeEnum, string>(SearchType, base.ConvertToPoiCategoryEnum());
            }

            return pointOfInterest;
        }

        protected override PointOfInterest CreatePoi()
        {
            return new PoiSearch();
        }
    }
}
