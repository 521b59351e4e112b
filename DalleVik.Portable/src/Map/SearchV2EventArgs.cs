/*
 * Bundles a search query, its results, the chosen result's name, address and coordinate, and the
 * current map center into one event payload.
 */
using DalleVik.Portable.Models;
using System.Collections.Generic;

namespace DalleVik.Portable.Map
{
    public class SearchV2EventArgs
    {
        public string SearchText { get; set; }

        public List<SearchResult> SearchResults { get; set; }

        public string SelectedSearchItemName { get; set; }

        public Address SelectedSearchItemAddress { get; set; }

        public GeoCoordinate SelectedSearchItemCoordinate { get; set; }

        public ILatLon CurrentMapCenter { get; set; }
    }
}
