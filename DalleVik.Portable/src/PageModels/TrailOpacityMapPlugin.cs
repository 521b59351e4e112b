/*
 * Keeps the opacity of the map's trail line layers in step with TrailOpacityMessage events.
 * Initialize subscribes to the hub and then adds one overlay holding four layer selectors: one for
 * all off-road trails and one each for designated unpaved, designated paved and unmaintained
 * lines. Each message is routed by its vehicle class code to one selector, whose opacity property
 * is replaced with a fresh TrailOpacityChangedEventArgs. CleanUp removes the subscription through
 * the token kept when subscribing.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable.PageModels
{
    public class TrailOpacityMapPlugin : MapPlugin
    {
        public const string OverlayName = "TrailLinesWithOpacity";
        public const string TrailLinesAllORV = "trails(?!Sno|Non-|Unmaintained).+Line";
        public const string TrailLinesDesUnpaved = "trailsNon-DesignatedUnpavedLine";
        public const string TrailLinesDesPaved = "trailsNon-DesignatedPavedLine";
        public const string TrailLinesUnmaintained = "trailsUnmaintainedLine";

        public static bool ShowOpacityDebugOutput = true;

        private readonly IEventHub eventHub;
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Set once by CreateTrailLinesOverlay. It receives every opacity change whose class code
        /// is not a designated, unmaintained or closed class.
        /// </summary>
        private LayerSelector allOffRoadTrailLayers;

        private LayerSelector designatedUnpavedTrailLayers;
        private LayerSelector designatedPavedTrailLayers;
        private LayerSelector unmaintainedTrailLayers;

        /// <summary>
        /// Token returned by SubscribeOnUiThread. CleanUp needs it to remove this plugin's handler.
        /// </summary>
        private object trailOpacityMessageToken;

        public TrailOpacityMapPlugin(IEventHub eventHub, IConfigurationService configurationService)
        {
            this.eventHub = eventHub;
            this.configurationService = configurationService;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            SubscribeToMessages();

            CreateTrailLinesOverlay();
        }
   			  
        public override void CleanUp()
        {
            eventHub.Unsubscribe<TrailOpacityMessage>(trailOpacityMessageToken);
        }
   		
        private void SubscribeToMessages()
        {
            trailOpacityMessageToken = eventHub.SubscribeOnUiThread<TrailOpacityMessage>(
    	        message =>
		        {
                    // Messages that arrive while messages are disabled for the plugin are ignored
                    // by this handler.
                    if(!AreMessagesEnabled) { return; }

                    SetLineOpacity(message);
		        });
        }

        private void CreateTrailLinesOverlay()
        {
            allOffRoadTrailLayers = LayerSelector.IdStartsWith(TrailLinesAllORV);
            designatedUnpavedTrailLayers = LayerSelector.IdStartsWith(TrailLinesDesUnpaved);
            designatedPavedTrailLayers = LayerSelector.IdStartsWith(TrailLinesDesPaved);
            unmaintainedTrailLayers = LayerSelector.IdStartsWith(TrailLinesUnmaintained);

            var newOverlay = new VectorMapOverlay
            {
                IsBaked = true,
                IsVisible = true,
                Name = OverlayName,
                Layers = new ObservableCollection<LayerSelector>
                {
                    allOffRoadTrailLayers,
                    designatedUnpavedTrailLayers,
                    designatedPavedTrailLayers,
                    unmaintainedTrailLayers,
                 },
            };

            // Adding the overlay to Mapbox.Overlays puts the four selectors on the map. Later
            // opacity changes go through the selector fields, not through the overlay.
            Mapbox.Overlays.Add(newOverlay);
        }

        /// <summary>
        /// The class-specific selectors take a partial-opacity flag that is the inverse of
        /// IsOpaque. For example, IsOpaque false on DesignatedPaved gives ShowInPartialOpacity true
        /// on the paved selector. Closed matches its own branch, so it never reaches the
        /// all-off-road selector.
        /// </summary>
        private void SetLineOpacity(TrailOpacityMessage message)
        {
            if (message.VehicleClassCode == TrailSystemVehicleClass.DesignatedUnpaved.ToString())
            {
                designatedUnpavedTrailLayers.DesignatedTrailOpacity = new TrailOpacityChangedEventArgs { ShowInPartialOpacity = !message.IsOpaque };
            }
            else if (message.VehicleClassCode == TrailSystemVehicleClass.DesignatedPaved.ToString())
            {
                designatedPavedTrailLayers.DesignatedTrailOpacity = new TrailOpacityChangedEventArgs { ShowInPartialOpacity = !message.IsOpaque };
            }
            else if (message.VehicleClassCode == TrailSystemVehicleClass.UnmaintainedORV.ToString())
            {
                unmaintainedTrailLayers.DesignatedTrailOpacity = new TrailOpacityChangedEventArgs { ShowInPartialOpacity = !message.IsOpaque };
            }
            else if (message.VehicleClassCode == TrailSystemVehicleClass.Closed.ToString())
            {

            }
            else
            {
                // Every other code goes to the all-off-road selector. ORV sets
                // ShowAllORVTrailsInFullOpacity. Any other code is passed through as
                // VehicleClassCode, with the full-opacity flag left false.
                var trailOpacityChangedEventArgs = new TrailOpacityChangedEventArgs();
                if (message.VehicleClassCode == TrailSystemVehicleClass.ORV.ToString())
                {
                    trailOpacityChangedEventArgs.ShowAllORVTrailsInFullOpacity = true;
                }
                else
                {
                    trailOpacityChangedEventArgs.VehicleClassCode = message.VehicleClassCode;
                }

                allOffRoadTrailLayers.TrailOpacity = trailOpacityChangedEventArgs;
            }
        }
    }
}
