/*
 * Extends IMapController for the main map: it takes the map page, its page model and the tabs page
 * model, shows the map, group, active ride and check-in messages, locates vehicles or the user,
 * and controls zoom.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages.MapTab;

namespace DalleVik.Portable.Controllers
{
    public interface IMainMapController : IMapController
    {
        MainTabsPageModel MainTabsPageModel { set; }

        void SetMapPage(IMapPage mapPage);
        void SetMapPageModel(MapPageModel mapPageModel);
        Task ShowMap();
        Task ShowGroupOnMap();
        Task SelectActiveRideOnMap(RideRecording activeRide);
        Task ShowCheckInMessage(CheckInMessage message);
        Task LocateVehicles(Vehicle vehicle = null);
        Task LocateUser();
        void ZoomToGroup();
        void StopZoomToVehicle();
    }
}
