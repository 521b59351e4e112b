/*
 * Backs a page that shows one service alert, either a service bulletin (VehicleNotification) or a
 * maintenance reminder, together with a list of preferred dealers. The navigation parameter
 * decides which alert is shown and, optionally, which garage member it belongs to. Display
 * properties favour the bulletin whenever one is set, and each setter raises notifications for the
 * derived properties it affects. When a maintenance record is completed, the hub message deletes
 * the shown reminder and its matching notification and closes the page. Choosing a dealer
 * publishes selection and drawer messages, switches to the map and pops this modal.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Cells;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Services;
using Sharpnado.Presentation.Forms;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class ServiceAlertPageModel : PageModelBase, Splat.IEnableLogger
    {
        private readonly DealerService dealerService;
        private readonly GarageService garageService;
        private readonly INotificationService notificationService;
        private readonly IEventHub eventHub;
        private readonly MapPageModel mapPageModel;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// Set from the navigation parameter. It is used only by AddMaintenanceRecordCommand, which
        /// requires it to be a Vehicle.
        /// </summary>
        private IGarageable selectedGarageMember;

        public ServiceAlertPageModel(DealerService dealerService,
                                     GarageService garageService,
                                     INotificationService notificationService,
                                     IEventHub eventHub,
                                     MapPageModel mapPageModel,
                                     IThreadInvocationHelper threadHelper)
        {
            this.dealerService = dealerService;
            this.garageService = garageService;
            this.notificationService = notificationService;
            this.eventHub = eventHub;
            this.mapPageModel = mapPageModel;
            this.threadHelper = threadHelper;

            // Messages arrive on the UI thread. Messages without a maintenance record are ignored.
            // Otherwise the page goes back whether or not a reminder was shown, except when
            // deleting the reminder fails.
            this.eventHub.SubscribeOnUiThread<MaintenanceReminderCompleted>(async msg =>
            {
                if (msg.MaintenanceRecord != null)
                {
                    //Remove MR if there was one set
                    if (MaintenanceReminder != null)
                    {
                        // A failed delete is logged and the handler stops, leaving the page open
                        // and the notification untouched.
                        try
                        {
                            await this.garageService.DeleteMaintenanceReminder(MaintenanceReminder);
                        }
                        catch (Exception ex)
                        {
                            this.Log().Warn(ex, "Could not delete maintenance reminder");
                            return;
                        }

                        // Finds the legacy notification by reminder id. If none matches, the page
                        // goes back without deleting or syncing anything.
                        var notification = this.notificationService.Notifications
                                                                   .OfType<LegacyMaintenanceNotification>()
                                                                   .FirstOrDefault(not => not.MaintenanceReminderId == MaintenanceReminder.Id);
                        if (notification != null)
                        {
                            await this.notificationService.DeleteNotification(notification);
                            // Syncing runs only after a notification has actually been deleted.
                            await this.notificationService.SyncNotifications();
                        }
                    }

                    await GoBack(false);
                }
            });

            // Dealers load once, at construction, on a background thread and without being
            // awaited. The collections are replaced on the main thread.
            this.threadHelper.InvokeOnBackgroundThread(async () =>
            {
                //preferred dealers
                var isCurrentLocationSet = await this.dealerService.IsCurrentLocationSet(false);
                // With a current location set, the dealer service is given the default value for
                // its position argument. Otherwise the map camera's center is used as the search
                // point.
                if (isCurrentLocationSet)
                {
                    var dealers = await this.dealerService.GetPreferredDealers(default);
                    await Device.InvokeOnMainThreadAsync(() => { PreferredDealers = new ObservableCollection<Dealer>(dealers); });
                }
                else
                {
                    // Reading the camera is marshalled to the main thread, like the collection
                    // updates around it.
                    var center = await Device.InvokeOnMainThreadAsync(() => this.mapPageModel.Mapbox.CurrentCamera.Center);
                    var dealers = await this.dealerService.GetPreferredDealers(center);
                    await Device.InvokeOnMainThreadAsync(() => { PreferredDealers = new ObservableCollection<Dealer>(dealers); });
                }

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // Wraps each dealer in a cell view model wired to ShowDealerCommand. It reads
                    // PreferredDealers after that collection was replaced above, so both
                    // collections hold the same dealers.
                    PreferredDealerViewModels = new ObservableCollection<DealerCellViewModel>(PreferredDealers.Select(d => new DealerCellViewModel()
                    {
                        Dealer = d,
                        ShowInfoCommand = ShowDealerCommand
                    }));
                });
            }).Forget();
        }

        /// <summary>
        /// Every display property below checks this first, so a set bulletin wins over any
        /// reminder.
        /// </summary>
        public bool IsServiceBulletin => ServiceBulletin != null;

        private ObservableCollection<Dealer> preferredDealers = new ObservableCollection<Dealer>();
        public ObservableCollection<Dealer> PreferredDealers
        {
            get => this.preferredDealers;
            private set
            {
                // ObservableCollection compares by reference, so each newly built collection
                // raises a notification.
                if (!object.Equals(PreferredDealers, value))
                {
                    this.preferredDealers = value;
                    RaisePropertyChanged();
                }
            }
        }

        private ObservableCollection<DealerCellViewModel> preferredDealerViewModels = new ObservableCollection<DealerCellViewModel>();
        public ObservableCollection<DealerCellViewModel> PreferredDealerViewModels
        {
            get => this.preferredDealerViewModels;
            private set
            {
                if (!object.Equals(PreferredDealerViewModels, value))
                {
                    this.preferredDealerViewModels = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string ServiceAlertDescription
        {
            get
            {
                if (IsServiceBulletin)
                {
                    return ServiceBulletin.Description;
                }
                else if (MaintenanceReminder != null)
                {
                    return MaintenanceReminder.Description;
                }

                // Empty when neither a bulletin nor a reminder is set.
                return string.Empty;
            }
        }

        public Color ServiceAlertIconColor
        {
            get
            {
                if (IsServiceBulletin)
                {
                    return ServiceBulletin.Color;
                }
                // Reminders and the empty state both use black; only bulletins carry their own
                // color.
                return Color.Black;
            }
        }

        public string ServiceAlertIconString
        {
            get
            {
                if (IsServiceBulletin)
                {
                    return ServiceBulletin.InformationIconColorableImage;
                }
                // Reminders use this embedded resource image instead of the bulletin's colorable
                // icon.
                return "DalleVik.Portable.Resources.MaintenanceRecordIconOther.png";
            }
        }

        public string ServiceAlertPostedDate
        {
            get
            {
                if (IsServiceBulletin)
                {
                    // DateTime.MinValue marks an unset posting date. It produces an empty string
                    // instead of a year-1 date.
                    if (ServiceBulletin.PostedDate != DateTime.MinValue)
                    {
                        var formattedDate = ServiceBulletin.PostedDate.ToAbbreviatedMonthDayYear();
                        return $"{StringResources.ServiceAlertsPostedOn} {formattedDate}";
                    }
                }
                else if (MaintenanceReminder != null)
                {
                    // A reminder's creation date is nullable; a null date produces an empty
                    // string.
                    if (MaintenanceReminder.CreationDate != null)
                    {
                        var formattedDate = MaintenanceReminder.CreationDate.Value.ToAbbreviatedMonthDayYear();
                        return $"{StringResources.ServiceAlertsPostedOn} {formattedDate}";
                    }
                }

                return string.Empty;
            }
        }

        public string ServiceAlertTitle
        {
            get
            {
                if (IsServiceBulletin)
                {
                    if (ServiceBulletin != null)
                    {
                        return ServiceBulletin.Title;
                    }
                    return string.Empty;
                }
                else if (MaintenanceReminder != null)
                {
                    return MaintenanceReminder.Title;
                }

                return string.Empty;
            }
        }

        public Color ServiceAlertTitleColor
        {
            get
            {
                if (IsServiceBulletin)
                {
                    return ServiceBulletin.Color;
                }
                return Color.Black;
            }
        }

        public string ServiceBulletionExipration
        {
            get
            {
                if (IsServiceBulletin)
                {
                    // An unset expiration (DateTime.MinValue) shows the plain coverage text
                    // instead of an expiry date. Reminders get an empty string.
                    if (ServiceBulletin.ExpirationDate != DateTime.MinValue)
                    {
                        return $"{StringResources.ServiceAlertsCoverageExpires} {ServiceBulletin.ExpirationDate.ToShortDateFormat()}";
                    }
                    else
                    {
                        return StringResources.ServiceAlertsCoverage;
                    }
                }

                return string.Empty;
            }
        }

        private VehicleNotification serviceBulletin;
        public VehicleNotification ServiceBulletin
        {
            get => serviceBulletin;
            set
            {
                if (!object.Equals(serviceBulletin, value))
                {
                    serviceBulletin = value;

                    // These derived properties have no backing fields, so each one is re-announced
                    // to keep bindings from showing stale values.
                    RaisePropertyChanged(nameof(IsServiceBulletin));
                    RaisePropertyChanged(nameof(ServiceAlertDescription));
                    RaisePropertyChanged(nameof(ServiceAlertIconColor));
                    RaisePropertyChanged(nameof(ServiceAlertIconString));
                    RaisePropertyChanged(nameof(ServiceAlertPostedDate));
                    RaisePropertyChanged(nameof(ServiceAlertTitle));
                    RaisePropertyChanged(nameof(ServiceAlertTitleColor));
                    RaisePropertyChanged(nameof(ServiceBulletionExipration));
                    RaisePropertyChanged();
                }
            }
        }

        public string Title => StringResources.ServiceAlertPageTitle;

        private MaintenanceReminder maintenanceReminder;
        public MaintenanceReminder MaintenanceReminder
        {
            get => maintenanceReminder;
            set
            {
                if (!object.Equals(maintenanceReminder, value))
                {
                    maintenanceReminder = value;
                    // Only the properties that read the reminder are re-announced. Icon, title
                    // color and expiration depend on the bulletin alone.
                    RaisePropertyChanged(nameof(ServiceAlertDescription));
                    RaisePropertyChanged(nameof(ServiceAlertPostedDate));
                    RaisePropertyChanged(nameof(ServiceAlertTitle));
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing unless the navigation parameter set a Vehicle as the garage member. That
        /// vehicle is passed to the edit page, which opens modally.
        /// </summary>
        public CommandEx AddMaintenanceRecordCommand => new CommandEx(async () =>
        {
            if (this.selectedGarageMember is Vehicle vehicle)
            {
                var args = new MaintenanceRecordEditPageModelArguments(vehicle);
                await this.NavigateToModal<MaintenanceRecordEditPageModel>(args, true);
            }
        }, "Add Maintenance Record");

        /// <summary>
        /// Acts only on Dealer arguments. The selection message is published before the drawer
        /// message and the switch to the map, and this modal is popped last.
        /// </summary>
        public CommandEx ShowDealerCommand => new CommandEx(async (arg) =>
        {
            if (arg is Dealer d)
            {
                var msg = new EntitySelectedMessage(d, d.Id, true);
                this.eventHub.Publish(msg);
                this.eventHub.Publish(new ShowMapDrawerMessage(typeof(DealerDrawerViewModel), d, false));
                PageNavigationHelper.NavigateToMap(this.eventHub);
                await PopModal();
            }
        });

        /// <summary>
        /// Both navigation entry points share ProcessNavigationParameter, so the alert is set
        /// whichever one the navigation service calls.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            await this.ProcessNavigationParameter(parameter);
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            await this.ProcessNavigationParameter(navEventArgs?.Parameter);
        }

        /// <summary>
        /// Example: new object[] { vehicle, reminder } sets the garage member to vehicle and shows
        /// the reminder, while a bare reminder uses the garage service's current selection. An
        /// array needs at least two items, and its first must be IGarageable or the cast throws.
        /// Other target types change nothing shown, and setting one alert kind does not clear the
        /// other.
        /// </summary>
        private Task ProcessNavigationParameter(object parameter)
        {
            if (parameter != null)
            {
                object target;
                if (parameter is object[] parameters)
                {
                    this.selectedGarageMember = (IGarageable)parameters[0];
                    target = parameters[1];
                }
                else
                {
                    target = parameter;
                    this.selectedGarageMember = this.garageService.SelectedGarageMember;
                }

                if (target is MaintenanceReminder maintenanceReminder)
                {
                    MaintenanceReminder = maintenanceReminder;
                }
                else if (target is VehicleNotification serviceBulletin)
                {
                    ServiceBulletin = serviceBulletin;
                }
            }

            return Task.CompletedTask;
        }
    }
}
