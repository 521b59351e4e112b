/*
 * Turns drawer requests into the ShowDrawerRequested event and resets the drawers when the map is
 * tapped. Initialize subscribes on the UI thread to ShowMapDrawerMessage and
 * DoneWithDrawerMessage, and keeps the returned tokens so CleanUp can unsubscribe them. ShowDrawer
 * and both message handlers do nothing while AreMessagesEnabled is false. In ride-planning mode,
 * ShowDrawer drops the requested drawer type and sends the parameter to the ride-planning drawer
 * instead.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Map.Mapbox
{
    public class DrawerMapPlugin : MapPlugin, IMapPluginWithDrawer

    {
        private readonly IEventHub eventHub;
        private readonly IRidePlanningService ridePlanningService;
        private readonly DeviceInformationServiceBase deviceInformationService;
        /// <summary>
        /// These tokens are assigned only in SubscribeToEvents, so CleanUp must come after
        /// Initialize to remove the actual subscriptions.
        /// </summary>
        private object showMapDrawerMessageToken;
        private object doneWithDrawerMessageToken;

        public DrawerMapPlugin(
            IEventHub eventHub,
            IRidePlanningService ridePlanningService,
            DeviceInformationServiceBase deviceInformationService)
        {
            this.eventHub = eventHub;
            this.ridePlanningService = ridePlanningService;
            this.deviceInformationService = deviceInformationService;
        }

        /// <summary>
        /// Carries the drawer type, the navigation parameter and the add-as-child flag.
        /// MapDrawerHandler.DrawerPlugins_ShowDrawerRequested has the matching signature.
        /// </summary>
        public event ShowDrawerRequestedDelegate ShowDrawerRequested;

        public override Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            // A map tap publishes the empty top and bottom drawer markers to replace what is
            // shown, then hides external content and the vehicle picker. It always returns false.
            eventHub.Publish(new DisplayBothTopAndBottomDrawersMessage(new NoTopDrawerViewModel(),
                                                                       new NoBottomDrawerViewModel(deviceInformationService, eventHub)));
            eventHub.Publish(new HideExternalContentMessage());
            eventHub.Publish(new HideVehiclePickerMessage());

            return Task.FromResult(false);
        }

        public override void CleanUp()
        {
            eventHub.Unsubscribe<ShowMapDrawerMessage>(showMapDrawerMessageToken);
            eventHub.Unsubscribe<DoneWithDrawerMessage>(doneWithDrawerMessageToken);
        }

        public void ShowDrawer(Type drawerType, object drawerNavigationParameter, bool addAsChild)
        {
            if (!AreMessagesEnabled) { return; }

            if (ridePlanningService.IsInRidePlanningMode)
            {
                // Unlike DealerMapPlugin, these arguments are built without a model type, and the
                // requested drawerType is discarded.
                var arguments = new PlannedRideDrawerArguments
                {
                    Model = drawerNavigationParameter
                };

                ShowDrawerRequested?.Invoke(typeof(RidePlanningDrawerViewModel), arguments, addAsChild);

                return;
            }

            ShowDrawerRequested?.Invoke(drawerType, drawerNavigationParameter, addAsChild);
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            showMapDrawerMessageToken = eventHub.SubscribeOnUiThread<ShowMapDrawerMessage>((ShowMapDrawerMessage message) =>
            {
                if (!AreMessagesEnabled) { return; }
                ShowDrawerRequested?.Invoke(message.DrawerType, message.DrawerNavigationParameter, message.AddAsChild);
            });

            doneWithDrawerMessageToken = eventHub.SubscribeOnUiThread<DoneWithDrawerMessage>(msg =>
            {
                if (!AreMessagesEnabled) { return; }
                // Every plugin except the one whose exact runtime type equals ExcludedPluginType
                // gets BeforeMapTapped. A null message excludes none, because
                // msg?.ExcludedPluginType is then null and no GetType() result is null.
                foreach (var plugin in Mapbox.Plugins)
                {
                    if (plugin.GetType() != msg?.ExcludedPluginType)
                        plugin.BeforeMapTapped();
                }
            });
        }
    }
}
