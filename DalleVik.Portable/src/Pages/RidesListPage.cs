/*
 * List page for recorded rides; all of its behaviour comes from ItemListPageBase, which receives
 * the page model and location service.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class RidesListPage : ItemListPageBase<RideRecording>
    {
        public RidesListPage(RidesListPageModel pageModel, ILocationService locationService) : base(pageModel, locationService)
        {
        }
    }
}
