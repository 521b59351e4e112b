/*
 * Backs the bottom drawer that sets a waypoint's location at the map camera's centre.
 * OnNavigatedTo records the waypoint being edited, if one was passed, and shows the waypoint
 * marker. The set command then either moves that waypoint and upserts it, or creates and syncs a
 * new one. In both cases the waypoint is then selected on the map. HandleDone and CleanUpDrawer
 * close the drawers, hide the marker and deselect the waypoint.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
public class SetWaypointLocationBottomDrawerViewModel : BottomDrawerViewModel
{
    private MapPageModel pageModel;
    /// <summary>
    /// This is null until a waypoint is passed in or one is created. After a creation it holds the
    /// new waypoint, so running the command again moves that waypoint instead of creating another.
    /// </summary>
    private Waypoint waypoint;
    private IWaypointService waypointService;
    private IMainMapController mainMapController;

    public SetWaypointLocationBottomDrawerViewModel(MapPageModel pageModel, DeviceInformationServiceBase deviceInformationService, IMainMapController mainMapController, IWaypointService waypointService, IEventHub eventHub)
        : base(deviceInformationService, eventHub)
    {
        this.pageModel = pageModel;
        this.mainMapController = mainMapController;
        this.waypointService = waypointService;
    }

    public CommandEx SetWaypointLocationCommand 
    {
        get 
        {
            return new CommandEx(async () =>
            {
                // This uses the camera centre directly, with no pin offset.
                var pin = this.pageModel.Mapbox.CurrentCamera.Center;

                if (this.waypoint != null)
                {
                    this.waypoint.GeoCoordinate = new GeoCoordinate(pin);

                    // Update Waypoint on WaypointSelectionBottomDrawerViewModel after Waypoint Location is changed
                    this.eventHub.Publish(new WaypointMessage(WaypointMessageType.SaveAtSpecifiedLocation, this.waypoint));
                    // IsChanged is cleared before the upsert, which is passed true.
                    this.waypoint.IsChanged = false;

                    // Update Waypoint if a waypoint is already selected
                    await this.waypointService.UpsertWaypoint(this.waypoint, true);
                }
                else 
                {
                    var waypointModel = new Waypoint();
                    
                    // With no camera centre, nothing is created and this.waypoint stays null, so
                    // no selection follows.
                    if (pin != null)
                    {
                        waypointModel.GeoCoordinate = new GeoCoordinate(pin);
                        this.eventHub.Publish(new WaypointMessage(WaypointMessageType.AddAtSpecifiedLocation, waypointModel));

                        this.waypoint = await this.waypointService.CreateWaypointAtPositionAndSync(pin);
                        App.Localytics.TagEvent(AnalyticsEventTags.MapPage.AddedWaypoint);
                    }
                }

                // Update selection
                if (this.waypoint != null)
                {
                    await this.mainMapController.SelectOnMap(this.waypoint, false);
                }
            });
        }
    }

    public override void CleanUpDrawer()
    {
        this.eventHub.Publish(new EntityDeselectedMessage(nameof(Waypoint)));
    }

    public override async Task OnNavigatedTo(object parameter)
    {
        // Other parameters, including null, leave the drawer in create mode.
        if (parameter is Waypoint)
        {
            this.waypoint = parameter as Waypoint;
            this.eventHub.Publish(new EntityLocateMessage(this.waypoint.GuidKey, nameof(Waypoint)));
        }

        // Shows the waypoint marker with an offset argument of -20.
        this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.WaypointMarker, SetLocationMarkerMessageType.SetImageAndShow, -20));

        App.Localytics.TagScreen("Waypoint Location Bottom Drawer");
        await Task.Delay(0);
    }

    protected override Task HandleDone()
    {
        this.IsClosing = true;

        PageNavigationHelper.NavigateToTopBottomMapDrawer<NoTopDrawerViewModel, NoBottomDrawerViewModel>(this.eventHub);
        this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.WaypointMarker, SetLocationMarkerMessageType.Hide));
        
        return base.HandleDone();
    }
}
}
