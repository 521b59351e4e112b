/*
 * Geofence plugin for a preview screen: it shows every geofence the service returns, makes them
 * selectable, and lets a color change be tried before it is kept. Initialize loads the geofences,
 * swaps them into a fresh collection, enables selection on the base root layer, makes the overlay
 * visible, and preselects SelectedGuid if it was set beforehand. PreviewColorChange then edits one
 * loaded geofence in memory and refreshes it so the map redraws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins {
    public class GeofencePreviewMapPlugin : GeofenceMapPlugin, IEnableLogger, IMapPluginWithColorPreview
    {
        string selectedGuid;

        /// <summary>
        /// Starts empty so that PreviewColorChange before Initialize finds nothing. Initialize
        /// replaces it with the loaded list.
        /// </summary>
        ObservableCollectionEx<Geofence> geofences
            = new ObservableCollectionEx<Geofence>();

        public GeofencePreviewMapPlugin(IConfigurationService configurationService,
                                        IEventHub eventHub,
                                        IGeofenceService geofenceService,
                                        IRepositoryFeed<Geofence> repositoryFeed,
                                        IFeatureService featureService,
                                        Func<IRepository<Geofence>> repositoryGetter,
                                        IRidePlanningService ridePlanningService,
                                        IThreadInvocationHelper threadHelper)
            : base(configurationService, eventHub, geofenceService, repositoryFeed, featureService, repositoryGetter, ridePlanningService, threadHelper)
        {
        }

        /// <summary>
        /// Within this class it is read only in Initialize. Setting it afterwards raises
        /// PropertyChanged but does not select anything.
        /// </summary>
        public string SelectedGuid
        {
            get => selectedGuid;
            set
            {
                if (selectedGuid != value)
                {
                    selectedGuid = value;
                    RaisePropertyChanged();
                }
            }
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            var geofenceList = await geofenceService.GetGeofences();
            geofences = new ObservableCollectionEx<Geofence>(geofenceList);
            await EnableSelection(geofences, new[] { RootLayerName });
            SelectableOverlay.IsVisible = true;

            if (!string.IsNullOrWhiteSpace(SelectedGuid))
            {
                OnEntitySelected(nameof(Geofence), true, SelectedGuid, null);
            }
        }

        public void PreviewColorChange(string guid, EntityColor color)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                return;
            }

            // Matches on GuidKey among the geofences loaded in Initialize.
            var fence = geofences.FirstOrDefault(ride => ride.GuidKey == guid);

            if (fence != null)
            {
                // Only the in-memory object changes. This class does not save the new color.
                fence.Color = color;
            }

            // have to refresh the lines
            geofences.Refresh(fence);
        }
    }
}
