/*
 * Backs the notifications page by mirroring the notification service's collection as a list of
 * per-notification view models, newest first. OnLoading builds the list from what the service
 * holds, subscribes to collection changes and syncs; every change then rebuilds the whole list on
 * the UI thread. View models come from a factory keyed by the entity's runtime type name, fall
 * back to the NotificationBase key when resolution throws, and are initialized before display.
 * Replaced lists are disposed item by item, and OnClosing unsubscribes and disposes the current
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using LocalyticsXamarin.Forms;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

using Splat;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class NotificationsPageModel : PageModelBase, IEnableLogger
    {
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly INavigationService navigationService;
        private readonly INotificationService notificationService;
        private readonly ILocalyticsXamarinForms localyticsXamarinForms;
        /// <summary>
        /// Takes a type name and a parameter dictionary; CreateAndInitializeViewModelAsync passes
        /// the entity under the key "entity".
        /// </summary>
        private readonly Func<string, IDictionary<string, object>, NotificationViewModelBase> notificationViewModelFactory;
        private readonly IFeatureService featureService;

        private ICommand refreshCommand;
        private ICommand doneCommand;
        private ICommand clearCommand;
        private ICommand preferencesCommand;

        private ObservableCollection<NotificationViewModelBase> notifications;

        public ObservableCollection<NotificationViewModelBase> Notifications
        {
            get => this.notifications;
            set
            {
                // ObservableCollection keeps reference equality, so only re-assigning the same
                // instance is ignored; a rebuilt list with identical items still raises change
                // notifications.
                if (Equals(this.Notifications, value))
                {
                    return;
                }

                this.notifications = value;

                // HasNotifications is derived from this property, so its change is raised here; it
                // is raised only when a new collection is assigned, not for item changes inside
                // one.
                this.RaisePropertyChanged(nameof(this.HasNotifications));
                this.RaisePropertyChanged();
            }
        }

        public bool HasNotifications => this.Notifications?.Any() == true;

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => this.isRefreshing;
            set
            {
                if (this.isRefreshing == value)
                {
                    return;
                }

                this.isRefreshing = value;

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings get the
        /// same instance on every read.
        /// </summary>
        public ICommand RefreshCommand => this.refreshCommand ?? (this.refreshCommand = new CommandEx(async () => await this.RefreshAsync()));

        public ICommand DoneCommand => this.doneCommand ?? (this.doneCommand = new CommandEx(async () => await this.navigationService.GoBack()));

        /// <summary>
        /// The list is not touched here; it changes only if the service's collection raises
        /// CollectionChanged.
        /// </summary>
        public ICommand ClearCommand => this.clearCommand ?? (this.clearCommand = new CommandEx(async () => await this.notificationService.ClearNotifications()));

        public ICommand PreferencesCommand => this.preferencesCommand ?? (this.preferencesCommand = new CommandEx(async () => await this.navigationService.NavigateTo<NotificationSettingsPageModel>()));

        public bool IsPreferencesVisible => true;
        public NotificationsPageModel(IThreadInvocationHelper uiThreadInvocation,
                                      INavigationService navigationService,
                                      INotificationService notificationService,
                                      ILocalyticsXamarinForms localyticsXamarinForms,
                                      IFeatureService featureService,
                                      Func<string, IDictionary<string, object>, NotificationViewModelBase> notificationViewModelFactory)
        {
            this.uiThreadInvocation = uiThreadInvocation;
            this.navigationService = navigationService;
            this.notificationService = notificationService;
            this.localyticsXamarinForms = localyticsXamarinForms;
            this.notificationViewModelFactory = notificationViewModelFactory;
            this.featureService = featureService;
        }

        /// <summary>
        /// Shows what the service already holds, then syncs. The change handler is attached before
        /// the sync, so the changes the sync makes reach the list.
        /// </summary>
        public override async Task OnLoading(object parameter = null)
        {
            await this.SetNotificationsAsync(this.notificationService.Notifications);

            this.notificationService.Notifications.CollectionChanged += this.NotificationEntities_CollectionChanged;

            await this.notificationService.SyncNotifications();
        }

        public override Task OnClosing()
        {
            // Unsubscribed first, so service changes after closing no longer trigger rebuilds.
            this.notificationService.Notifications.CollectionChanged -= this.NotificationEntities_CollectionChanged;

            // The current view models are disposed, then the property is set to null, which makes
            // HasNotifications false.
            this.ResetNotifications(this.Notifications);
            this.Notifications = default;

            return base.OnClosing();
        }

        private async Task RefreshAsync()
        {
            this.IsRefreshing = true;

            try
            {
                await this.notificationService.SyncNotifications();
            }
            finally
            {
                // Runs in finally, so IsRefreshing is reset and the pull-to-refresh event is
                // tagged even when the sync throws; the exception itself still propagates.
                this.IsRefreshing = false;
                this.localyticsXamarinForms.TagEvent(AnalyticsEventTags.NotificationsPage.PullToRefresh);
            }
        }

        private async Task<IList<NotificationViewModelBase>> CreateNotificationViewModels(IEnumerable<NotificationBase> notificationEntities)
        {
            // A null input becomes an empty sequence, giving an empty result rather than an
            // exception; all view models are created and initialized concurrently.
            var notificationVmTasks = (notificationEntities?.ToList() ?? Enumerable.Empty<NotificationBase>())
                                      .Select(this.CreateAndInitializeViewModelAsync)
                                      .Where(vm => vm != null)
                                      .ToList();

            // Task.WhenAll keeps input order, so the newest-first order from SetNotificationsAsync
            // survives: entities dated 5, 3 and 1 yield view models in that order. Nulls from null
            // entities or a factory returning null are dropped here.
            var notificationVms = (await Task.WhenAll(notificationVmTasks)).Where(vm => vm != null).ToList();

            return notificationVms;
        }

        private void NotificationEntities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The handler may fire off the UI thread and rebuilds the whole list from the service
            // instead of applying the individual change in e; any exception during the rebuild is
            // caught and discarded.
            this.uiThreadInvocation.BeginInvoke(async () =>
            {
                try
                {
                    await this.SetNotificationsAsync(this.notificationService.Notifications);
                }
                catch { }
            });
        }

        private async Task<NotificationViewModelBase> CreateAndInitializeViewModelAsync<T>(T notification)
            where T : NotificationBase
        {
            if (notification == null)
            {
                return null;
            }

            // The runtime type name, not T, selects the view model: T is NotificationBase when
            // called from CreateNotificationViewModels, yet a GenericNotification entity produces
            // the key "GenericNotification".
            var notificationType = notification.GetType().Name;
            var viewModelParameters = new Dictionary<string, object> {{ "entity", notification }};

            NotificationViewModelBase vm;
            try
            {
                vm = this.notificationViewModelFactory(notificationType, viewModelParameters);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Unable to resolve specific view model for notification type {notificationType}");

                // Falls back to the view model registered under "NotificationBase"; if this second
                // resolution also throws, the exception propagates to the caller.
                vm = this.notificationViewModelFactory(typeof(NotificationBase).Name, viewModelParameters);
            }

            if (vm != null)
            {
                // Awaited here, so each view model in the list has finished initializing before
                // the list is assigned.
                await vm.InitializeAsync();
            }

            return vm;
        }

        private async Task SetNotificationsAsync(IEnumerable<NotificationBase> notifications)
        {
            var notificationVms = Enumerable.Empty<NotificationViewModelBase>();

            if (notifications != null)
            {
                // Sorted newest first by CreationDate before creation; a null source leaves an
                // empty collection, not a null Notifications.
                notificationVms =
                    await this.CreateNotificationViewModels(notifications.OrderByDescending(x => x.CreationDate));
            }

            var old = this.Notifications;

            // Assigned before the old view models are disposed, so bindings move to the new list
            // before the old items are disposed.
            this.Notifications = new ObservableCollection<NotificationViewModelBase>(notificationVms);

            this.ResetNotifications(old);
        }

        private void ResetNotifications(IEnumerable<NotificationViewModelBase> oldNotifications)
        {
            if (oldNotifications == null || oldNotifications.Any() == false)
            {
                return;
            }

            foreach (var notificationViewModel in oldNotifications)
            {
                notificationViewModel.Dispose();
            }
        }
    }
}
