/*
 * Keeps the app's visible notification list in step with the local notification repository, sends
 * push and local notifications to their handlers, and asks the user for device notification
 * permission. Event-hub messages for completed syncs and sign-in run the tracked-ride filter and
 * then SetDisplayNotifications, which reloads the shared Notifications collection from the
 * repository. Read, delete and clear actions change an item's status in the repository, refresh
 * the list, then start a CVC sync on a background thread. Permission prompts share the
 * isRequestingNotifPermission guard and a stored preference that records that a request was
 * already made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Fingerprint;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Camera;
using DalleVik.Portable.Services.Notification;
using DalleVik.Portable.Services.Permissions;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;
using System.Linq;
using Xamarin.Essentials;
using DalleVik.Portable.Common.Events;

namespace DalleVik.Portable
{
	public class NotificationService : INotificationService, IEnableLogger, INotifyPropertyChanged
	{
		/// <summary>
		/// Preference key that the finally block of ConfirmAndRequestDevicePermissionAsync sets to
		/// true; while it is true, calls with overrideDenied false return without prompting.
		/// </summary>
		private const string HasPriorDeviceNotifPermissionRequestInternal = "HasPriorDeviceNotifPermissionRequestInternal";
		private readonly IXamarinEssentialsService xamarinEssentialsService;
		private readonly IThreadInvocationHelper threadHelper;
		private readonly INotificationPlatformService notificationPlatformService;
		/// <summary>
		/// Wrapped in Lazy so each factory delegate runs only on first use, not when this service
		/// is built.
		/// </summary>
		private readonly Lazy<IPushNotificationHandlerFactory> pushNotificationHandlerFactory;
		private readonly Lazy<ILocalNotificationHandlerFactory> localNotificationHandlerFactory;
		private readonly IRepository<NotificationBase> notificationRepository;
		private readonly IUserDialogs dialogService;
		private readonly IFeatureService featureService;
		private readonly ISynchronizer synchronizer;
		private readonly ICameraRollService cameraRollService;
		private readonly IRideService rideService;
		private readonly IPermissionService permissionService;
		private readonly NotificationServiceClient notificationServiceClient;
		private readonly IEventHub eventHub;
		private readonly IGarageService garageService;
		/// <summary>
		/// True while a permission request is under way, so overlapping calls return at once
		/// instead of stacking dialogs.
		/// </summary>
		private bool isRequestingNotifPermission = false;
		/// <summary>
		/// Applied before the ride's start and after its stop when counting camera-roll images; a
		/// ride from 10:00 to 11:00 counts images taken from 09:00 to 12:00.
		/// </summary>
		private static readonly TimeSpan timeWindowPlusMinusAroundRideRecording = TimeSpan.FromHours(1);

		public event PropertyChangedEventHandler PropertyChanged;

		private ObservableCollectionEx<NotificationBase> notificationsList;
		public ObservableCollectionEx<NotificationBase> Notifications
		{
			get => notificationsList;
			set
			{
				// Skips the change events when the same collection is assigned again.
				if (Equals(Notifications, value)) return;
				notificationsList = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewNotificationCount)));
				OnPropertyChanged(nameof(NewNotificationCount));
				OnPropertyChanged(nameof(Notifications));
			}
		}
		public ConnectedVehicleActiveAlert ExistingBumpAlert;
		public int NewNotificationCount
		{
			get
			{
				if (Notifications == null)
				{
					return 0;
				}

				// Counts only items whose status is New; a null list counts as 0.
				return Notifications.Count(notification => notification.NotificationStatus == NotificationStatus.New);
			}
		}

		public NotificationService(
			IXamarinEssentialsService xamarinEssentialsService,
			IThreadInvocationHelper threadHelper,
			INotificationPlatformService notificationPlaformService,
			Func<IPushNotificationHandlerFactory> pushNotificationHandlerFactoryFunc,
			Func<ILocalNotificationHandlerFactory> localNotificationHandlerFactoryFunc,
			IRepository<NotificationBase> notificationRepository,
			NotificationServiceClient notificationServiceClient,
			IAuthenticationService authenticationService,
			IUserDialogs dialogService,
			IFeatureService featureService,
			IGarageService garageService,
			ISynchronizer synchronizer,
			ICameraRollService cameraRollService,
			IRideService rideService,
			IPermissionService permissionService,
			IEventHub eventHub)
		{
			this.xamarinEssentialsService = xamarinEssentialsService;
			this.threadHelper = threadHelper;
			notificationPlatformService = notificationPlaformService;
			pushNotificationHandlerFactory = new Lazy<IPushNotificationHandlerFactory>(pushNotificationHandlerFactoryFunc);
			localNotificationHandlerFactory = new Lazy<ILocalNotificationHandlerFactory>(localNotificationHandlerFactoryFunc);
			this.notificationRepository = notificationRepository;
			this.notificationServiceClient = notificationServiceClient;
			this.dialogService = dialogService;
			this.featureService = featureService;
			this.synchronizer = synchronizer;
			this.cameraRollService = cameraRollService;
			this.rideService = rideService;
			this.permissionService = permissionService;
			this.eventHub = eventHub;
			this.garageService = garageService;
			// The setter raises its change events here, before any handler is attached.
			Notifications = new ObservableCollectionEx<NotificationBase>();
			// Raises a NewNotificationCount change on every add, remove or Set on this collection,
			// since the count is computed on each read.
			Notifications.CollectionChanged += (sender, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewNotificationCount)));

			// After a successful vehicle sync, re-check permissions to catch feature tier updates (e.g. CCS upgrade)
			this.eventHub.SubscribeOnUiThread<IndividualSyncStatusMessage>(async (msg) =>
			{
				// Only completed syncs while signed in are acted on; failures or partial progress
				// are ignored.
				if (msg.IsCompleted && authenticationService.IsUserAuthenticated)
				{
					if (msg.MessageType == SyncStatusMessageType.Succeeded)
					{
						// A finished notification sync filters and redisplays what is stored,
						// while a finished ride-recording sync starts a notification sync.
						if (msg.Model == typeof(NotificationBase))
						{
							await OnNotificationSyncSuccess();
						}
						else if (msg.Model == typeof(RideRecording))
						{
							await SyncNotifications();
						}
					}

					// A fresh model of garage vehicles with VehicleData indicates a live sync is happening
					// Re-check permissions to catch feature tier changes (e.g. CCS upgrade)
					if (msg.Model == typeof(Vehicle)
						&& garageService.GarageMembers.OfType<Vehicle>().Any(v => v.VehicleData != null))
					{
						// Wait a few seconds for the most live data to propagate before rechecking permissions
						await Task.Delay(5000);
						// Runs for any completed Vehicle sync, not only successful ones, once a
						// garage vehicle has VehicleData; overrideDenied false means no prompt
						// appears once the stored preference is set.
						await threadHelper.InvokeOnMainThreadAsync(() => ConfirmAndRequestDevicePermissionAsync(false));
					}
				}
			});

			// Only prompt for notification permissions after the user has entered the app (not on login screen)
			this.eventHub.SubscribeOnUiThread<VehicleDataUpdatedMessage>(async msg =>
			{
				await Task.Yield();
				// Passes false, so this path asks only once and does not override an earlier
				// request.
				await threadHelper.InvokeOnMainThreadAsync(() => ConfirmAndRequestDevicePermissionAsync(false));
			});

			// Sync notifications when the user authenticates (to load existing active alerts)
			this.eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(async msg =>
			{
				if (msg.NewAuthenticationState == AuthenticationState.Authenticated)
				{
					// Loads and filters what is already stored so the list is filled right after
					// sign-in.
					await OnNotificationSyncSuccess();
				}
			});
		}

		public Task<bool> HasDevicePermissionAsync()
			=> notificationPlatformService.HasPermissionAsync();

		/// <summary>
		/// By default the request overrides an earlier denial, unlike the event-driven calls in the
		/// constructor.
		/// </summary>
		public Task RequestDevicePermissionAsync(bool overrideDenied = true)
			=> notificationPlatformService.RequestPermissionAsync(overrideDenied);

		/// <summary>
		/// Only LegacyNewTrackedRideNotification items are processed; the result is true when at
		/// least one was dismissed for having no matching photos.
		/// </summary>
		public async Task<bool> FilterNotifications(IEnumerable<NotificationBase> notifications)
		{
			if (notifications == null)
			{
				return false;
			}

			return await FilterNewTrackedRideNotifications(notifications.OfType<LegacyNewTrackedRideNotification>());
		}

		/// <summary>
		/// The status change is stored first so the refreshed list and the following sync both
		/// include it.
		/// </summary>
		public async Task MarkNotificationAsRead(NotificationBase notification)
		{
			await UpdateNotification(notification, NotificationStatus.Read);
			await SetDisplayNotifications();
			await SyncNotifications();
		}

		/// <summary>
		/// Marks the item Dismissed instead of removing it; passing false lets batch callers skip
		/// the per-item refresh and sync.
		/// </summary>
		public async Task DeleteNotification(NotificationBase notification, bool syncronize = true)
		{
			await UpdateNotification(notification, NotificationStatus.Dismissed);
			if (syncronize)
			{
				await SetDisplayNotifications();
				await SyncNotifications();
			}
		}

		/// <summary>
		/// Dismisses every stored notification without refreshing after each one, then refreshes
		/// and syncs once.
		/// </summary>
		public async Task ClearNotifications()
		{
			if (Notifications == null)
			{
				return;
			}

			// Iterates the repository, not the Notifications collection, so stored items that are
			// not displayed are dismissed too.
			foreach (var notification in await notificationRepository.GetAll(false))
			{
				await DeleteNotification(notification, false);
			}

			await SetDisplayNotifications();
			await SyncNotifications();
		}

		public async Task SyncNotifications()
		{
			// Runs the sync on a background thread; its result is not used.
			await threadHelper.InvokeOnBackgroundThread(async () =>
			{
				return await synchronizer.Synchronize<NotificationBase>(SyncType.CVC);
			});
		}

		/// <summary>
		/// Syncs just this notification, then prefers the local copy and fetches from the service
		/// only when it is not stored; any error is logged and not rethrown.
		/// </summary>
		public async Task HandlePushNotification(Guid guid)
		{
			try
			{
				await synchronizer.Synchronize<NotificationBase>(guid, SyncType.CVC);
				var localSync = await notificationRepository.Get(guid.ToString());
				var latestNotification = localSync ?? await notificationServiceClient.GetModelByNotificationId(guid);

				await OnHandlePushNotification(latestNotification);
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, "Unable to execute push notification handler");
			}
		}

		/// <summary>
		/// Syncs the given notification and then dispatches that same instance, not the stored
		/// copy; errors are logged and not rethrown.
		/// </summary>
		public async Task HandlePushNotification<T>(T notification) where T : NotificationBase
		{
			try
			{
				await synchronizer.Synchronize<NotificationBase>(notification, SyncType.CVC);
				var localSync = await notificationRepository.Get(notification.Guid.ToString());

				await OnHandlePushNotification(notification);
			}
			catch (Exception e)
			{
				this.Log().Error(e, "Unable to execute push notification handler");
			}
		}

		/// <summary>
		/// Does nothing for null data or when the factory returns no handler for the data; errors
		/// are logged.
		/// </summary>
		public async Task HandleLocalNotification(IDictionary<string, string> notificationData)
		{
			try
			{
				if (notificationData == null)
				{
					return;
				}

				var handler = localNotificationHandlerFactory.Value.GetLocalNotificationHandlerFor(notificationData);
				if (handler == null)
				{
					return;
				}

				await handler();
			}
			catch (Exception e)
			{
				this.Log().Error(e, "Unable to execute local notification handler");
			}
		}

		/// <summary>
		/// Order: reentry guard, stored-preference check, current permission check, confirm dialog,
		/// then the platform request.
		/// </summary>
		public async Task ConfirmAndRequestDevicePermissionAsync(bool overrideDenied)
		{
			if (isRequestingNotifPermission)
			{
				return;
			}

			try
			{
				isRequestingNotifPermission = true;

				// On too old of a device, requesting permission can crash the app
				// If we already have permission, just let things play out like normal
				var devicePlatformTooOld = xamarinEssentialsService.DevicePlatform == DevicePlatform.Android && xamarinEssentialsService.MajorPlaformVersion < 13;
				// With no stored value, the default is true on Android below version 13, so such
				// devices are treated as already asked unless overrideDenied is true.
				if (xamarinEssentialsService.PreferencesGet(HasPriorDeviceNotifPermissionRequestInternal, devicePlatformTooOld)
					&& !overrideDenied)
				{
					return; // No need to ask twice if this request path isn't overridden
				}

				if (await HasDevicePermissionAsync())
				{
					return; // Something else requested device notif permission before this request
				}

				var confirmPermissionRequestConfig = new ConfirmConfig
				{
					Title = StringResources.RequestPushNotificationsTitle,
					Message = StringResources.RequestPushNotificationsMessage,
					OkText = StringResources.RequestPushNotificationsOkText,
					CancelText = StringResources.RequestPushNotificationsCancelText,
				};

				// The platform permission request runs only if the user accepts this dialog.
				var userConfirmedRequestPermission = await dialogService.ConfirmAsync(confirmPermissionRequestConfig);

				if (userConfirmedRequestPermission)
				{
					await RequestDevicePermissionAsync(overrideDenied);
				}
			}
			finally
			{
				// Runs on every path past the guard, including when permission was already granted
				// or the user cancelled, so later non-override calls stop at the preference check.
				isRequestingNotifPermission = false;
				xamarinEssentialsService.PreferencesSet(HasPriorDeviceNotifPermissionRequestInternal, true);
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Null notifications and notifications without a handler are ignored; the handler runs on
		/// the main thread.
		/// </summary>
		private async Task OnHandlePushNotification<T>(T notification) where T : NotificationBase
		{
			if (notification == null)
			{
				return;
			}

			var handlerFactory = pushNotificationHandlerFactory.Value;
			var handler = handlerFactory.GetPushNotificationHandlerFor(notification);

			if (handler != null)
			{
				await threadHelper.InvokeOnMainThreadAsync(async () => await handler());
			}
		}

		/// <summary>
		/// For each valid tracked-ride notification with a finished local recording, rewrites its
		/// body from camera-roll permission and photo count, or dismisses it when no photos fall
		/// within the time window.
		/// </summary>
		private async Task<bool> FilterNewTrackedRideNotifications(IEnumerable<LegacyNewTrackedRideNotification> notifications)
		{
			if (notifications == null)
			{
				return false;
			}

			// Keeps only NewTrackedRide items that have a non-blank RideId, since the ride is
			// looked up by that id.
			var notificationsList = notifications
				.Where(arg => arg != null
					&& arg.CampaignType == NotificationCampaignType.NewTrackedRide
					&& !string.IsNullOrWhiteSpace(arg.RideId))
				.ToList();

			var anyNotificationsFilteredOut = false;
			var addedPermissionsNotification = false;

			foreach (var newTrackedRideNotification in notificationsList)
			{
				var rideRecording = await rideService.GetRide(newTrackedRideNotification.RideId);

				// Skip notifications where an existing, local recording can't be found
				if (rideRecording == null)
				{
					// Left unchanged, so such items keep their current body.
					continue;
				}

				// Skip in-progress recordings that haven't ended yet
				// We can double-check with the cloud later
				if (!rideRecording.StopTime.HasValue)
				{
					continue;
				}

				// Without camera roll permission, show a permission prompt instead of the ride text
				var cameraRollPermissions = await permissionService.RequestCameraRollPermissions();
				if (!cameraRollPermissions.IsGranted())
				{
					// If we already have another notification with an upgrade prompt, hide this one
					if (addedPermissionsNotification)
					{
						newTrackedRideNotification.Body = string.Empty;
					}
					else
					{
						newTrackedRideNotification.Body = StringResources.NewTrackedRideNotificationNoPermissionBodyText;
						addedPermissionsNotification = true;
					}

					// Update the notification in the repository to reflect the body change
					// This way, if the user gives the permissions then we can request permission on tap
					await notificationRepository.Update(newTrackedRideNotification, false);
					continue;
				}
				else
				{
					newTrackedRideNotification.Body = string.Format(StringResources.NewTrackedRideNotificationBodyText, rideRecording.Name);

					var imageCountDuringRidePlusMinusTimeWindow = await cameraRollService.GetImageCountAsync(rideRecording.StartTime - timeWindowPlusMinusAroundRideRecording, rideRecording.StopTime.Value + timeWindowPlusMinusAroundRideRecording);

					if (imageCountDuringRidePlusMinusTimeWindow <= 0)
					{
						// No photos within the window means the notification is dismissed, without
						// a refresh or sync here.
						await DeleteNotification(newTrackedRideNotification, false);
						anyNotificationsFilteredOut = true;
						continue;
					}
				}

				// Update the notification in the repository to reflect the body change
				try
				{
					// Use normal update method so this triggers observable collection event to refresh view binding
					await notificationRepository.Update(newTrackedRideNotification, false);
				}
				catch (Exception ex)
				{
					// A failed update is logged and the loop moves on, so one bad item does not
					// stop the rest.
					Console.WriteLine($"Could not update notification in repository; {ex.Message}");
				}
			}

			return anyNotificationsFilteredOut;
		}

		/// <summary>
		/// Re-reads the item from the repository by GuidKey and changes that copy, so the caller's
		/// instance is left as is; missing items are ignored and upsert failures are swallowed.
		/// </summary>
		private async Task UpdateNotification(NotificationBase notification, NotificationStatus status)
		{
			if (notification is null)
			{
				return;
			}

			notification = await notificationRepository.Get(notification.GuidKey, false);
			if (notification != null)
			{
				notification.NotificationStatus = status;
				notification.LastModifiedDate = DateTime.UtcNow;
				try
				{
					await notificationRepository.Upsert(obj => obj.NotificationStatus = status, notification.GuidKey, true, false, true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The filter runs before the display refresh so rewritten or emptied bodies are already
		/// stored when the list is rebuilt.
		/// </summary>
		private async Task OnNotificationSyncSuccess()
		{
			var localNotifications = await notificationRepository.GetAll(false);
			if (localNotifications != null)
			{
				// Filter new trakced ride notifications
				await FilterNotifications(localNotifications);
			}

			// Update the display notifications
			await SetDisplayNotifications();
		}

		/// <summary>
		/// Reloads everything stored and shows only items with a non-blank body; a null result
		/// leaves the current list unchanged.
		/// </summary>
		private async Task SetDisplayNotifications()
		{
			var notifications = await notificationRepository.GetAll(false);
			if (notifications == null)
			{
				return;
			}

			try
			{
				// Set replaces the collection's contents, which fires CollectionChanged and
				// therefore the NewNotificationCount change.
				Notifications.Set(notifications.Where(arg => !string.IsNullOrWhiteSpace(arg.Body)).ToList());
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Failed to update notifications: {ex.Message}");
				return;
			}
		}
	}
}
