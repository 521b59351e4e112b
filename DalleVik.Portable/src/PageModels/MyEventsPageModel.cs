/*
 * Backs a list of the signed-in user's events. The first lazy initialization loads the list. After
 * that it reloads on refresh, and on a sync status message for the Event model, but only once the
 * page has loaded. Login and logout changes clear the list on logout and re-raise the properties
 * that depend on authentication. Network messages update HasConnectivity. Commands create an event
 * after a login check, open or share an event, and tag analytics.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services.Events;

namespace DalleVik.Portable.PageModels
{
    public class MyEventsPageModel : LazyLoadPageModelBase
    {
        private readonly IAuthenticationService authService;
        readonly IEventService eventService;
        readonly IReshareService<Event> eventShareService;
        readonly IEventHub eventHub;
        readonly IUserDialogs dialogService;

        bool showWaitingSpinner;
        /// <summary>
        /// Starts empty rather than null, so IsListEmpty is true before the first load.
        /// </summary>
        ObservableCollection<FavoriteableItem<Event>> events = new ObservableCollection<FavoriteableItem<Event>>();
        string errorMessage;
        /// <summary>
        /// These two commands are cached on first access. Every other command getter returns a new
        /// instance each time.
        /// </summary>
        CommandEx createEventCommand;
        CommandEx eventTappedCommand;
        /// <summary>
        /// Assumed true until the first NetworkChangedMessage arrives.
        /// </summary>
        bool hasConnectivity = true;

        public MyEventsPageModel(IAuthenticationService authService,
                                 IEventService eventService,
                                 IReshareService<Event> eventShareService,
                                 IEventHub eventHub,
                                 IUserDialogs dialogService)
        {
            this.authService = authService;
            this.eventService = eventService;
            this.eventShareService = eventShareService;
            this.eventHub = eventHub;
            this.dialogService = dialogService;

            this.authService.PropertyChanged += (sender, e) =>
            {
                //Deal with Login/Logout
                if (e.PropertyName == nameof(IAuthenticationService.IsUserAuthenticated))
                {
                    HandleAuthenticationChanged();
                }
            };

            // Messages that arrive before the first load are ignored, since OnInitializeAsync
            // loads the list itself. Only sync updates for the Event type cause a reload.
            this.eventHub.SubscribeOnUiThread<IndividualSyncStatusMessage>(async (obj) =>
            {
                if (((ILazyInitializeAsync)this).IsLoaded)
                {
                    if (obj.Model == typeof(Event))
                    {
                        await GetMyEvents();
                    }
                }
            });

            this.eventHub.Subscribe<NetworkChangedMessage>(msg =>
            {
                // The flag mirrors whether the new network access level allows network calls.
                HasConnectivity = msg.NewAccess.CanMakeNetworkCall();
            });
        }

        public ObservableCollection<FavoriteableItem<Event>> Events
        {
            get { return events; }
            set
            {
                if (Equals(Events, value))
                {
                    return;
                }
                events = value;
                // IsListEmpty is derived from Events, so replacing the collection re-raises it.
                RaisePropertyChanged(() => IsListEmpty);
                RaisePropertyChanged(() => Events);
            }
        }

        public bool ShowWaitingSpinner
        {
            get { return showWaitingSpinner; }
            set
            {
                if (showWaitingSpinner == value)
                    return;
                showWaitingSpinner = value;
                RaisePropertyChanged(() => ShowWaitingSpinner);
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal))
                    return;
                errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// True only for a non-null, empty collection. A null Events yields false, because null ==
        /// false is false.
        /// </summary>
        public bool IsListEmpty => Events?.Any() == false;

        public bool IsUserAuthenticated => authService.IsUserAuthenticated;

        public bool HasConnectivity
        {
            get
            {
                return hasConnectivity;
            }
            set
            {
                if (hasConnectivity == value)
                    return;

                hasConnectivity = value;
                RaisePropertyChanged(() => HasConnectivity);
            }
        }

        /// <summary>
        /// Guests see the guest-mode prompt and signed-in users see the empty-list text. The auth
        /// handler re-raises this property on login and logout.
        /// </summary>
        public string EmptyStateOrGuestModeMessage
        {
            get
            {
                if (!authService.IsUserAuthenticated)
                {
                    return StringResources.MyEventsGuestModeMessage;
                }

                return StringResources.MyEventsEmptyStateMessage;
            }
        }

        public CommandEx ShareCommand
        {
            get
            {
                return new CommandEx(async arg =>
                {
                    // Unwraps the Event from the list item before resharing it. The analytics tag
                    // is sent after the reshare completes.
                    var eventModel = (arg as FavoriteableItem<Event>)?.TModelBase;
                    await eventShareService.Reshare(eventModel);
                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityMyEventsPage.TapShare, new System.Collections.Generic.Dictionary<string, string> {{ "shared to", "community|branch" } });
                });
            }
        }

        public CommandEx PageOnAppearing
        {
            get
            {
                return new CommandEx(() =>
                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityNav.NavigateCommunityTab, new System.Collections.Generic.Dictionary<string, string> { { "tab name", "My Events" } }));
            }
        }

        public CommandEx RefreshListCommand
        {
            get
            {
                return new CommandEx(async () => await GetMyEvents());
            }
        }

        public CommandEx CreateEventCommand
        {
            get
            {
                return createEventCommand ?? (createEventCommand = new CommandEx(async () =>
                {
                    // Navigation happens only if EnsureLoggedIn returns true, with the guest
                    // prompt asking the user to log in to create events.
                    if (await authService.EnsureLoggedIn(StringResources.GuestLogInToCreateEvents))
                    {
                        // The navigation is started, the tap is tagged, and then the navigation is
                        // awaited, so the analytics call does not wait for the modal to open.
                        var task = NavigateToModal<CreateEventInfoPageModel>();
                        App.Localytics.TagEvent(AnalyticsEventTags.CommunityMyEventsPage.TapCreate);
                        await task;
                    }
                }));
            }
        }

        public CommandEx EventTappedCommand
        {
            get
            {
                return eventTappedCommand ?? (eventTappedCommand = new CommandEx(async(e) =>
                {
                    // A null argument, or one that is not a FavoriteableItem<Event>, is ignored.
                    // Otherwise the wrapped item itself is passed to the single-event page.
                    if (e != null)
                    {
                        var eventActual = e as FavoriteableItem<Event>;
                        if (eventActual != null)
                        {
                            await NavigateToModal<SingleEventViewPageModel>(eventActual);
                        }
                    }
                }));
            }
        }

        public override Task OnNavigatingBackTo(object parameter)
        {
            var eventNavigationParameter = parameter as EventNavigationParameter;

            if (eventNavigationParameter != null)
            {
                var eventVisibility = eventNavigationParameter.EventVisibility;
            }

            return base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Always reports success, because GetMyEvents catches its own exceptions and shows
        /// ErrorMessage instead.
        /// </summary>
        protected override async Task<bool> OnInitializeAsync()
        {
            await GetMyEvents();
            return true;
        }

        private async Task GetMyEvents()
        {
            // Clears any earlier error first, so a successful reload removes a stale message.
            ErrorMessage = string.Empty;

            try
            {
                // When no user is signed in, nothing is fetched and Events stays as it is.
                if (IsUserAuthenticated)
                {
                    ShowWaitingSpinner = true;

                    var eventResponse = await eventService.GetEvents();
                    // Newest events come first, ordered by CreationDate.
                    eventResponse = eventResponse.OrderByDescending(e => e.CreationDate);

                    if (eventResponse != null)
                    {
                        // Each event is wrapped with IsFavoriteable false, and the collection is
                        // replaced as a whole rather than updated in place.
                        var converted = eventResponse.Select(e => new FavoriteableItem<Event>(e)
                        {
                            IsFavoriteable = false
                        });
                        Events = new ObservableCollection<FavoriteableItem<Event>>(converted);
                        RaisePropertyChanged(() => IsListEmpty);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception maps to one generic message, and the previously shown events are
                // kept.
                ErrorMessage = StringResources.EventErrorMessageUnknownError;
            }
            finally
            {
                // Runs on success, on failure and on the unauthenticated path, so the spinner
                // always ends up hidden.
                ShowWaitingSpinner = false;
            }
        }

        private void HandleAuthenticationChanged()
        {
            if (!authService.IsUserAuthenticated)
            {
                // Clear empties the existing collection without going through the Events setter,
                // so IsListEmpty has to be raised here explicitly.
                Events?.Clear();
                RaisePropertyChanged(() => IsListEmpty);
            }

            RaisePropertyChanged(() => IsUserAuthenticated);
            RaisePropertyChanged(() => EmptyStateOrGuestModeMessage);
        }
    }
}
