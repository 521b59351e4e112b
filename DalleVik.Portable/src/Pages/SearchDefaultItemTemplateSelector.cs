/*
 * Chooses the row template for each search result from its SearchResult.Type. The three
 * DataTemplate instances are created once in the constructor and returned again for every matching
 * item. Each template builds a fresh view through its factory whenever Xamarin.Forms instantiates
 * it.
 */
using System;
using Xamarin.Forms;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Pages
{
    public class SearchDefaultItemTemplateSelector : DataTemplateSelector
    {
        protected readonly DataTemplate searchRecentItemTemplate;
        protected readonly DataTemplate searchNearbyItemTemplate;
        protected readonly DataTemplate searchUserContentItemTemplate;

        public SearchDefaultItemTemplateSelector()
        {
            // Each template is created once here and reused for every item of its kind; only the
            // views built from it are new.
            searchRecentItemTemplate = new DataTemplate(() => { return new SearchRecentItemTemplate(); });
            searchNearbyItemTemplate = new DataTemplate(() => { return new SearchNearbyItemTemplate(); });
            searchUserContentItemTemplate = new DataTemplate(() => { return new SearchUserContentItemTemplate(); });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var resultItem = item as SearchResult;
          
            if (resultItem != null)
            {
                // A Poi result uses the nearby template. TrackedRide, PlannedRide, Collection,
                // PublicWaypoint and Area results use the user-content template. Any other type
                // falls through to the recent template.
                if (resultItem.Type == SearchTypeEnum.Poi)
                    return searchNearbyItemTemplate;
                else if (resultItem.Type == SearchTypeEnum.TrackedRide ||
                    resultItem.Type == SearchTypeEnum.PlannedRide ||
                         resultItem.Type == SearchTypeEnum.Collection ||
                         resultItem.Type == SearchTypeEnum.PublicWaypoint ||
                         resultItem.Type == SearchTypeEnum.Area)
                    return searchUserContentItemTemplate;
                else
                    return searchRecentItemTemplate;
            }

            // Items that are not SearchResult instances, including null, get no template.
            return null;
        }
    }
}
