/*
 * Client for the shares API: it creates, reads, lists, updates, deletes and reshares shares,
 * fetches single items exposed by a share, and copies shared items into the user's account.
 * Request paths are built under "/shares" with Guids formatted invariantly, then sent through the
 * base class. Status 410 Gone becomes ItemGoneException in Create, Get, GetAll, Reshare and the
 * single-item reads. Status 404 becomes NotFoundException when creating or resharing, and other
 * failure statuses throw from EnsureSuccessStatusCode. Successful responses are deserialized into
 * a DTO and converted to a model. The synchronizable members let the synchronizer drive these same
 * calls with default arguments.
 */
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.Dto.V2;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using CommunityModels = DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Share
{
	public class ShareServiceClient : ServiceClientBase, IShareServiceClient, ISynchronizableSource<CommunityModels.Share>, IReshareServiceClient
	{

		#region Constants

		private const string ControllerName = "/shares";
		private const string ReshareValue = "/reshare";

		#endregion

		public ShareServiceClient(HttpClient httpClient, IAuthStateService authService)
			: base(httpClient, authService)
		{
		}

		#region Interface methods

		/// <summary>
		/// Gone and NotFound are checked before EnsureSuccessStatusCode so those two statuses
		/// surface as the app's own exceptions rather than HttpRequestException. A null body yields
		/// a null share.
		/// </summary>
		public async System.Threading.Tasks.Task<CommunityModels.Share> Create(ShareRequest request, CancellationTokenSource tokenSource = null)
		{
			if (request == null)
			{
				throw new ArgumentNullException();
			}

			var shareRequestDTO = new ShareRequestDto(request);
			using (var response = await MakePostRequest(ControllerName, shareRequestDTO, tokenSource))
			{
				if (response.StatusCode == HttpStatusCode.Gone)
				{
					throw new ItemGoneException();
				}
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					throw new NotFoundException();
				}
				response.EnsureSuccessStatusCode();
				var shareDTO = await response.DeserializeResponse<ShareDto>();
                return shareDTO?.ToShare();
			}
		}

		public async System.Threading.Tasks.Task<CommunityModels.Share> Get(Guid id, CancellationTokenSource tokenSource = null)
		{
            // A share id g produces the path "/shares/g", with g in the Guid's default hyphenated
            // form.
            var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, id.ToString());
            using (var response = await MakeGetRequest(path, tokenSource, null, true))
			{
				if (response.StatusCode == HttpStatusCode.Gone)
				{
					throw new ItemGoneException();
				}
				response.EnsureSuccessStatusCode();
				var shareDTO = await response.DeserializeResponse<ShareDto>();
                return shareDTO?.ToShare();
            }
		}

		/// <summary>
		/// Returns an empty list when the response has no content or an empty array. The
		/// includeInactive parameter is only added when false, so a default request carries no
		/// includeInactive value at all. A null element in the array becomes a null entry in the
		/// result.
		/// </summary>
		public async System.Threading.Tasks.Task<IEnumerable<CommunityModels.Share>> GetAll(DateTime? receivedAfter = null, bool includeDeleted = true, bool includeInactive = true, CancellationTokenSource tokenSource = null)
		{
			var shareDTOs = new List<ShareDto>();
			var shares = new List<CommunityModels.Share>();

			var queryString = CreateQueryString(receivedAfter, includeDeleted);
			if (!includeInactive)
			{
				queryString["includeInactive"] = "false";
			}

			using (var response = await MakeGetRequest(ControllerName, tokenSource, queryString).ConfigureAwait(false))
			{
				if (response.StatusCode == HttpStatusCode.Gone)
				{
					throw new ItemGoneException();
				}
				response.EnsureSuccessStatusCode();

				if (HasContent(response))
				{
					shareDTOs = await response.DeserializeResponse<List<ShareDto>>();
					if (!Is.NullOrEmpty(shareDTOs))
					{
						shares = shareDTOs.Select(dto => dto?.ToShare()).ToList();
					}
				}
				return shares;
			}
		}

		/// <summary>
		/// PUTs the whole share as a DTO to "/shares/{share.Guid}". Unlike Get, a 410 Gone is not
		/// special-cased here and throws from EnsureSuccessStatusCode.
		/// </summary>
		public async System.Threading.Tasks.Task Update(CommunityModels.Share share, CancellationTokenSource tokenSource = null)
		{
			if (share == null)
			{
				throw new ArgumentNullException();
			}

			var shareDTO = new ShareDto(share);
            var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, share.Guid);
            using (var response = await MakePutRequest(path, shareDTO, tokenSource))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public async System.Threading.Tasks.Task Delete(CommunityModels.Share share, CancellationTokenSource tokenSource = null)
		{
			if (share == null)
			{
				throw new ArgumentNullException();
			}

			// The share must already have its DeletionDate set. Otherwise
			// InvalidOperationException is thrown before any request is sent.
			if (share.DeletionDate == null)
			{
				throw new InvalidOperationException("Attempting delete without deletion date.");
			}

            var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, share.Guid);
			using (var response = await MakeDeleteRequest(path, tokenSource, null))
			{
				// Gone and NotFound return quietly like NoContent, so a share that is missing on
				// the server counts as deleted. Any other failure status throws.
				if (response.StatusCode == HttpStatusCode.Gone ||
					response.StatusCode == HttpStatusCode.NotFound ||
					response.StatusCode == HttpStatusCode.NoContent)
				{
					return;
				}
				response.EnsureSuccessStatusCode();

			}
		}

		/// <summary>
		/// collectionId defaults to Guid.Empty, which the helper treats as no collection and so
		/// omits the collectionId query parameter.
		/// </summary>
		public async System.Threading.Tasks.Task<IShareableModel> GetExternalShareWaypoint(Guid shareId, Guid modelId, Guid collectionId = default(Guid), CancellationTokenSource tokenSource = null)
		{
            using (var response = await GetExternalShareItem(shareId, modelId, collectionId, "waypoints", tokenSource))
			{
				var waypointDto = await response.DeserializeResponse<WaypointDto>();
                return waypointDto?.ConvertToWaypoint();
			}
		}

		public async System.Threading.Tasks.Task<IShareableModel> GetExternalShareCollection(Guid shareId, Guid modelId, CancellationTokenSource tokenSource = null)
		{
            using (var response = await GetExternalShareItem(shareId, modelId, Guid.Empty, "collections", tokenSource))
			{
				var collectionDto = await response.DeserializeResponse<CollectionDto>();
                return collectionDto?.ToCollection();
			}
		}

		public async System.Threading.Tasks.Task<IShareableModel> GetExternalShareRide(Guid shareId, Guid modelId, Guid collectionId = default(Guid), CancellationTokenSource tokenSource = null)
		{
            using (var response = await GetExternalShareItem(shareId, modelId, collectionId, "rides", tokenSource))
			{
				var rideDto = await response.DeserializeResponse<RideRecordingDto>();
                return rideDto?.ConvertToRideRecording();
			}
		}

		public async System.Threading.Tasks.Task<IShareableModel> GetExternalSharePlannedRide(Guid shareId, Guid modelId, Guid collectionId = default(Guid), CancellationTokenSource tokenSource = null)
		{
            using (var response = await GetExternalShareItem(shareId, modelId, collectionId, "planned-rides", tokenSource))
			{
				var plannedRideDto = await response.DeserializeResponse<PlannedRideDto>();
                return plannedRideDto?.ToPlannedRide();
			}
		}

		public async System.Threading.Tasks.Task<IShareableModel> GetExternalShareGeofence(Guid shareId, Guid modelId, Guid collectionId = default(Guid), CancellationTokenSource tokenSource = null)
		{
            using (var response = await GetExternalShareItem(shareId, modelId, collectionId, "geofences", tokenSource))
			{
				var geofence = await response.DeserializeResponse<GeofenceContainerDto>();
                return geofence?.ConvertToGeofence();
			}
		}

		public async System.Threading.Tasks.Task<IShareableModel> GetExternalShareEvent(Guid shareId, Guid modelId, CancellationTokenSource tokenSource = null)
		{
            using (var response = await GetExternalShareItem(shareId, modelId, Guid.Empty, "events", tokenSource))
			{
				var eventDto = await response.DeserializeResponse<EventDto>();
                return eventDto?.ToEvent();
            }
		}

		/// <summary>
		/// This request does not go through the helper. A Gone or Forbidden status therefore throws
		/// HttpRequestException from EnsureSuccessStatusCode rather than ItemGoneException.
		/// </summary>
		public async System.Threading.Tasks.Task<IEnumerable<IShareableModel>> GetExternalShareEventContent(Guid shareId, Guid eventId, CancellationTokenSource tokenSource = null)
		{
            var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/events/{2}/contents", ControllerName, shareId.ToString(), eventId.ToString());
			using (var response = await MakeGetRequest(path, tokenSource, null, true))
			{
				response.EnsureSuccessStatusCode();
				var collectionContentsDto = await response.DeserializeResponse<CollectionContentsDto>();

				return collectionContentsDto.ToShareableModels();
			}
		}

		/// <summary>
		/// Posts every item as a DTO array to "/shares/{shareId}/copy". The returned sequence is
		/// lazy: ToShareItemCopy runs each time it is enumerated, after the response has already
		/// been disposed.
		/// </summary>
		public async System.Threading.Tasks.Task<IEnumerable<ShareItemCopy>> CopyShareItemsToMyAccount(Guid shareId, IEnumerable<ShareItem> shareItems, CancellationTokenSource tokenSource = null)
		{

			if (shareItems == null)
			{
				throw new ArgumentNullException();
			}

            var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", ControllerName, shareId.ToString(), "copy");

			var shareItemsArray = shareItems.ToList().ConvertAll(input => new ShareItemDto(input)).ToArray();

			using (var response = await MakePostRequest(path, shareItemsArray, tokenSource))
			{
				response.EnsureSuccessStatusCode();
				var shareItemCopyDtos = await response.DeserializeResponse<ShareItemCopyDto[]>();
				return shareItemCopyDtos.Select(s => s.ToShareItemCopy());
			}
		}
		
		/// <summary>
		/// Unlike Create, a null request returns null without any network call instead of throwing.
		/// The request is posted to "/shares/reshare".
		/// </summary>
		public async System.Threading.Tasks.Task<CommunityModels.Share> Reshare(ReshareRequest request, CancellationTokenSource tokenSource = null)
		{
			if (request == null)
			{
				return null;
			}

			var reshare = new ReshareRequestDto(request);
			using (var response = await MakePostRequest(ControllerName + ReshareValue, reshare, tokenSource))
			{
				if (response.StatusCode == HttpStatusCode.Gone)
				{
					throw new ItemGoneException();
				}

				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					throw new NotFoundException();
				}

				response.EnsureSuccessStatusCode();
				var share = await response.DeserializeResponse<ShareDto>();
				return share?.ToShare();
			}
		}
		#endregion

		#region Synchronizable interface

		public SyncType SyncType { get; } = SyncType.CVC;

		public async System.Threading.Tasks.Task DeleteModel(CommunityModels.Share model)
		{
			await Delete(model);
		}

		/// <summary>
		/// summaryDataOnly is ignored, and the full share is fetched through Get.
		/// </summary>
		public async System.Threading.Tasks.Task<CommunityModels.Share> GetModel(Guid id, bool summaryDataOnly = false)
		{
			return await Get(id);
		}

		/// <summary>
		/// Calls GetAll with its defaults, so deleted and inactive shares are included in the sync
		/// results.
		/// </summary>
		public async System.Threading.Tasks.Task<IEnumerable<CommunityModels.Share>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
		{
			return await GetAll(receivedAfter);
		}

		public async System.Threading.Tasks.Task StoreModel(CommunityModels.Share model)
		{
			await Update(model);
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Builds "/shares/{shareId}/{typeString}/{modelId}" and adds a collectionId query
		/// parameter only for a non-empty collection id. Forbidden is folded into ItemGoneException
		/// together with Gone. On success the response is returned undisposed, and each caller
		/// disposes it in its using block.
		/// </summary>
		private async System.Threading.Tasks.Task<HttpResponseMessage> GetExternalShareItem(Guid shareId, Guid modelId, Guid collectionId, string typeString, CancellationTokenSource tokenSource)
		{
            var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}", ControllerName, shareId.ToString(), typeString, modelId.ToString());
			var queryString = new QueryStringCollection();
			
			if (collectionId != Guid.Empty)
			{
				queryString["collectionId"] = collectionId.ToString();
			}

			var response = await MakeGetRequest(path, tokenSource, queryString, true);

            if (response.StatusCode == HttpStatusCode.Gone
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new ItemGoneException();
            }

			response.EnsureSuccessStatusCode();
			return response;
		}

		#endregion

	}
}
