/*
 * Lets the user draw a polygon geofence on a satellite map and saves it. When the page is
 * navigated to, it starts from a new Geofence or from one passed in GeofenceSelectionArguments,
 * and hands that geofence to the drawing plugin as its only drawable object. It then builds a
 * MapViewModel over the style, drawing and user-location plugins and subscribes to network-change
 * messages; OnClosing ends that subscription. Point add and remove events from the drawing plugin
 * refresh the Save and Clear enablement flags. On a successful save the drawn points are stored on
 * the geofence and persisted, a snapshot message is published and the modal closes, optionally
 * opening the edit page.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Services;
using DalleVik.Portable.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class GeofenceSelectionPageModel : PageModelBase
    {
		private readonly IGeofenceService geofenceService;
		private CommandEx saveCommand;
		private CommandEx clearCommand;
		private CommandEx backCommand;
		/// <summary>
		/// The geofence being edited: OnNavigatedTo replaces it, and SaveGeofence gives it the
		/// drawn points when a save succeeds.
		/// </summary>
		private Geofence geofence;
		private GeofenceDrawingPlugin drawingMapPlugin;
		private MapStylePlugin mapStylePlugin;
		private UserLocationMapPlugin userLocationMapPlugin;
		private IUserDialogs userDialogs;
		private INetworkConnectivityService networkConnectivityService;
		private IEventHub eventHub;
		private IThreadInvocationHelper threadHelper;
		/// <summary>
		/// Set from the navigation arguments; when true, SaveCommand opens EditGeofencePageModel
		/// with the saved geofence after this modal closes.
		/// </summary>
		private bool shouldShowEditPageWhenDone;
		/// <summary>
		/// Subscription token from OnNavigatedTo; OnClosing unsubscribes with it and then nulls it,
		/// so a later close skips the unsubscribe.
		/// </summary>
		private object networkChangedMessageToken;

		public GeofenceSelectionPageModel(GeofenceDrawingPlugin drawingMapPlugin, MapStylePlugin mapStylePlugin, UserLocationMapPlugin userLocationMapPlugin, IUserDialogs userDialogs, INetworkConnectivityService networkConnectivityService, IEventHub eventHub, IGeofenceService geofenceService, IThreadInvocationHelper threadHelper)
        {
			this.drawingMapPlugin = drawingMapPlugin;
			this.userLocationMapPlugin = userLocationMapPlugin;
			this.networkConnectivityService = networkConnectivityService;
			this.eventHub = eventHub;
			this.threadHelper = threadHelper;

			// ShouldAllowSave and ShouldAllowClear are computed properties that raise no
			// notifications of their own, so each point change has to announce them.
			this.drawingMapPlugin.OnPositionAdded += (source, e) =>
			{
				NotifyButtonStatusChanged();
			};

			this.drawingMapPlugin.OnPositionRemoved += (source, e) =>
			{
				NotifyButtonStatusChanged();
			};

			this.mapStylePlugin = mapStylePlugin;
			this.mapStylePlugin.ShowSatelliteMap = true;
			this.userDialogs = userDialogs;
			this.geofenceService = geofenceService;
		}

		/// <summary>
		/// True only once the active drawing has three or more points, the least a polygon needs;
		/// with two points it stays false. SaveGeofence applies the same minimum.
		/// </summary>
		public bool ShouldAllowSave
		{
			get
			{
				if (this.drawingMapPlugin.ActiveDrawingObject == null)
				{
					return false;
				}

				return this.drawingMapPlugin.ActiveDrawingObject.Points.Count() >= 3;
			}
		}

		/// <summary>
		/// True as soon as the active drawing holds at least one point.
		/// </summary>
		public bool ShouldAllowClear
		{
			get
			{
				if (this.drawingMapPlugin.ActiveDrawingObject == null)
				{
					return false;
				}

				return this.drawingMapPlugin.ActiveDrawingObject.Points.Any();
			}
		}

		private bool activeAlertBannerIsVisible;
		public bool ActiveAlertBannerIsVisible
		{
			get
			{
				return this.activeAlertBannerIsVisible;
			}

			set
			{
				if (this.activeAlertBannerIsVisible == value)
				{
					return;
				}
				this.activeAlertBannerIsVisible = value;
				RaisePropertyChanged();
			}
		}

		private double activeAlertBannerViewHeight;
		public double ActiveAlertBannerViewHeight
		{
			get
			{
				return this.activeAlertBannerViewHeight;
			}

			set
			{
				if (this.activeAlertBannerViewHeight == value)
				{
					return;
				}
				this.activeAlertBannerViewHeight = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Vertical offset for the compass, which MoveTopItemsIfNeeded sets to the banner height or
		/// to zero.
		/// </summary>
		private double compassY;
		public double CompassY
		{
			get
			{
				return this.compassY;
			}

			set
			{
				if (this.compassY == value)
				{
					return;
				}

				this.compassY = value;
				RaisePropertyChanged();
			}
		}

		private MapViewModel mapViewModel;
		public MapViewModel MapViewModel
		{
			get { return this.mapViewModel; }
			set
			{
				if (Equals(this.mapViewModel, value)) { return; }
				this.mapViewModel = value;
				RaisePropertyChanged();
			}
		}

		public CommandEx SaveCommand
		{
			get
			{
				// Created on first access and cached, so bindings always get the same command
				// instance.
				return this.saveCommand ?? (this.saveCommand = new CommandEx(async () =>
				{
					// Cleanup runs on the drawing plugin before SaveGeofence reads the active
					// drawing object.
					this.drawingMapPlugin.Cleanup();
					var geofence = this.drawingMapPlugin.ActiveDrawingObject;
					var saved = await this.SaveGeofence();
					// On a failed save the modal stays open so the user can keep editing.
					if (saved)
					{
						this.eventHub.Publish(new GenerateSnapshotMessage());
						// The modal is popped first, so the edit page opens only after this page
						// has closed.
						await this.PopModal();
						if (this.shouldShowEditPageWhenDone)
						{
							await this.NavigateToModal<EditGeofencePageModel>(this.geofence);
						}
					}
				}));
			}
		}

		public CommandEx BackCommand
		{
			get
			{
				return this.backCommand ?? (this.backCommand = new CommandEx(async () =>
				{
					this.drawingMapPlugin.Cleanup();
					await this.PopModal();
				}));
			}
		}

		public CommandEx ClearCommand
		{
			get
			{
				return this.clearCommand ?? (this.clearCommand = new CommandEx(() =>
				{
					// Save and Clear state is refreshed straight after clearing, whatever events
					// the plugin raises.
					this.drawingMapPlugin.ClearDrawnPoints();
					this.NotifyButtonStatusChanged();
				}));
			}
		}

		/// <summary>
		/// Returns an empty string when the geofence may be saved and a display message otherwise;
		/// a null geofence or null points give the same self-crossing message. Callers test the
		/// result with IsNullOrWhiteSpace.
		/// </summary>
		public static string CanSave(Geofence g)
		{
			if (g == null || g.Points == null)
			{
				return GlobalAlert.GeofenceCannotCrossItself.GetDisplayValue();
			}

			var polygon = new Polygon(g.Points);
			if (polygon.TouchesItself())
			{
				return GlobalAlert.GeofenceCannotCrossItself.GetDisplayValue();
			}

			return string.Empty;
		}

		public async Task<bool> SaveGeofence()
		{
			var drawnGeofence = this.drawingMapPlugin.ActiveDrawingObject;
			// Fewer than three points fails quietly, with no toast.
			if (drawnGeofence.Points.Count() < 3)
			{
				return false;
			}

			var errorResult = CanSave(drawnGeofence);

			if (string.IsNullOrWhiteSpace(errorResult))
			{
				// The drawn shape is closed before its points are assigned, so the point count
				// tagged below is taken after Close.
				drawnGeofence.Close();
				// The edited geofence takes the drawn points and is marked to show on the map
				// before the service persists it.
				this.geofence.Points = drawnGeofence.Points;
				this.geofence.ShouldShowOnMap = true;
				await this.geofenceService.SaveGeofence(this.geofence);

				var dictionary = new Dictionary<string, string>();
				// The point count is formatted with the invariant culture, so the analytics value
				// does not depend on the device locale.
				dictionary.Add("Point Count", drawnGeofence.Points.Count().ToString(System.Globalization.CultureInfo.InvariantCulture));
				App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SavedGeofencePoints, dictionary);
			}
			else
			{
				// A polygon that touches itself shows the message from CanSave as a toast and
				// reports failure.
				this.userDialogs.Toast(errorResult);
				return false;
			}

			return true;
		}

		public override Task OnClosing()
		{
			if (this.networkChangedMessageToken != null)
			{
				this.eventHub.Unsubscribe<NetworkChangedMessage>(this.networkChangedMessageToken);
				this.networkChangedMessageToken = null;
			}

			return base.OnClosing();
		}

		protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			// Starts from a fresh Geofence, which is replaced only when the parameter is
			// GeofenceSelectionArguments carrying a non-null Geofence; shouldShowEditPageWhenDone
			// is set only in that branch.
			this.geofence = new Geofence();
			if (navEventArgs.Parameter != null && navEventArgs.Parameter is GeofenceSelectionArguments)
			{
				var geofenceArgs = navEventArgs.Parameter as GeofenceSelectionArguments;
				this.shouldShowEditPageWhenDone = geofenceArgs.ShouldShowEditPageWhenDone;
				if (geofenceArgs?.Geofence != null)
				{
					this.geofence = geofenceArgs?.Geofence;
				}
			}

			this.drawingMapPlugin.SetDrawableObjects(new List<Geofence>() { this.geofence });

			// The third constructor argument is passed as true; rotation, tilt, double-tap and
			// quick zoom are turned off, while touch-move events are received.
			this.MapViewModel = new MapViewModel(this.threadHelper, new MapPlugin[] { this.mapStylePlugin, this.drawingMapPlugin, this.userLocationMapPlugin }, true)
			{
				RotationEnabled = false,
				TiltEnabled = false,
				DoubleTapEnabled = false,
				QuickZoomEnabled = false,
				RecieveMapTouchesMovedEvents = true
			};

			// Every network change recomputes the compass position.
			this.networkChangedMessageToken = this.eventHub.Subscribe<NetworkChangedMessage>(msg =>
			{
				this.MoveTopItemsIfNeeded(msg);
			});

			return base.OnNavigatedTo(navEventArgs);
		}

		private void NotifyButtonStatusChanged()
		{
			RaisePropertyChanged(nameof(ShouldAllowClear));
			RaisePropertyChanged(nameof(ShouldAllowSave));
		}

		private void MoveTopItemsIfNeeded(DalleVik.Portable.NetworkChangedMessage msg)
		{
			// Only the banner state decides the offset, not the message: a visible banner 40 high
			// gives CompassY 40, and a hidden one gives 0.
			CompassY = this.ActiveAlertBannerIsVisible ? this.ActiveAlertBannerViewHeight : 0;
		}
	}
}
