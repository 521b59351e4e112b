/*
 * Converts a planned ride search result into a PlannedRideSearch model. ToPlannedRide adds
 * SearchType and ExtendedData when the base conversion returns a PlannedRideSearch, the type
 * CreatePlannedRide produces. ToModel returns that object without using the geometry.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
    public class PlannedRideSearchDto : PlannedRideDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            // A base result of any other type makes this null, and SearchFeatureCollectionDto then
            // drops that feature.
            return ToPlannedRide() as PlannedRideSearch;
        }

        public override PlannedRide ToPlannedRide()
        {
            var plannedRide = base.ToPlannedRide();
            if (plannedRide is PlannedRideSearch plannedRideSearch)
            {
                plannedRideSearch.SearchType = SearchType;
                plannedRideSearch.ExtendedData = ExtendedData;
            }
            return plannedRide;
        }

        protected override PlannedRide CreatePlannedRide()
        {
            return new PlannedRideSearch();
        }
    }
}
