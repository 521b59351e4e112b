/*
 * Backs a map-page top drawer that shows one displayed object (Model), which may have come from an
 * external share (Share). The Model and Share setters raise change notifications for every flag
 * derived from them, such as shareable, read-only and more-menu visibility, so bound views re-read
 * those flags. Its commands close or step back through the drawer by publishing hub messages, save
 * shared content, push the model to a connected vehicle, and offer posting to the community or
 * sharing externally. Subclasses adjust behaviour through the virtual hooks near the end. Every
 * analytics call goes through TagMapDrawerEvent, which adds the model's runtime type name.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Polly.Caching;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using Xamarin.Forms;
using Splat;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;

#endregion

namespace DalleVik.Portable.PageModels
{
	/// <summary>
	/// Drawer view model base.
	/// </summary>
	public class TopDrawerViewModel : DrawerViewModelBase, IEnableLogger
	{
		#region Protected Variables

		protected readonly IExternalShareService shareService;
		protected readonly IEventHub eventHub;
		protected readonly ITopDrawerNavigationService topDrawerNavigationService;
		protected readonly IAuthenticationService authenticationService;
		protected readonly IFeatureService featureService;
		protected readonly INavigationService navigationService;
		protected readonly IConfigurationService configurationService;
		/// <summary>
		/// Only the constructor that takes a vehicle display service sets this field, so it is null
		/// otherwise, and SyncToBikeCommand then does nothing.
		/// </summary>
		protected readonly IVehicleDisplayService vehicleDisplayService;
		protected readonly IThreadInvocationHelper threadHelper;

		#endregion

		#region Private Variables

		private bool isDrawerVisible;
		private CommandEx closeDrawerCommand;
		private CommandEx showOnMapCommand;
		private CommandEx saveExternalContentCommand;
		private CommandEx navigateBackCommand;
		private bool isClosing;
		private Share share;
		private object model;
		private string todaysHours;
		private ICommand showMoreMenuCommand;
		private bool isSyncableToVehicle;
		private bool hasSyncedToVehicle;
		private bool showingDetailsView;
		private bool showWeeklyHours;
		private UserProfileDetail profile;
		/// <summary>
		/// Assigned only through the DialogService property, so that assignment also raises change
		/// notifications for ShareCommand.
		/// </summary>
		private IUserDialogs dialogService;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this DrawerView is visible.
		/// </summary>
		/// <value><c>true</c> if this instance is drawer visible; otherwise, <c>false</c>.</value>
		protected bool IsDrawerVisible
		{
			get
			{
				return isDrawerVisible;
			}
			// The private setter means the value changes only inside this class, through
			// ToggleModelVisibility. The equality check suppresses notifications when the value is
			// unchanged.
			private set
			{
				if (isDrawerVisible == value)
					return;
				
				isDrawerVisible = value;
				RaisePropertyChanged(nameof(IsDrawerVisible));
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="DalleVik.Portable.PageModels.TopDrawerViewModel"/> class.
		/// </summary>
		public TopDrawerViewModel(IAuthenticationService authenticationService, IUserDialogs dialogService,
		                          IConfigurationService configurationService, IExternalShareService shareService,
		                          IEventHub eventHub, ITopDrawerNavigationService topDrawerNavigationService,
		                          IFeatureService featureService, INavigationService navigationService, IThreadInvocationHelper threadHelper)
		{
			this.authenticationService = authenticationService;
			// Goes through the property setter rather than the field, so notifications for
			// ShareCommand and DialogService are raised during construction.
			DialogService = dialogService;
			this.configurationService = configurationService;
			this.shareService = shareService;
			this.eventHub = eventHub;
			this.topDrawerNavigationService = topDrawerNavigationService;
			this.featureService = featureService;
			this.navigationService = navigationService;
			this.threadHelper = threadHelper;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DalleVik.Portable.PageModels.TopDrawerViewModel"/> class.
		/// </summary>
		/// <param name="vehicleDisplayService"></param>
		public TopDrawerViewModel(IVehicleDisplayService vehicleDisplayService, IAuthenticationService authenticationService, IUserDialogs dialogService,
		                          IConfigurationService configurationService, IExternalShareService shareService, IEventHub eventHub,
		                          ITopDrawerNavigationService topDrawerNavigationService, IFeatureService featureService, INavigationService navigationService, IThreadInvocationHelper threadHelper)
			: this(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
		{
			this.vehicleDisplayService = vehicleDisplayService;
		}

		/// <summary>
		/// Gets the close command.
		/// </summary>
		/// <value>The close command.</value>
		public CommandEx CloseDrawerCommand
		{
			get
			{
				// Created lazily and cached, so each access returns the same command instance for
				// the lifetime of the view model.
				return closeDrawerCommand ?? (closeDrawerCommand = new CommandEx(() =>
				{
					// DoneCommand runs first, and only when it is non-null. The three hub messages
					// are then published in this order.
					DoneCommand?.Execute(null);
					eventHub.Publish(new NavigateToMapItemDetailMessage(new NoTopDrawerViewModel(), false));
					eventHub.Publish(new HideExternalContentMessage());
					eventHub.Publish(new DoneWithDrawerMessage());
				}));
			}
		}

        /// <summary>
        /// Gets the navigate back command.
        /// </summary>
        /// <value>The navigate back command.</value>
        public virtual CommandEx NavigateBackCommand
        {
			get
			{
				// Only publishes a message. Whether a previous drawer exists is exposed separately
				// through CanGoBack.
				return navigateBackCommand ?? (navigateBackCommand = new CommandEx(() =>
				{
					eventHub.Publish(new NavigateTopDrawerBackMessage());
				}));
			}
		}

		/// <summary>
		/// Gets and sets a value indicating whether this <see cref="DalleVik.Portable.PageModels.TopDrawerViewModel"/> is
		/// currently being closed.
		/// </summary>
		/// <value><c>true</c> if is closing; otherwise, <c>false</c>.</value>
		public bool IsClosing
		{
			get { return isClosing; }
			set
			{
				if (isClosing == value)
				{
					return;
				}

				isClosing = value;
				RaisePropertyChanged(nameof(IsClosing));
			}
		}

		/// <summary>
		/// Gets and sets the <see cref="DalleVik.Portable.Models.Share"/> object.
		/// This will only be set for external shares.
		/// </summary>
		/// <value>The share or null.</value>
		public Share Share
		{
			get
			{
				return share;
			}
			protected set
			{
				// Setting the same reference or an equal share returns early, so no notifications
				// fire.
				if (Equals(share, value))
					return;

				share = value;
				// Each of these properties is computed from Share, directly or through
				// IsModelReadOnly, so each needs its own notification.
				RaisePropertyChanged(nameof(IsExternallySharedContent));
				RaisePropertyChanged(nameof(IsShareable));
				RaisePropertyChanged(nameof(IsReadOnly));
				RaisePropertyChanged(nameof(ShowMoreMenu));
				RaisePropertyChanged(nameof(Share));
			}
		}

		/// <summary>
		/// Gets and sets the model that is currently being displayed.
		/// </summary>
		public object Model
		{
			get
			{
				return model;
			}
			protected set
			{
				if (Equals(model, value))
					return;

				// The commands are raised alongside the flags because ShareCommand and
				// ToggleDetailsCommand are rebuilt on every get, so bound controls pick up fresh
				// instances.
				model = value;
				RaisePropertyChanged(nameof(IsShareable));
				RaisePropertyChanged(nameof(ToggleDetailsCommand));
				RaisePropertyChanged(nameof(ShareCommand));
				RaisePropertyChanged(nameof(ShowOnMap));
				RaisePropertyChanged(nameof(IsHidable));
				RaisePropertyChanged(nameof(IsSaveable));
				RaisePropertyChanged(nameof(IsReadOnly));
				RaisePropertyChanged(nameof(ShowMoreMenu));
				RaisePropertyChanged(nameof(Model));
			}
		}

		public virtual string TodaysHours
		{
			get { return todaysHours; }
			set
			{
				// An ordinal comparison means that only an exact string match counts as unchanged.
				if (string.Equals(todaysHours, value, StringComparison.Ordinal))
					return;

				todaysHours = value;
				// IsOpenToday and TodaysStatus are both derived from this value, so they are
				// notified before TodaysHours itself.
				RaisePropertyChanged(nameof(IsOpenToday));
				RaisePropertyChanged(nameof(TodaysStatus));
				RaisePropertyChanged(nameof(TodaysHours));
			}
		}

		/// <summary>
		/// A null value counts as closed. For example, when TodaysHours is null, IsOpenToday is
		/// false and TodaysStatus returns the closed-today text. Only a non-null value that differs
		/// from the closed marker text counts as open.
		/// </summary>
		public bool IsOpenToday => TodaysHours != null && !TodaysHours.Equals(StringResources.TopDrawerClosedText);

		public string TodaysStatus => IsOpenToday ? StringResources.TopDrawerOpenTodayText : StringResources.TopDrawerClosedTodayText;

		public bool ShowOnMap => ShouldShowModelOnMap();

		public bool IsHidable => ShouldShowHideOption();

		public bool IsShareable => IsModelShareable();

		public bool IsExternallySharedContent => Share != null;

		public bool IsSaveable => IsModelSaveable();

		public bool IsReadOnly => IsModelReadOnly();

		/// <summary>
		/// By default this shows the more menu unless the content is read-only, which for the base
		/// class means it came from an external share.
		/// </summary>
		public virtual bool ShowMoreMenu => !IsModelReadOnly();
		
		public bool CanGoBack => topDrawerNavigationService.CanGoBack;

		public ICommand ShowMoreMenuCommand
		{
			get { return showMoreMenuCommand; }
			set
			{
				if (Equals(showMoreMenuCommand, value))
					return;

				showMoreMenuCommand = value;
				RaisePropertyChanged(nameof(ShowMoreMenuCommand));
			}
		}

		public bool IsSyncableToVehicle
		{
			get { return isSyncableToVehicle; }
			set
			{
				if (isSyncableToVehicle == value)
					return;

				isSyncableToVehicle = value;
				RaisePropertyChanged(nameof(IsSyncableToVehicle));
			}
		}

		public bool HasSyncedToVehicle
		{
			get { return hasSyncedToVehicle; }
			set
			{
				if (hasSyncedToVehicle == value)
					return;

				hasSyncedToVehicle = value;
				RaisePropertyChanged(nameof(HasSyncedToVehicle));
			}
		}

		public bool ShowingDetailsView
		{
			get { return showingDetailsView; }
			set
			{
				if (showingDetailsView == value)
					return;

				showingDetailsView = value;
				RaisePropertyChanged(nameof(ToggleDetailsCommand));
				RaisePropertyChanged(nameof(ShowingDetailsView));
			}
		}

		/// <summary>
		/// A new command is built on every get. When the details view is about to open
		/// (ShowingDetailsView is false before the toggle), a details-tap event is tagged: the
		/// community-map tag for ActivityItemDrawerViewModel and the map-page tag for any other
		/// type. Closing the details view tags nothing.
		/// </summary>
		public CommandEx ToggleDetailsCommand => new CommandEx(() => {
							if (!ShowingDetailsView)
							{
								if (this is ActivityItemDrawerViewModel)
									TagMapDrawerEvent(AnalyticsEventTags.CommunityMapDrawer.TapDetails);
								else
									TagMapDrawerEvent(AnalyticsEventTags.MapPage.TapMapDrawerDetails);
							}
							ShowingDetailsView = !ShowingDetailsView;
						});
		
		public bool ShowWeeklyHours
		{
			get { return showWeeklyHours; }
			set
			{
				if (showWeeklyHours == value)
					return;

				showWeeklyHours = value;
				RaisePropertyChanged(nameof(ToggleHoursCommand));
				RaisePropertyChanged(nameof(ShowWeeklyHours));
			}
		}


		/// <summary>
		/// Like ToggleDetailsCommand, this builds a fresh command on each access. The
		/// ShowWeeklyHours setter re-raises this property.
		/// </summary>
		public CommandEx ToggleHoursCommand => new CommandEx(() => { ShowWeeklyHours = !ShowWeeklyHours; });

		/// <summary>
		/// Gets the command to toggle the model's visibility on the map.
		/// </summary>
		public CommandEx ShowOnMapCommand
		{
			get
			{
				// Cached like the close command. It awaits the virtual ToggleModelVisibility, so
				// an override can replace the default behaviour of flipping IsDrawerVisible.
				return showOnMapCommand ?? (showOnMapCommand = new CommandEx(async () => await ToggleModelVisibility()));
			}
		}

		#region DialogFunctions

		/// <summary>
		/// Confirm is handed a callback and this method returns without waiting for the user. The
		/// chosen task runs later, inside OnAction. On cancel, alternativeTask runs only when one
		/// was supplied, and otherwise cancelling does nothing.
		/// </summary>
		protected void ConfirmAction(string okText, string cancelText, string title, string message,
		                             Func<Task> confirmedTask, Func<Task> alternativeTask = null)
		{
			ConfirmConfig config = new ConfirmConfig
			{
				OkText = okText,
				CancelText = cancelText,
				Title = title,
				Message = message,
				OnAction = async confirmed =>
				{
					if (confirmed)
						await confirmedTask();
					else if (alternativeTask != null)
						await alternativeTask();
				}
			};

			DialogService.Confirm(config);
		}

		#endregion

		/// <summary>
		/// Gets the save external content command.
		/// </summary>
		/// <value>The save external content command.</value>
		public CommandEx SaveExternalContentCommand
		{
			get
			{
				return saveExternalContentCommand ?? (saveExternalContentCommand = new CommandEx(async () =>
				{
					// The login check comes first. If it fails, nothing is tagged and no loading
					// indicator is shown.
					if (!await authenticationService.EnsureLoggedIn(StringResources.LoginToSaveContentText))
						return;
					
					try
					{
						App.Localytics.TagEvent(AnalyticsEventTags.MapPage.SaveExternalSharedContent);
						DialogService.ShowLoading(StringResources.SavingText);
						// Share must be non-null here. The saved copies returned by the service
						// are passed to the sync hook only after the drawer has been closed.
						var savedContent = await shareService.SaveExternalShareModels(Share.Guid, Share.Items);
						CloseDrawerCommand.Execute(null);
						await SyncSavedExternalContent(savedContent);
					}
					catch (ItemGoneException)
					{
						await DialogService.AlertAsync(StringResources.ContentUnavailableBodyText,
						                               StringResources.ContentUnavailableTitleText,
						                               StringResources.OkString);
						return;
					}
					catch (Exception ex)
					{
						await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToSaveText);
						// Every other failure shows the retry alert, but only non-network
						// exceptions are written to the log.
						if (!ex.IsNetworkException())
							this.Log().Error(ex, "Could not save shared content.");
					}
					finally
					{
						DialogService.HideLoading();
					}
				}));
			}
		}

		public CommandEx SyncToBikeCommand
		{
			get
			{
				// The command is rebuilt on each get and ignores its parameter.
				return new CommandEx(async item =>
				{
					if (vehicleDisplayService == null)
						return;

					if (vehicleDisplayService.IsConnected)
					{
						// The routing disclaimer is shown at most once per persisted flag. After
						// the first confirmation the flag is set to true, so later syncs skip it.
						// The body text is chosen by app SKU.
						var hasBeenShownRoutingDisclaimer = await configurationService.GetPersistedProperty<bool>("HasBeenShownRoutingDisclaimer");
						if (!hasBeenShownRoutingDisclaimer.Value)
						{
							await DialogService.ConfirmAsync(AppConfig.AppSku == AppSku.IND ? StringResources.RoutingWarningBodyIND : StringResources.RoutingWarningBodySLG,
							      StringResources.RoutingWarningTitle, StringResources.OkButtonText);
							hasBeenShownRoutingDisclaimer.Value = true;
						}

						// Nothing is pushed and no message is shown when the service reports a
						// duplicate name for the model.
						if (!await vehicleDisplayService.DetermineIfDuplicateName(Model as ModelBase))
						{
							var success = false;
							if (Model != null)
                            {
								var eventDict = new Dictionary<string, string>() { { "Value", Model.GetType().ToString() }, { "VIN", vehicleDisplayService.DisplayVin } };
								App.Localytics.TagEvent(AnalyticsEventTags.MapPage.SendToVehicle, eventDict);
                            }
							// These are exact type comparisons, so a subclass of PlannedRide,
							// Waypoint or RideRecording matches no branch. In that case success
							// stays false and the sync-failed dialog appears.
							if (Model.GetType() == typeof(PlannedRide))
								success = await vehicleDisplayService.PushItemToVehicle((PlannedRide)Model);
							else if (Model.GetType() == typeof(Waypoint))
								success = await vehicleDisplayService.PushItemToVehicle((Waypoint)Model);
							else if (Model.GetType() == typeof(RideRecording))
								success = await vehicleDisplayService.PushItemToVehicle((RideRecording)Model);

							if (!success)
								await DialogService.ConfirmAsync(StringResources.RidesPageSyncFailedBikeConnected,
								                                 StringResources.RidesPageSyncFailed, StringResources.OkButtonText);
						}

					}
					else if (AppConfig.AppSku == AppSku.IND)
					{
						await DialogService.ConfirmAsync(StringResources.RidesPageSyncFailedBikeNotConnected,
						                                 StringResources.RidesPageUnableToSync, StringResources.OkButtonText);
					}
					else if (AppConfig.AppSku == AppSku.SLG)
                    {
						await DialogService.ConfirmAsync(StringResources.RidesPageSyncFailedSlingshotNotConnected,
						                                 StringResources.RidesPageUnableToSync, StringResources.OkButtonText);
					}
					else
					{
						await DialogService.ConfirmAsync(StringResources.RidesPageSyncFailedVehicleNotConnected,
						                                 StringResources.RidesPageUnableToSync, StringResources.OkButtonText);
					}
				});
			}
		}

		/// <summary>
		/// Gets the command to open the share options.
		/// </summary>
		/// <value>The share command.</value>
		public virtual CommandEx ShareCommand {
			get {
				// Each option in the action sheet tags which item was chosen before running its
				// action. Cancel only tags.
				return new CommandEx(() => {
					TagMapDrawerEvent(AnalyticsEventTags.MapPage.Share);

					ActionSheetConfig config = new ActionSheetConfig();
					config.Add(StringResources.PostToCommunity, async () =>
					{
						AnalyticsTagMoreMenuItemChosen("post to community");
						await PostToCommunity();
					});
					config.Add(StringResources.DrawerShareThreeDots, async () =>
					{
						AnalyticsTagMoreMenuItemChosen("Share Externally");
						await ShareExternally();
                    });
					config.Add(StringResources.ActionSheetCancel, () =>
					{
						AnalyticsTagMoreMenuItemChosen("cancel");
					});

					DialogService.ActionSheet(config);
				});
			}
		}

		protected UserProfileDetail Profile
		{
			get
			{
				return profile;
			}
			// Equality short-circuits the notification. LoadProfile is the only code here that
			// assigns the profile.
			set
			{
				if (Equals(profile, value))
					return;

				profile = value;
				RaisePropertyChanged(nameof(Profile));
			}
		}

		protected IUserDialogs DialogService
		{
			get
			{
				return dialogService;
			}
			private set
			{
				if (Equals(dialogService, value))
					return;

				dialogService = value;
				// ShareCommand opens its action sheet through DialogService, so replacing the
				// dialog service notifies bindings to re-read the command.
				RaisePropertyChanged(nameof(ShareCommand));
				RaisePropertyChanged(nameof(DialogService));
			}
		}

		/// <summary>
		/// Syncs the saved content with the drawer's system. If we need a "Refresh" or similar, this
		/// is the function to override.
		/// </summary>
		/// <returns>The save external content task.</returns>
		/// <param name="shareItemCopies">Shared Objects.</param>
		public virtual Task SyncSavedExternalContent(IEnumerable<ShareItemCopy> shareItemCopies)
		{
			// The base implementation does nothing. SaveExternalContentCommand awaits this hook
			// after closing the drawer, so subclasses override it to absorb the saved copies.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Called when the <see cref="CommandEx"/> ShowOnMap is executed.
		/// </summary>
		/// <returns>The toggle task.</returns>
		protected virtual Task ToggleModelVisibility()
		{
			// The base toggle only flips IsDrawerVisible, which raises its own notification when
			// the value actually changes.
			IsDrawerVisible = !IsDrawerVisible;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Gets a value indicating whether this instance should show the Model on map toggle.
		/// </summary>
		/// <value><c>true</c> if this instance should show the Model on map toggle; otherwise, <c>false</c>.</value>
		protected virtual bool ShouldShowModelOnMap()
		{
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether this instance should show the Model hide option.
		/// </summary>
		/// <value><c>true</c> if this instance should show the hide option; otherwise, <c>false</c>.</value>
		protected virtual bool ShouldShowHideOption()
		{
			return false;
		}

		/// <summary>
		/// Gets a value indicating whether our model is considered readonly.
		/// </summary>
		/// <value><c>true</c> if is readonly; otherwise, <c>false</c>.</value>
		protected virtual bool IsModelReadOnly()
		{
			// By default read-only means exactly that the content came from an external share, so
			// a locally owned model is editable.
			return IsExternallySharedContent;
		}

		/// <summary>
		/// Processes the shared content arguments.
		/// </summary>
		/// <param name="arguments">Arguments.</param>
		protected void ProcessSharedContentArguments(SharedContentDrawerArguments arguments)
		{
			// A null argument leaves Share and Model untouched.
			if (arguments == null)
				return;

			// Share is assigned before Model, so when the Model setter raises IsReadOnly and
			// ShowMoreMenu they already reflect the new share.
			Share = arguments.Share;
			Model = arguments.Model;

			var rr = Model as RideRecording;
			if (rr != null)
			{
				// Returning here skips the geofence check. Only one of the two supported types
				// gets its map flag set, and any other model type is left as is.
				rr.ShouldShowOnMap = true;
				return;
			}

			var g = Model as Geofence;
			if (g != null)
			{
				g.ShouldShowOnMap = true;
			}

		}

		/// <summary>
		/// Tags an event based on our Model data type.
		/// </summary>
		/// <param name="tag">Tag.</param>
		/// <param name="attributeKey">Attribute key.</param>
		/// <param name="attributeValue">Attribute value.</param>
		protected void TagMapDrawerEvent(string tag, string attributeKey, string attributeValue)
		{
			// For example, a call with ("item chosen", "edit") produces {"item chosen": "edit",
			// "plannedRideVersion": "1|2"}. The private overload then adds "content type" when
			// Model is set.
			var dict = new Dictionary<string, string> {
				{ attributeKey, attributeValue }
			};
			if (attributeValue == "edit")
				dict.Add("plannedRideVersion", "1|2");

			TagMapDrawerEvent(tag, dict);
		}

		protected void TagMapDrawerEvent(string tag)
		{
			// This passes a null attribute map. The private overload creates a map only when there
			// is a model type to record.
			TagMapDrawerEvent(tag, null);
		}

		/// <summary>
		/// Subscribes to messages for the tab.
		/// </summary>
		protected virtual void SubscribeToMessages()
		{
		}

		/// <summary>
		/// Unsubscribes from messages for the tab.
		/// </summary>
		protected virtual void UnsubscribeFromMessages()
		{ }
		

		protected virtual bool IsModelShareable()
		{
			// The model must implement IShareableModel and must not have arrived through an
			// external share, so shared content cannot be reshared from here.
			return Model is IShareableModel && !IsExternallySharedContent;
		}

		protected virtual bool IsModelSaveable()
		{
			return true;
		}

		protected void LoadProfile()
		{
			// An already loaded profile is kept. IsReadOnly is raised in either case, so bindings
			// re-evaluate it after each call.
			if (Profile == null)
				Profile = authenticationService.CurrentAuthenticatedUserProfile;
			RaisePropertyChanged(nameof(IsReadOnly));
		}

		protected async Task PostToCommunity()
		{
			// The drawer is closed only after the modal navigation task completes. The arguments
			// pass the current Model together with a true flag.
			await navigationService.NavigateToModal<CommunityPreviewPostPageModel>(new CommunityPreviewPostPageModelArguments(Model, true), true);
			CloseDrawerCommand.Execute(null);
		}

		protected async Task ShareExternally()
		{
			// When the model cannot be shared, the method returns without showing anything or
			// tagging an event.
			var shareable = Model as IShareableModel;
			if (shareable != null)
			{
				try
				{
					TagMapDrawerEvent(AnalyticsEventTags.MapPage.CreateSharedContent);
					DialogService.ShowLoading(StringResources.CreatingShareText);
					await shareService.Create(shareable);
				}
				catch (Exception ex)
				{
					// The loading indicator is hidden before the alert is awaited, and the finally
					// block hides it again.
					DialogService.HideLoading();
					await DialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.RidesListPageModelUnableToShare);
					LogError(ex);
				}
				finally
				{
					DialogService.HideLoading();
				}
			}
		}

		#region Events
		void LogError(Exception ex)
		{
			// Network failures and content missing on the server are not logged. Other exceptions
			// are.
			if (!ex.IsNetworkException() && !ex.ContentDoesNotExistOnServer())
				this.Log().Error(ex, "Failed to create share");
		}

		protected void AnalyticsTagMoreMenuItemChosen(string itemChosenName)
		{
			// The attribute key is "item chosen", so a value of "edit" would also attach the
			// plannedRideVersion attribute through the overload.
			TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", itemChosenName);
		}
		#endregion

		void TagMapDrawerEvent(string tag, Dictionary<string, string> attributes)
		{
			// When Model is null, attributes may still be null and are sent as given. When Model
			// is set, a missing map is created so that "content type" can hold the runtime type
			// name. That key must not already be in the map, or Add throws.
			if (Model != null)
			{
				if (attributes == null)
					attributes = new Dictionary<string, string>();
				attributes.Add("content type", Model.GetType().ToString());
			}
			App.Localytics.TagEvent(tag, attributes);
		}
	}
}
