/*
 * Reads and updates the user's notifications over HTTP and exposes them as a synchronizable
 * source. Every lookup, including the single-item ones, downloads the whole list with one GET and
 * filters it in memory. Writes send a PUT with no body, and the path carries the id and a status;
 * deleting sets the status to Dismissed. Errors are logged and swallowed, so callers get null, an
 * empty list or a silent return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
	public class NotificationServiceClient : ServiceClientBase, INotificationServiceClient, ISynchronizableSource<NotificationBase>, IEnableLogger
	{
		#region Fields

		private string controllerName = $"/notification";

		#endregion Fields

		public SyncType SyncType => SyncType.CVC;

		#region Constructors

		public NotificationServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{
		}

		#endregion Constructors

		#region Methods

		public async Task<NotificationBase> GetModel(Guid id, bool summaryDataOnly = false)
		{
			NotificationBase notification = null;
			try
			{
				var notifications = await GetModels();
				if (notifications != null)
				{
					// Compares against the Guid's default lowercase hyphenated string, so a key
					// stored in another case or format never matches.
					notification = notifications.ToList().Find(obj => (obj).GuidKey == id.ToString());
				}
			}
			catch (Exception e)
			{
				this.Log().Warn($"Failed to retrieve notification '{id}'.  {e.Message}");
			}

			return notification;
		}

		public async Task<NotificationBase> GetModelByNotificationId(Guid id)
		{
			NotificationBase notification = null;
			try
			{
				var notifications = await GetModels();
				if (notifications != null)
				{
					// Matches when NotificationId's string form equals the Guid's default string
					// form.
					notification = notifications.ToList().Find(obj => obj.NotificationId.ToString() == id.ToString());
				}
			}
			catch (Exception e)
			{
				this.Log().Warn($"Failed to retrieve notification '{id}'.  {e.Message}");
			}

			return notification;
		}

		public async Task<IEnumerable<NotificationBase>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
		{
			// Starts empty, so a failed request or a null conversion gives an empty sequence,
			// never null.
			IEnumerable<NotificationBase> notifications = new List<NotificationBase>();

			try
			{
				using (var response = await MakeGetRequest(controllerName))
				{
					response.EnsureSuccessStatusCode();

					var notificationsDto = await response.DeserializeResponse<NotificationsDto>();

					var notificationsLst = notificationsDto.ToNotifications();

					if (notificationsLst != null)
					{
						notifications = notificationsLst;

						if (receivedAfter.HasValue)
						{
							// The filter is lazy and runs on each enumeration, and it keeps only
							// items modified strictly after the cutoff. With a cutoff of 10:00, an
							// item at 10:00 is dropped and one at 10:01 is kept; an item with no
							// date is dropped.
							notifications = notificationsLst.Where(notification => {
								if (notification.LastModifiedDate == null || receivedAfter == null) return false;
								return notification.LastModifiedDate > receivedAfter;
							});
						}
					}
				}
			}
			catch (Exception e)
			{
				this.Log().Warn($"Failed to retrieve notifications. {e.Message}");
			}

			return notifications;
		}

		public async Task StoreModel(NotificationBase model)
		{
			try
			{
				var dto = model.ToDto();

				using (var response = await MakePutRequest($"{controllerName}/{dto.Id}/notification/{dto.NotificationStatus}"))
				{
					response.EnsureSuccessStatusCode();
				}
			}
			catch (Exception e)
			{
				this.Log().Warn($"Failed to store notification '{model.Guid}'. {e.Message}");
			}
		}

		public async Task DeleteModel(NotificationBase model)
		{
			try
			{
				var dto = model.ToDto();

				using (var response = await MakePutRequest($"{controllerName}/{dto.Id}/notification/{NotificationStatus.Dismissed}"))
				{
					response.EnsureSuccessStatusCode();
				}
			}
			catch (Exception e)
			{
				this.Log().Warn($"Failed to delete notification '{model.Guid}'. {e.Message}");
			}
		}

		#endregion Methods
	}
}
