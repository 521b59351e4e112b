/*
 * Shows geofence items in the shared item list page and replaces its floating button set with one
 * button whose StyleId is btnCreateArea; the list, header, footer and all bindings come from the
 * base page.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class GeofenceListPage : ItemListPageBase<Geofence>
    {
        public GeofenceListPage(
            GeofenceListPageModel pageModel,
            ILocationService locationService) : base(
            pageModel,
            locationService)
        {
        }

        protected override IEnumerable<Button> GetFloatingActionButtons()
        {
            var button = CreateFloatingActionButton();
            button.StyleId = "btnCreateArea";
            return new List<Button>()
            {
                button
            };
        }
    }
}
