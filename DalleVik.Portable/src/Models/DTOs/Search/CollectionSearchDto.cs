/*
 * Turns a collection search result into a CollectionSearch model. ToCollection copies SearchType
 * and ExtendedData only when the base conversion returns a CollectionSearch, the type
 * CreateCollection produces. ToModel ignores the geometry.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class CollectionSearchDto : CollectionDto, ISearchPropertiesDto
    {
        public SearchTypeEnum SearchType { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            // The as-cast gives null when the base conversion returns any other type, and
            // SearchFeatureCollectionDto then drops that feature.
            return ToCollection() as CollectionSearch;
        }

        public override Collection ToCollection()
        {
            var collection = base.ToCollection();
            if (collection is CollectionSearch collectionSearch)
            {
                collectionSearch.SearchType = SearchType;
                collectionSearch.ExtendedData = ExtendedData;
            }
            return collection;
        }

        protected override Collection CreateCollection()
        {
            return new CollectionSearch();
        }
    }
}
