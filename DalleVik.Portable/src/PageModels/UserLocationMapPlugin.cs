/*
 * Shows only the user's own location icon on the map, with no ride recording. Initialize adds one
 * overlay whose features are bound to a single-item collection of user properties, each mapped by
 * EntityToFeature onto one shared PointFeature. The starting color comes from the stored user's
 * rider profile, and location messages then update position and bearing. The token kept from the
 * subscription in Initialize lets CleanUp unsubscribe.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class UserLocationMapPlugin : MapPlugin
    {
        /// <summary>
        /// Entity id given to the single user icon feature.
        /// </summary>
        public const string PointFeatureEntityId = "userLocation";
        
        private readonly ILocationService locationService;
        private readonly IEventHub eventHubService;
        private readonly ISingletonRepository<User> userRepository;

        private LayerSelector? userIconLayer;
        private PointFeature userIconFeature;
        private VectorMapOverlay? userIconOverlay;
        /// <summary>
        /// Token returned by the location subscription; CleanUp needs it to unsubscribe.
        /// </summary>
        private object? locationUpdateMessageToken;
        
        /// <summary>
        /// Holds at most one item; handlers replace it or update index 0.
        /// </summary>
        private readonly ObservableCollectionEx<UserMapProperties> userMapPropertiesCollection = new();
        
        public UserLocationMapPlugin(ILocationService locationService, IEventHub eventHubService, ISingletonRepository <User> userRepository)
        {
            this.locationService = locationService;
            this.eventHubService = eventHubService;
            this.userRepository = userRepository;
        }
        
        public override async Task Initialize(MapViewModel map)
        {
            // update overall status (this is done once at the beginning)
            await base.Initialize(map);
            
            // initialize user logo in a way that we can update it as we go
            userIconFeature = new PointFeature(PointFeatureEntityId, null);
            userIconLayer = LayerSelector.IdStartsWith("userLocationArrow");
            userIconLayer.LayerVisibility = true;
            userIconOverlay = new VectorMapOverlay
            {
                IsBaked = false,
                Name = "UserLocation",
                Layers = new ObservableCollection<LayerSelector>
                {
                    userIconLayer
                }
            };
            map?.Overlays.Add(userIconOverlay);

            // The constant key makes the binding treat every item as the same entity, so there is
            // one icon feature.
            userIconOverlay.Features = await BoundCollection<MapFeature>.Create(userMapPropertiesCollection,
                (userMapProperties) => "userMapProperties",
                EntityToFeature
            );

            // set initial position and location color
            await SetInitialUserLocationAndColor();
            
            // connect location update event
            locationUpdateMessageToken = eventHubService.SubscribeOnUiThread<LocationUpdateMessage>(OnLocationUpdated);
        }

        /// <summary>
        /// Undoes only the location subscription made in Initialize.
        /// </summary>
        public override void CleanUp()
        {
            eventHubService.Unsubscribe<LocationUpdateMessage>(locationUpdateMessageToken);
        }
        
        /// <summary>
        /// Copies position, color suffix and, when known, bearing onto the shared feature and
        /// returns it; other entity types give null.
        /// </summary>
        protected Task<MapFeature> EntityToFeature(object entity)
        {
            if (entity is not UserMapProperties position)
                return null!;
            
            userIconFeature.Coordinate = position.Position;
            userIconFeature.StringAttributes["color"] = EntityColorToStringAttributeSuffix.Convert(position.Color);
            if (position.Heading != null)
            {
                userIconFeature.NumberAttributes["bearing"] = position.Heading.Value;
            }
            
            return Task.FromResult<MapFeature>(userIconFeature);
        }

        private async Task SetInitialUserLocationAndColor() {
            var initialLocation = locationService.GetCurrentLocation();
            // Without a fix nothing is added; the first valid location message creates the item.
            if (!initialLocation.IsZero())
            {
                var currentItem = userMapPropertiesCollection.FirstOrDefault();
                var newPropBuilder = currentItem?.ToBuilder() ?? new UserMapProperties.Builder();
                newPropBuilder.WithPosition(initialLocation);
                var currentUser = await userRepository.Get();
                // With no stored user the color stays unset; a user with no rider profile color
                // gets DarkWhite.
                if (currentUser != null) {
                    newPropBuilder.WithColor(currentUser.RiderProfile?.RiderColor ?? EntityColor.DarkWhite);
                }
                userMapPropertiesCollection.Set(new[] { newPropBuilder.Build() });
            }
        }

        private void OnLocationUpdated(LocationUpdateMessage msg)
        {
            if (!msg.IsValid || !AreMessagesEnabled)
                return;
            var currentItem = userMapPropertiesCollection.FirstOrDefault();
            UserMapProperties.Builder newPropBuilder = currentItem?.ToBuilder() ?? new UserMapProperties.Builder();
            // Position is taken whenever present and non-zero, since this plugin has no recorded
            // ride to follow.
            if (msg.HasPosition && !msg.Position.IsZero()) {
                newPropBuilder.WithPosition(msg.Position).WithError(msg.Error);
            }
            if (msg.HasHeading)
            {
                // If we have a bearing (heading aka direction of movement) use it.
                newPropBuilder.WithHeading(msg.Heading!.Value.Degrees);
            }
            UserMapProperties newItem = newPropBuilder.Build();
            
            // For the first item, Set lets the binding create the feature; later messages edit the
            // shared feature in place.
            if (currentItem == null) {
                userMapPropertiesCollection.Set(new[] { newItem });
                return;
            }
            
            userMapPropertiesCollection.Update(0, newItem);
            if (!newItem.Position.IsZero())
            {
                userIconFeature.Coordinate = newItem.Position;
            }
            
            var shouldRefresh = false;
            // Only the bearing triggers RefreshAttributes, and only when it differs from the
            // stored value; color is not revisited here.
            if (newItem.Heading != null)
            {
                if (!userIconFeature.NumberAttributes.TryGetValue("bearing", out var heading) || heading.CompareTo(newItem.Heading.Value) != 0)
                {
                    userIconFeature.NumberAttributes["bearing"] = (float)newItem.Heading.Value;
                    shouldRefresh = true;
                }
            }
            
            if (shouldRefresh)
            {
                userIconFeature.RefreshAttributes();
            }
        }
    }
}
