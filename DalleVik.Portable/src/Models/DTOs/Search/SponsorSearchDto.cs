/*
 * Converts a sponsor search result into a SponsorSearch model. ToPointOfInterest adds SearchType
 * and ExtendedData when the base conversion returns a SponsorSearch, the type CreatePoi produces.
 * ToModel sets the position from a point geometry.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.DTOs.Search;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SponsorSearchDto : PlacesPropertiesDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }

        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            // ToModel calls the overridden ToPointOfInterest, so a null result means the base
            // conversion gave no SponsorSearch.
            var model = ToPointOfInterest() as SponsorSearch;
            if (searchGeometry is SearchPointGeometry searchPointGeometry && model != null)
            {
                model.GeoCoordinate = new GeoCoordinate(searchPointGeometry.Latitude, searchPointGeometry.Longitude);
            }

            return model;
        }

        public override PointOfInterest ToPointOfInterest()
        {
            var pointOfInterest = base.ToPointOfInterest();
            if (pointOfInterest is SponsorSearch sponsorSearch)
            {
                sponsorSearch.SearchType = SearchType;
                sponsorSearch.ExtendedData = ExtendedData;
                // POITypeString is read after the base conversion, so the asset pair carries
                // whatever type text the converted object holds.
                sponsorSearch.AssetsData = new KeyValuePair<SearchTypeEnum, string>(SearchType, sponsorSearch.POITypeString);
            }

            return pointOfInterest;
        }

        protected override PointOfInterest CreatePoi()
        {
            return new SponsorSearch();
        }
    }
}
