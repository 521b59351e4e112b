using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// The geofence service client.
    /// </summary>
    public class GeofenceServiceClient : ServiceClientBase, IEnableLogger, IGeofenceServiceClient, ISynchronizableSource<Geofence>
    {
        private readonly IRepository<Geofence> geofenceRepository;

        /// <summary>
        /// Registers this client as the geofence source for CVC sync, the same type
        /// GeofenceService.DeleteGeofence requests.
        /// </summary>
        public SyncType SyncType => SyncType.CVC;

        /// <summary>
        /// Relative route; single records use geofeatures/geofence/{id}.
        /// </summary>
        private string controllerName = "geofeatures/geofence";

        /// <summary>
        /// Initializes a new instance of the <see cref="GeofenceServiceClient"/> class.
        /// </summary> 
        /// <param name="geofenceRepository">Geofence repository.</param>
        /// <param name="httpClient">Http client.</param>
        /// <param name="authService">Auth service.</param>
        public GeofenceServiceClient(IRepository<Geofence> geofenceRepository, HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
            this.geofenceRepository = geofenceRepository;
        }

        /// <summary>
        /// Gets the geofence by geofence id.
        /// </summary>
        /// <returns>The geofence, or null if none was returned.</returns>
        public async Task<Geofence> Get(Guid id, System.Threading.CancellationTokenSource tokenSource = null)
        {
            Geofence geofence = null;
            // A non-success status throws from EnsureSuccessStatusCode. A success without content
            // returns null.
            using (var response = await this.MakeGetRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, id.ToString()), tokenSource))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var geofenceContainer = await response.DeserializeResponse<GeofenceContainerDto>();
                    if(geofenceContainer != null)
                        geofence = geofenceContainer.ConvertToGeofence();
                }
                return geofence;
            }
        }

        /// <summary>
        /// Gets all geofences for the current garage.
        /// </summary>
        /// <returns>The list of geofences.</returns> 
        public async Task<List<Geofence>> GetGeofences(DateTime? receivedAfter = null, bool includeDeleted = true,
            System.Threading.CancellationTokenSource tokenSource = null)
        {
            var geofenceContainers = new List<GeofenceContainerDto>();
            List<Geofence> geofences = new List<Geofence>();

            // Deleted records are included by default, and GetModels keeps that default.
            var querystring = CreateQueryString(receivedAfter, includeDeleted);
            using (var response = await this.MakeGetRequest(controllerName, tokenSource, querystring))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    geofenceContainers = await response.DeserializeResponse<List<GeofenceContainerDto>>();
                    // A null or empty list yields an empty list, never null.
                    if (!Is.NullOrEmpty(geofenceContainers))
                        geofences = geofenceContainers.Select(dto => dto.ConvertToGeofence()).ToList();
                }
                return geofences;
            }
        }

        /// <summary>
        /// Saves a geofence.
        /// </summary>
        /// <param name="geofence">Updated geofence.</param>
        public async Task Put(Geofence geofence, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (geofence == null)
                throw new ArgumentNullException();

            var containerDto = new GeofenceContainerDto(geofence);
            // The route uses GuidKey, while Get builds its route from Guid.
            using (var response = await this.MakePutRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, geofence.GuidKey), containerDto, tokenSource))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Delete the specified geofence.
        /// </summary>
        /// <param name="geofence">Geofence.</param>
        public async Task Delete(Geofence geofence, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (geofence == null)
                throw new ArgumentNullException();

            // A delete needs a DeletionDate. It is sent as UTC in round-trip "O" form, e.g.
            // yyyy-MM-ddTHH:mm:ss.fffffffZ.
            if (geofence.DeletionDate == null)
                throw new InvalidOperationException("Attempting delete without deletion date.");
            string uri = string.Format(CultureInfo.InvariantCulture, "{0}/{1}?deletionDate={2}", controllerName, geofence.GuidKey, geofence.DeletionDate.Value.ToUniversalTime().ToString("O"));

            using (var response = await this.MakeDeleteRequest(uri, tokenSource))
            {
                //After trying to delete an already deleted fence I was receiving missing from
                //the sever, treating this situation as a success regardless.
                //If Gone it's already deleted.
                //If NotFound we're missing it and just need to delete it locally.
                //NoContent incase of a fail JSON Deserialize.
                if (response.StatusCode == HttpStatusCode.Gone || response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.NoContent)
                    return;

                // Any other non-success status throws.
                response.EnsureSuccessStatusCode();
            }
        }

        public async Task<Geofence> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await this.Get(id);
        }

        public async Task<IEnumerable<Geofence>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // Only receivedAfter is forwarded, so deleted records are always requested.
            return await this.GetGeofences(receivedAfter);
        }

        public async Task StoreModel(Geofence model)
        {
            await this.Put(model);

            //this db update is pretty hacky but I don't want to hunt down
            //every time this method is called to do this logic outside of here.
            if (!model.Area.HasValue)
            {
                // When the uploaded model has no Area, the server copy is fetched.
                // ApplyMobileOnlyProperties is applied to it with the model, and it replaces the
                // local record.
                Geofence findModel = await Get(model.Guid);
                if (findModel != null)
                {
                    MobileOnlyPropertyApplier.ApplyMobileOnlyProperties(model, findModel);
                    await this.geofenceRepository.Update(findModel, false);
                }
            }
        }

        public async Task DeleteModel(Geofence model)
        {
            await this.Delete(model);
        }
    }
}
