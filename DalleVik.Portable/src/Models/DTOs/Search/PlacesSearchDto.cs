/*
 * Converts a places result into a PlacesSearch model and reduces its POI category strings to a
 * single category name. ConvertToPlacesSearch creates the target through the CreatePlacesSearch
 * factory and sets PlaceType and the category. It then fills the remaining data from the base
 * point-of-interest conversion by a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.V2.DTOs;
using DalleVik.Portable.Models.V2.Search;
using Xamarin.CommunityToolkit.Helpers;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class PlacesSearchDto : PlacesBaseDto
    {
        /// <summary>
        /// Searched in list order, so when several entries contain the input, the earliest wins.
        /// Input "park" finds "park" before "parking".
        /// </summary>
        private List<string> poiCategories = new List<string>()
        {
            "bank",
            "bar",
            "business",
            "campground",
            "medical",
            "health",
            "park",
            "parking",
            "shopping",
            "food",
            "fuel",
            "gas",
            "lodging"
        };

        [JsonProperty("placeType", NullValueHandling = NullValueHandling.Ignore)]
        public List<PlaceType> PlaceType { get; set; }

        [JsonProperty("poiCategory", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PoiCategorySearch { get; set; }

        public PlacesSearch ConvertToPlacesSearch()
        {
            var placesSearch = CreatePlacesSearch();

            placesSearch.PlaceType = PlaceType;
            placesSearch.PoiCategorySearch = ConvertToPoiCategoryEnum();

            ToPlacesSearch(placesSearch);

            return placesSearch;
        }

        /// <summary>
        /// Returns a category for the first input string found inside any entry of poiCategories,
        /// mapping "gas" to "fuel" and "health" to "medical". For ["xyz", "ark"], "xyz" matches
        /// nothing and "ark" finds "park". The match is case-sensitive, so "Bank" finds nothing.
        /// Null, empty or wholly unmatched input gives "other", and once one input matches, later
        /// ones are not read.
        /// </summary>
        protected virtual string ConvertToPoiCategoryEnum()
        {
            if (PoiCategorySearch != null && PoiCategorySearch.Any())
            {
                foreach (var stringPoiCategory in PoiCategorySearch)
                {
                    var poiString = poiCategories.Find(x => x.Contains(stringPoiCategory));
                    if (!string.IsNullOrEmpty(poiString))
                    {
                        if(poiString == "gas")
                        {
                            return "fuel";
                        }
                        else if(poiString == "health")
                        {
                            return "medical";
                        }
                        else
                        {
                            return poiString;
                        }
                    }
                }
                return "other";
            }
            return "other";
        }

        /// <summary>
        /// The base conversion builds a point of interest of its own, so its data is copied onto
        /// placesSearch through JSON; the PlacesSearch members are left as they are.
        /// </summary>
        protected virtual PlacesSearch ToPlacesSearch(PlacesSearch placesSearch)
        {
            // base.ToPointOfInterest is called non-virtually, so overrides such as
            // PoiSearchDto.ToPointOfInterest do not run here.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(base.ToPointOfInterest()), placesSearch);
            return placesSearch;
        }

        protected virtual PlacesSearch CreatePlacesSearch()
        {
            return new PlacesSearch();
        }
    }
}
