/*
 * Calls the community service's REST endpoints for feed items, single items, collection and event
 * contents, likes, ratings, abuse reports, the user's own items and the current community policy,
 * turning response DTOs into app models. Every call goes through the base class's request helpers,
 * and most of them throw on a non-success status through EnsureSuccessStatusCode. Delete treats an
 * already-removed item as done. The two content readers catch every exception and return null
 * instead. The class also acts as a synchronizable source of ActivityFeedItem, whose model methods
 * delegate to the HTTP calls, while StoreModel does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using Prism.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
	public class CommunityServiceClient : ServiceClientBase, ICommunityServiceClient, IEnableLogger, ISynchronizableSource<ActivityFeedItem>
	{
		const string ContentsName = "contents";
		const string CollectionsName = "collections";
		const string EventsName = "events";
		const string Likes = "likes";
		const string CommunityControllerName = "community-items";
		const string MyCommunityControllerName = "my-community-items";
		const string CommunityPolicyControllerName = "community-policies";

		readonly UserProfileDetail userProfileDetail;

		public CommunityServiceClient(IRepository<ActivityFeedItem> activityFeedItemRepository, UserProfileDetail userProfileDetail, HttpClient httpClient, IAuthStateService authService)
		: base(httpClient, authService)
		{
			this.userProfileDetail = userProfileDetail;
		}

		/// <summary>
		/// Throws ArgumentNullException for a null id. The deletion time is the current UTC time in
		/// round-trip "O" format, escaped because it contains colons. Gone, NotFound and NoContent
		/// all return quietly, so deleting an item that is already gone does not throw. Any other
		/// non-success status throws.
		/// </summary>
		public async Task Delete(string communityPostId, CancellationTokenSource tokenSource = null)
		{
			if (communityPostId == null)
			{
				throw new ArgumentNullException();
			}

			string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}?deletionDate={2}", "my-community-items", communityPostId, Uri.EscapeDataString(DateTime.UtcNow.ToString("O")));
			using var response = await MakeDeleteRequest(url, tokenSource).ConfigureAwait(false);
			if (response.StatusCode == System.Net.HttpStatusCode.Gone ||
				response.StatusCode == System.Net.HttpStatusCode.NotFound ||
				response.StatusCode == System.Net.HttpStatusCode.NoContent)
			{
				return;
			}
			response.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// Uses the model's Guid as the id and passes no cancellation token.
		/// </summary>
		public async Task DeleteModel(ActivityFeedItem model)
		{
			await this.Delete(model.Guid.ToString());
		}

		/// <summary>
		/// Throws on a non-success status. Returns null when the body is empty or deserializes to
		/// null.
		/// </summary>
		public async Task<ActivityFeedItem> Get(Guid id, CancellationTokenSource tokenSource = null)
		{
			ActivityFeedItem activityFeedItem = null;
			string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "community-items", id.ToString());
			using var response = await MakeGetRequest(url, tokenSource, null, true).ConfigureAwait(false);

			response.EnsureSuccessStatusCode();
			if (HasContent(response))
			{
				ActivityFeedItemDto dto = await response.DeserializeResponse<ActivityFeedItemDto>().ConfigureAwait(false);
				if (dto != null)
				{
					activityFeedItem = dto.ConvertToModel();
				}
			}

			return activityFeedItem;
		}

		/// <summary>
		/// Never returns null unless it throws: an empty body, a null list or an empty list all
		/// give an empty list. Paging is sent only when both values are given. For example, page 2
		/// and size 20 add page=2 and size=20, while page alone adds neither.
		/// </summary>
		public async Task<List<ActivityFeedItem>> GetActivityFeedItems(DateTime? receivedAfter = null, ExploreFilterSet filters = null, int? page = null, int? size = null, CancellationTokenSource tokenSource = null)
		{
			List<ActivityFeedItemDto> dtos = new List<ActivityFeedItemDto>();
			List<ActivityFeedItem> activityFeedItem = new List<ActivityFeedItem>();

			// The receivedAfter query is built first, and the filter's parameters are appended to
			// it as a new collection.
			var qString = ServiceClientBase.CreateQueryString(receivedAfter);

			if (filters != null)
			{
				qString = new QueryStringCollection(qString.Concat(filters.GetQueryString()));
			}
			if (page.HasValue && size.HasValue)
			{
				qString["page"] = page.Value.ToString();
				qString["size"] = size.Value.ToString();
			}

			using var response = await MakeGetRequest("community-items", tokenSource, qString, true).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			if (HasContent(response))
			{
				dtos = await response.DeserializeResponse<List<ActivityFeedItemDto>>().ConfigureAwait(false);
				if (!Is.NullOrEmpty(dtos))
				{
					activityFeedItem = dtos.Select(dto => dto.ConvertToModel()).ToList();
				}
			}
			return activityFeedItem;
		}

		/// <summary>
		/// summaryDataOnly is ignored and no token is passed to Get.
		/// </summary>
		public async Task<ActivityFeedItem> GetModel(Guid id, bool summaryDataOnly = false)
		{
			return await this.Get(id);
		}

		/// <summary>
		/// When parentEventId is set, the route nests the collection under that event, as
		/// community-items/{item}/events/{event}/collections/{collection}/contents. Otherwise it is
		/// community-items/{item}/collections/{collection}/contents. Any exception, including a
		/// failed status, is caught and returns null. Only non-network errors are logged. Null also
		/// comes back for an empty body or a null DTO.
		/// </summary>
		public async Task<CollectionContents> GetCollectionContent(Guid communityItemId, Guid? parentEventId, Guid collectionId, CancellationTokenSource tokenSource = null)
		{
			try
			{
				string url = null;
				if (parentEventId != null)
				{
					url = $"{"community-items"}/{communityItemId}/{"events"}/{parentEventId}/{"collections"}/{collectionId}/{"contents"}";
				}
				else
				{
					url = $"{"community-items"}/{communityItemId}/{"collections"}/{collectionId}/{"contents"}";
				}
				using HttpResponseMessage httpResponse = await MakeGetRequest(url, tokenSource, null, true).ConfigureAwait(false);
				httpResponse.EnsureSuccessStatusCode();
				if (HasContent(httpResponse))
				{
					CollectionContentsDto dto = await httpResponse.DeserializeResponse<CollectionContentsDto>().ConfigureAwait(false);
					if (dto != null)
					{
						return dto.ToCollectionContents();
					}
				}
			}
			catch (Exception ex)
			{
				if (!ex.IsNetworkException())
					LogHost.Log(this).Warn(ex, "Unable to get collection content from service: ");
			}
			return null;
		}

		/// <summary>
		/// Follows the same error rules as GetCollectionContent, but reads the event's own contents
		/// with no collection segment in the route.
		/// </summary>
		public async Task<CollectionContents> GetEventCollectionContent(Guid communityItemId, Guid eventId, CancellationTokenSource tokenSource = null)
		{
			try
			{
				string url = $"{"community-items"}/{communityItemId}/{"events"}/{eventId}/{"contents"}";
				using HttpResponseMessage httpResponse = await MakeGetRequest(url, tokenSource, null, true).ConfigureAwait(false);
				httpResponse.EnsureSuccessStatusCode();
				if (HasContent(httpResponse))
				{
					CollectionContentsDto dto = await httpResponse.DeserializeResponse<CollectionContentsDto>().ConfigureAwait(false);
					if (dto != null)
					{
						return dto.ToCollectionContents();
					}
				}
			}
			catch (Exception ex)
			{
				if (!ex.IsNetworkException())
					LogHost.Log(this).Warn(ex, "Unable to get event content from service: ");
			}
			return null;
		}

		/// <summary>
		/// Fetches the whole feed since receivedAfter with no filters or paging. summaryDataOnly is
		/// ignored.
		/// </summary>
		public async Task<IEnumerable<ActivityFeedItem>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
		{
			return await this.GetActivityFeedItems(receivedAfter).ConfigureAwait(false);
		}

		/// <summary>
		/// The item is addressed by its GuidKey, and the body is a DTO built from the model.
		/// </summary>
		public async Task Put(ActivityFeedItem activityFeedItem, CancellationTokenSource tokenSource = null)
		{
			if (activityFeedItem == null)
			{
				throw new ArgumentNullException();
			}

			ActivityFeedItemDto dto = new ActivityFeedItemDto(activityFeedItem);
			string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "community-items", activityFeedItem.GuidKey);
			using var response = await MakePutRequest(url, dto, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// Sends a body-less PUT to the item's likes route, passing the like value as given in the
		/// type query parameter.
		/// </summary>
		public async Task Put(string activityFeedItemId, string like, CancellationTokenSource tokenSource = null)
		{
			string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}?type={3}", "community-items", activityFeedItemId, Likes, like);
			using var response = await MakePutRequest(url, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// A no-op: items synchronized from this source are not written anywhere by this class.
		/// </summary>
		public Task StoreModel(ActivityFeedItem model)
		{
			return Task.CompletedTask;
		}

		public SyncType SyncType => SyncType.CVC;

		/// <summary>
		/// Creates a new item for the current user by posting the DTO to the user's own collection.
		/// </summary>
		public async Task PostUserCommunityItem(CommunityItemDto communityItemDto, CancellationTokenSource tokenSource = null)
		{
			if (communityItemDto == null)
			{
				throw new ArgumentNullException();
			}
			using var response = await MakePostRequest("my-community-items", communityItemDto, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
		}
		/// <summary>
		/// Replaces the user's item addressed by communityItemDto.Id.
		/// </summary>
		public async Task PutUserCommunityItem(CommunityItemDto communityItemDto, CancellationTokenSource tokenSource = null)
		{
			if (communityItemDto == null)
			{
				throw new ArgumentNullException();
			}
			string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "my-community-items", communityItemDto.Id);
			using var response = await MakePutRequest(url, communityItemDto, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// Rejects both null and empty ids. Unlike Get, it skips the HasContent check and returns
		/// the deserialized DTO as it comes.
		/// </summary>
		public async Task<CommunityItemDto> GetUserCommunityItem(string communityItemId, CancellationTokenSource tokenSource = null)
		{
			if (string.IsNullOrEmpty(communityItemId))
			{
				throw new ArgumentNullException();
			}

			string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "my-community-items", communityItemId);
			using var response = await MakeGetRequest(url, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			return await response.DeserializeResponse<CommunityItemDto>().ConfigureAwait(false);
		}

		/// <summary>
		/// A body-less POST to the item's copy route.
		/// </summary>
		public async Task PostCopySavedCommunityItem(string communityItemId, CancellationTokenSource tokenSource = null)
		{
			if (communityItemId == null)
			{
				throw new ArgumentNullException();
			}
			string url = "community-items/" + communityItemId + "/copy";
			using var response = await MakePostRequest(url, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// The rating goes into the query, and the PUT carries a null body. Returns the updated
		/// content, or null for an empty body or a null DTO.
		/// </summary>
		public async Task<CommunityContent> RateCommunityItem(Guid communityItemId, int rating, CancellationTokenSource tokenSource = null)
		{
			string url = $"{"community-items"}/{communityItemId}/ratings?rating={rating}";
			using var response = await MakePutRequest(url, null, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			if (HasContent(response))
			{
				CommunityContentDto dto = await response.DeserializeResponse<CommunityContentDto>().ConfigureAwait(false);
				if (dto != null)
				{
					return dto.ConvertToModel();
				}
			}
			return null;
		}

		/// <summary>
		/// Both the id and the report type must be non-empty, or ArgumentNullException is thrown.
		/// </summary>
		public async Task ReportAbuse(string communityItemId, string type, CancellationTokenSource tokenSource = null)
		{
			if (string.IsNullOrEmpty(communityItemId) || string.IsNullOrEmpty(type))
			{
				throw new ArgumentNullException();
			}
			string url = $"community-items/{communityItemId}/abuse-reports?type={type}";
			using var response = await MakePutRequest(url, null, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// Returns null when the body deserializes to null.
		/// </summary>
		public async Task<CommunityPolicy> GetCommunityPolicy(CancellationTokenSource tokenSource = null)
		{
			string url = "community-policies/current";
			using var response = await MakeGetRequest(url, tokenSource).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			var dto = await response.DeserializeResponse<CommunityPolicyDto>().ConfigureAwait(false);
			return dto?.ToCommunityPolicy();
		}
	}
}
