/*
 * Converts a dealer search result into a DealerSearch model. ConvertToDealer adds SearchType and
 * ExtendedData when the base conversion returns a DealerSearch, the type CreateDealer produces.
 * ToModel then takes the dealer's position from a point geometry.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class DealerSearchDto : DealerDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public string Name { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            var model = ConvertToDealer() as DealerSearch;
            // Only a point geometry sets the position. GeoJSON order is longitude then latitude,
            // so [-122.33, 47.61] gives latitude 47.61 and longitude -122.33.
            if (searchGeometry is SearchPointGeometry searchPointGeometry && model != null)
            {
                model.GeoCoordinate = new GeoCoordinate(searchPointGeometry.Latitude, searchPointGeometry.Longitude);
            }

            return model;
        }

        public override Dealer ConvertToDealer()
        {
            var dealer = base.ConvertToDealer();
            if (dealer is DealerSearch dealerSearch)
            {
                dealerSearch.SearchType = SearchType;
                dealerSearch.ExtendedData = ExtendedData;
            }

            return dealer;
        }

        protected override Dealer CreateDealer()
        {
            return new DealerSearch();
        }
    }
}
