/*
 * Reads and writes group-ride device profiles over HTTP through the base class's request helpers,
 * converting between DTOs and models on the way in and out. List, post, put and delete all use the
 * plural device-profiles route, while single-profile lookups by id or device id go through
 * InternalGetProfileAsync on the singular device-profile route. As a synchronizable source, the
 * synchronizer's GetModel, GetModels, StoreModel and DeleteModel calls are forwarded to these
 * public methods without a cancellation source, and StoreModel writes with PUT rather than POST.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.GroupRide
{
	/// <summary>
	/// Apart from the argument checks, request, status and parse failures are logged as warnings.
	/// Gets return null, post fails silently, and delete and put rethrow after logging.
	/// </summary>
	public class GroupRideDeviceProfileServiceClient : ServiceClientBase, IGroupRideDeviceProfileServiceClient, ISynchronizableSource<GroupRideDeviceProfile>, IEnableLogger
	{
		/// <summary>
		/// Both routes below build on this prefix, so changing it moves every endpoint this client
		/// calls.
		/// </summary>
		private const string BaseGroupRideRoute = "/group-ride";
		private const string DeviceProfileListRoute = BaseGroupRideRoute + "/device-profiles";
		private const string DeviceProfileRoute = BaseGroupRideRoute + "/device-profile";

		public SyncType SyncType => SyncType.CVC;

		public GroupRideDeviceProfileServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{
		}

		/// <inheritdoc />
		public async Task DeleteDeviceProfileAsync(GroupRideDeviceProfile deviceProfile, CancellationTokenSource token = null)
		{
			if (deviceProfile == null)
				throw new ArgumentNullException(nameof(deviceProfile));
			// The server receives the deletion date as a query value, so a profile not yet marked
			// deleted is rejected before any request is made.
			if (!deviceProfile.DeletionDate.HasValue)
				throw new InvalidOperationException("Attempting delete without deletion date.");

			// The device id is the profile's Guid, and the date is converted to UTC and written in
			// the round-trip "O" format, which ends in "Z".
			var queryString = new QueryStringCollection()
			{
				["deviceId"] = deviceProfile.Guid.ToString(),
				["deletionDate"] = deviceProfile.DeletionDate.Value.ToUniversalTime().ToString("O")
			};
			var routeWithQuery = FormatQueryString(DeviceProfileListRoute, queryString);
			try
			{
				using (var response = await MakeDeleteRequest(routeWithQuery, tokenSource: token))
				{
					response.EnsureSuccessStatusCode();
				}
			}
			catch (Exception ex)
			{
				// Logged and rethrown, so the caller can tell that the delete did not happen.
				this.Log().Warn(ex, $"Failed to delete device profile: {ex.Message}");
				throw;
			}
		}

		/// <inheritdoc />
		public async Task<GroupRideDeviceProfileList> GetDeviceProfilesAsync(DateTime? receivedAfter = null, bool includeDeleted = true, CancellationTokenSource token = null)
		{
			// By default everything is requested, deleted profiles included, with no receivedAfter
			// filter.
			var queryString = CreateQueryString(receivedAfter, includeDeleted);
			GroupRideDeviceProfileList result = null;
			try
			{
				using (var response = await MakeGetRequest(DeviceProfileListRoute, token, queryString))
				{
					response.EnsureSuccessStatusCode();
					var profilesDto = await response.DeserializeResponse<GroupRideDeviceProfileListDto>();
					// A body that deserializes to null yields a null result rather than an
					// exception.
					result = profilesDto?.ToModel();
				}
			}
			catch (Exception ex)
			{
				this.Log().Warn(ex, $"Failed to retrieve device profiles: {ex.Message}");
			}

			return result;
		}

		/// <inheritdoc />
		public async Task PostDeviceProfileAsync(GroupRideDeviceProfile deviceProfile, CancellationTokenSource token = null)
		{
			if (deviceProfile == null)
				throw new ArgumentNullException(nameof(deviceProfile));

			// The DTO is built outside the try block, so a conversion error reaches the caller
			// instead of being logged.
			var dto = deviceProfile.ToDto();
			try
			{
				using (var response = await MakePostRequest(DeviceProfileListRoute, dto, token))
				{
					response.EnsureSuccessStatusCode();
				}
			}
			catch (Exception ex)
			{
				this.Log().Warn(ex, $"Failed to post device profile: {ex.Message}");
			}
		}

		/// <inheritdoc />
		public async Task PutDeviceProfileAsync(GroupRideDeviceProfile deviceProfile, CancellationTokenSource token = null)
		{
			if (deviceProfile == null)
				throw new ArgumentNullException(nameof(deviceProfile));

			var dto = deviceProfile.ToDto();
			try
			{
				using (var response = await MakePutRequest(DeviceProfileListRoute, dto, token))
				{
					response.EnsureSuccessStatusCode();
				}
			}
			catch (Exception ex)
			{
				this.Log().Warn(ex, $"Failed to put device profile: {ex.Message}");
				throw;
			}
		}

		/// <inheritdoc />
		public async Task<GroupRideDeviceProfile> GetDeviceProfileByDeviceIdAsync(string deviceId, CancellationTokenSource token = null)
		{
			// An empty string is rejected with ArgumentNullException as well as null.
			if (string.IsNullOrEmpty(deviceId))
				throw new ArgumentNullException(nameof(deviceId));
			return await InternalGetProfileAsync(null, deviceId, token);
		}

		/// <inheritdoc />
		public async Task<GroupRideDeviceProfile> GetDeviceProfileByIdAsync(string id, CancellationTokenSource token = null)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException(nameof(id));
			return await InternalGetProfileAsync(id, null, token);
		}

		public Task<GroupRideDeviceProfile> GetModel(Guid id, bool summaryDataOnly)
		{
			return GetDeviceProfileByIdAsync(id.ToString());
		}

		public async Task<IEnumerable<GroupRideDeviceProfile>> GetModels(bool summaryDataOnly, DateTime? receivedAfter)
		{
			// A failed fetch gives the synchronizer null, not an empty sequence.
			return await GetDeviceProfilesAsync(receivedAfter);
		}

		public Task StoreModel(GroupRideDeviceProfile model)
		{
			return PutDeviceProfileAsync(model);
		}

		public Task DeleteModel(GroupRideDeviceProfile model)
		{
			return DeleteDeviceProfileAsync(model);
		}

		/// <summary>
		/// Whichever of id and deviceId is non-empty is sent; if both are given, both go in the
		/// query string.
		/// </summary>
		protected async Task<GroupRideDeviceProfile> InternalGetProfileAsync(string id = null, string deviceId = null, CancellationTokenSource token = null)
		{
			var queryString = new QueryStringCollection();
			if (!string.IsNullOrEmpty(id))
			{
				queryString["id"] = id;
			}
			if (!string.IsNullOrEmpty(deviceId))
			{
				queryString["deviceId"] = deviceId;
			}
			// Reached only by direct calls with neither value set, since both public lookups
			// reject empty input first.
			if (!queryString.Any())
			{
				throw new Exception("No Query String provided");
			}
			GroupRideDeviceProfile result = null;
			try
			{
				using (var response = await MakeGetRequest(DeviceProfileRoute, token, queryString))
				{
					response.EnsureSuccessStatusCode();
					var groupRideDto = await response.DeserializeResponse<GroupRideDeviceProfileDto>();
					// Any failure here, including one from the conversion, is caught below and
					// turns into a null result.
					result = groupRideDto.ToModel();
				}
			}
			catch (Exception ex)
			{
				this.Log().Warn(ex, $"Failed to retrieve group ride device profile: {ex.Message}");
			}

			return result;
		}
	}
}
