/*
 * Route list page specialised for PlannedRide items; it only passes its page model and location
 * service to the generic item list base.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public class RoutesListPage : ItemListPageBase<PlannedRide>
    {
        public RoutesListPage(RoutesListPageModel pageModel, ILocationService locationService)
			:base(pageModel, locationService)
		{
		}
    }
}
