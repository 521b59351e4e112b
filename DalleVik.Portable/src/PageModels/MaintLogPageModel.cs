/*
 * Drives a page that lists the maintenance records of the garage's selected vehicle, with the
 * newest service first, and sends the user on to add a record, view one, log in or add a vehicle.
 * Loading starts in the constructor through RefreshCommand, which runs LoadData, then
 * UpdateMaintenanceInformation, then UpdateMaintenanceCollections, then
 * UpdateMaintenanceCollectionsTask. Navigating to the page, or back to it, calls the last of these
 * directly. ShowMaintenanceRecordCommand stores the tapped record in
 * maintenanceServiceRecordInView before it opens the read page. On return, OnAppearing uses that
 * field to delete or reposition the record and then clears it. A shared CancellationTokenSource
 * lets a newer refresh end an older refresh's wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The selected garage member is read from the garage service once, at construction, and every
    /// fetch and edit on this page goes through it.
    /// </summary>
    public class MaintLogPageModel : PageModelBase
    {
        /// <summary>
        /// The currently selected motorcycle
        /// </summary>
        public IGarageable SelectedGarageMember;

        #region Fields
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private List<MaintenanceServiceRecord> updatedRecords;
        private CommandEx backCommand;
        /// <summary>
        /// Starts non-null so HasMaintenanceRecords can call Any() at any time. The constructor's
        /// own assignment is a different instance, so it still raises change notifications for both
        /// properties.
        /// </summary>
        private ObservableCollectionEx<MaintenanceServiceRecord> maintenanceRecords = new ObservableCollectionEx<MaintenanceServiceRecord>();
        private bool isLoading = false;
        /// <summary>
        /// Set only around refilling the list in UpdateMaintenanceCollectionsTask. This is separate
        /// from IsLoading, which covers the whole refresh command.
        /// </summary>
        private bool loadingMaintenanceRecords = false;
        #endregion Fields

        #region Properties
        /// <summary>
        /// All Maintenance records in progress
        /// </summary>
        /// <value>The updated.</value>
        public List<MaintenanceServiceRecord> UpdatedRecords
        {
            get
            {
                return this.updatedRecords;
            }
            set
            {
                // Lists compare by reference here, so assigning a different list with the same
                // contents still raises the change.
                if (Equals(this.updatedRecords, value))
                {
                    return;
                }

                this.updatedRecords = value;
                RaisePropertyChanged(nameof(UpdatedRecords));
            }
        }

        /// <summary>
        /// Refresh Command. Bound to the pull-to-refresh event.
        /// </summary>
        /// <value>The refresh command.</value>
        public CommandEx RefreshCommand
        {
            get
            {
                // Each read of this property builds a new command instance.
                return new CommandEx(async () =>
                {
                    try
                    {
                        // Set before the load so a bound refresh indicator shows. The finally
                        // block below resets it in every case.
                        this.IsLoading = true;
                        await this.LoadData();
                    }
                    catch
                    {
                        // Failures end the command silently, and the finally block still clears
                        // IsLoading.
                        return;
                    }
                    finally
                    {
                        this.IsLoading = false;
                    }
                });
            }
        }

        /// <summary>
        /// Back Navigation
        /// </summary>
        /// <value>The back command.</value>
        public CommandEx BackCommand
        {
            get
            {
                // Created on first read and reused after that.
                return this.backCommand ?? (this.backCommand = new CommandEx(this.OnBackAsync));
            }
        }

        public ObservableCollectionEx<MaintenanceServiceRecord> MaintenanceRecords
        {
            get
            {
                return this.maintenanceRecords;
            }
            set
            {
                if (Equals(this.maintenanceRecords, value))
                {
                    return;
                }

                this.maintenanceRecords = value;
                // HasMaintenanceRecords is computed from the collection, so replacing the
                // collection must announce that property too.
                this.RaisePropertyChanged(nameof(HasMaintenanceRecords));
                this.RaisePropertyChanged(nameof(MaintenanceRecords));
            }
        }

        /// <summary>
        /// Determines whether this instance has maintenance records.
        /// </summary>
        /// <value><c>true</c> if this instance has maintenance records; otherwise, <c>false</c>.</value>
        public bool HasMaintenanceRecords
        {
            get
            {
                // Evaluated on each read. Adding or removing items does not raise a change for
                // this property by itself, which is why UpdateMaintenanceCollectionsTask raises it
                // by hand after refilling.
                return this.MaintenanceRecords.Any();
            }
        }

        /// <summary>
        ///Description message based on region
        /// </summary>
        /// <value>The no records message.</value>
        public string NoRecordsMessage
        {
            get
            {
                // The IND SKU gets its own empty-list text, and every other SKU shares the default
                // message.
                if (AppConfig.AppSku != AppSku.IND)
                {
                    return StringResources.MaintLogNoRecordsMessage;
                }
                else
                {
                    return StringResources.MaintLogNoRecordsMessageIND;
                }
            }
        }

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }
            set
            {
                if (this.isLoading == value)
                    return;

                this.isLoading = value;
                this.RaisePropertyChanged(nameof(this.IsLoading));
            }
        }

        public bool LoadingMaintenanceRecords
        {
            get
            {
                return this.loadingMaintenanceRecords;
            }
            set
            {
                if (this.loadingMaintenanceRecords == value)
                    return;

                this.loadingMaintenanceRecords = value;
                this.RaisePropertyChanged(nameof(this.LoadingMaintenanceRecords));
            }
        }
        /// <summary>
        /// Used by UpdateMaintenanceCollections. Each call cancels and replaces this source, so
        /// only the most recent call keeps a live token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// LoadData clears this after its first run. Its negation is passed to
        /// UpdateMaintenanceInformation as withSync.
        /// </summary>
        private bool isFirstLoad = true;
        #endregion Properties

        public MaintLogPageModel(IThreadInvocationHelper uiThreadInvocation, IGarageService garageService, INavigationService navigationService, IAuthenticationService authenticationService, IEventHub eventHub)
        {
            this.uiThreadInvocation = uiThreadInvocation;
            this.navigationService = navigationService;
            this.garageService = garageService;
            this.AuthenticationService = authenticationService;
            this.eventHub = eventHub;
            this.MaintenanceRecords = new ObservableCollectionEx<MaintenanceServiceRecord>();
            // Must be assigned before the refresh below, because the fetch reads
            // SelectedGarageMember.
            this.SelectedGarageMember = this.garageService.SelectedGarageMember;
            // Starts the first load as soon as the page model is built.
            this.RefreshCommand.Execute(null);
        }

        /// <summary>
        /// Fetches the selected member's records and replaces the displayed list with them. A null
        /// result stays null through the ?. ordering. The displayed list is changed only when the
        /// selected member is a Vehicle. For any other IGarageable the fetched records are dropped
        /// and LoadingMaintenanceRecords is left as it was.
        /// </summary>
        public async Task UpdateMaintenanceCollectionsTask()
        {
            var maintenanceRecordsForVehicleList = await this.garageService.GetMaintenanceRecordsForSelectedVehicle(this.SelectedGarageMember);

            // Descending order puts a record with a later ServiceDate ahead of an earlier one, so
            // the first item is the most recent service.
            maintenanceRecordsForVehicleList = maintenanceRecordsForVehicleList?.OrderByDescending(u => u.ServiceDate).ToList();
            if (this.SelectedGarageMember is Vehicle garageVehicle)
            {
                this.LoadingMaintenanceRecords = true;
                var garageVehicleData = new Vehicle()
                {
                    Vin = garageVehicle.Vin,
                    Guid = garageVehicle.Guid
                };
                var _ = garageVehicle.GuidKey;
                if (garageVehicleData.Guid == this.SelectedGarageMember.Guid)
                {
                    // Clear and AddRange replace the contents in place and keep the same
                    // collection instance bound to the view. Because the instance does not change,
                    // the two notifications below are raised by hand.
                    this.MaintenanceRecords.Clear();
                    this.MaintenanceRecords.AddRange(maintenanceRecordsForVehicleList);
                    this.RaisePropertyChanged(nameof(HasMaintenanceRecords));
                    this.RaisePropertyChanged(nameof(MaintenanceRecords));
                }
                this.LoadingMaintenanceRecords = false;
            }
        }

        /// <summary>
        /// maintenanceServiceRecordInView is non-null only after ShowMaintenanceRecordCommand has
        /// opened a record, so an appearance without that does nothing here.
        /// </summary>
        public override async Task OnAppearing()
        {
            if (this.maintenanceServiceRecordInView != null)
            {
                // Delete the record
                if (this.maintenanceServiceRecordInView.DeletionDate.HasValue)
                {
                    // The record is removed from both the member's own list and the displayed list
                    // before the service delete runs. The delete and the refetch then happen
                    // inside the same main-thread call.
                    await this.uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                    {
                        this.SelectedGarageMember.MaintenanceRecords.Remove(this.maintenanceServiceRecordInView);
                        this.MaintenanceRecords.Remove(this.maintenanceServiceRecordInView);
                        await this.garageService.DeleteMaintenanceRecord(this.maintenanceServiceRecordInView);
                        // Refetches through UpdateMaintenanceCollections, which also ends the wait
                        // of any refresh still in progress.
                        await this.UpdateMaintenanceCollections();

                        // Cleared only after the delete and the refetch finish, inside the
                        // main-thread call.
                        this.maintenanceServiceRecordInView = null;
                    });
                }
                // Update the record
                else
                {
                    // A record without a DeletionDate is repositioned in the displayed list
                    // without a refetch.
                    this.UpdateMaintenanceRecordInList(this.maintenanceServiceRecordInView);
                    this.maintenanceServiceRecordInView = null;
                }
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Refetches directly, outside the cancellation wrapper, before the base navigation
            // logic runs.
            await this.UpdateMaintenanceCollectionsTask();
            await base.OnNavigatingTo(parameter);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            await this.UpdateMaintenanceCollectionsTask();
            await base.OnNavigatingBackTo(parameter);
        }

        #region Commands

        public IAuthenticationService AuthenticationService
        {
            get
            {
                return this.authenticationService;
            }
            set
            {
                if (Equals(this.authenticationService, value))
                {
                    return;
                }

                this.authenticationService = value;
                this.RaisePropertyChanged(nameof(AuthenticationService));
            }
        }

        protected readonly IEventHub eventHub;

        private CommandEx logInCommand;
        public virtual CommandEx LoginCommand
        {
            get
            {
                // Built once and reused. The dismissal message is published only after Login
                // returns, and GoBack(false) is awaited after that.
                return this.logInCommand ?? (this.logInCommand = new CommandEx(async () =>
                {
                    await this.AuthenticationService.Login();
                    this.eventHub.Publish(new LoginFlowDismissedMessage());
                    await this.GoBack(false);
                }));
            }
        }

        private CommandEx addVehicleCommand;
        public CommandEx AddVehicleCommand
        {
            get
            {
                // Logs the tap to analytics first. Signed-in users then get the add-vehicle flow
                // as a modal, while signed-out users are sent through LoginCommand.
                return this.addVehicleCommand ?? (this.addVehicleCommand = new CommandEx(async () =>
                 {
                     App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapAddVehicle);
                     if (this.AuthenticationService.IsUserAuthenticated)
                     {
                         await this.navigationService.NavigateToModal<AddVehicleStartPageModel>(true);
                     }
                     else
                     {
                         this.LoginCommand.Execute(null);
                     }
                 }
                , "Add Vehicle"));
            }
        }

        private CommandEx showVehicleMaintenanceRecordCommand;
        private MaintenanceServiceRecord maintenanceServiceRecordInView;
        private IAuthenticationService authenticationService;

        public CommandEx AddMaintenanceRecordCommand
        {
            get
            {
                // Built fresh on each read. Signed-out users go to login. Signed-in users without
                // a Vehicle selected go to AddVehicleCommand, which checks authentication again.
                // Only a selected Vehicle opens the edit page with new-record arguments.
                return new CommandEx(async () =>
                {
                    if (this.AuthenticationService.IsUserAuthenticated)
                    {
                        if (SelectedGarageMember != null && this.SelectedGarageMember is Vehicle vehicle)
                        {
                            var parameters = new MaintenanceRecordEditPageModelArguments(vehicle);

                            await this.navigationService.NavigateToModal<MaintenanceRecordEditPageModel>(new NavigationParameters
                                {
                                    {"MaintenanceRecordParameters", parameters },
                                    // IsModal must be passed through the navigation parameters because this parameter looks at the modal queue.
                                    // That queue is cleared in the beginning of the navigation to the edit page
                                    {"IsPresentedModally", true }
                                }, true);
                        }
                        else
                        {
                            this.AddVehicleCommand.Execute(null);
                        }
                    }
                    else
                    {
                        this.LoginCommand.Execute(null);
                    }
                }
                , "Add Maintenance Record");
            }
        }

        /// <summary>
        /// Shows the selected maintenance record.
        /// </summary>
        /// <value>The show maintenance record command.</value>
        public CommandEx ShowMaintenanceRecordCommand
        {
            get
            {
                // Cached on first read. The parameter is ignored unless it is a
                // MaintenanceServiceRecord.
                return this.showVehicleMaintenanceRecordCommand ?? (this.showVehicleMaintenanceRecordCommand = new CommandEx(
                    async (record) =>
                {
                    if (record != null)
                    {
                        var serviceRecord = record as MaintenanceServiceRecord;

                        if (serviceRecord != null)
                        {
                            // Must be stored before navigating, because OnAppearing reads it when
                            // this page shows again in order to delete or reposition the record.
                            this.maintenanceServiceRecordInView = serviceRecord;

                            // If the selected member is not a Vehicle, the as cast passes null for
                            // the vehicle.
                            var parameters = new MaintenanceRecordEditPageModelArguments(this.SelectedGarageMember as Vehicle, serviceRecord);

                            await this.navigationService.NavigateTo<MaintenanceRecordReadPageModel>(parameters);
                            // The analytics event is tagged only after the navigation call has
                            // completed.
                            App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenResource, new Dictionary<string, string>
                            {
                                {"Resource Name", "Maintenance Record" }
                            });
                        }
                    }
                }
                , "Show Maintenance Record"));
            }
        }

        #endregion Commands

        #region Utility Methods

        /// <summary>
        /// Updates the record in list.
        /// </summary>
        /// <param name="maintenanceRecord">Maintenance record.</param>
        private void UpdateMaintenanceRecordInList(MaintenanceServiceRecord maintenanceRecord)
        {
            // The record is taken out and inserted again so the collection raises change events
            // for it. A record that is not found is inserted at the top.
            if (this.MaintenanceRecords.Contains(maintenanceRecord))
            {
                var index = this.MaintenanceRecords.IndexOf(maintenanceRecord);
                this.MaintenanceRecords.RemoveAt(index);

                // The index is compared with the count after removal. Example with [A, B, C]:
                // moving B (index 1) leaves [A, C] with count 2, so 1 == 1, the index becomes 0
                // and the result is [B, A, C]. Moving C (index 2) leaves [A, B]; 2 != 1, so C goes
                // back to index 2. An index of 0 is never decremented.
                if (index != 0 && index == this.MaintenanceRecords.Count - 1)
                {
                    index--;
                }

                this.MaintenanceRecords.Insert(index, maintenanceRecord);
            }
            else
            {
                this.MaintenanceRecords.Insert(0, maintenanceRecord);
            }
        }

        private async Task UpdateMaintenanceCollections()
        {
            // Cancelling the previous source fires that earlier call's registration, which
            // completes its pending WhenAny early. The earlier fetch itself keeps running.
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
            cancellationTokenSource = new CancellationTokenSource();

            // Never receives a result. It only becomes canceled when a later call cancels this
            // token.
            var tcs = new TaskCompletionSource<Task>();

            cancellationTokenSource.Token.Register(() =>
            {
                tcs.TrySetCanceled();
            });

            var task = this.UpdateMaintenanceCollectionsTask();
            // Returns when the fetch finishes or a newer call cancels. WhenAny does not rethrow a
            // fault from the fetch, so an exception from UpdateMaintenanceCollectionsTask does not
            // surface through this await.
            await Task.WhenAny(task, tcs.Task);
        }

        /// <summary>
        /// Updates the maintenance information.
        /// </summary>
        /// <returns>The maintenance information.</returns>
        /// <param name="withSync">If set to <c>true</c> sync.</param>
        private async Task UpdateMaintenanceInformation(bool withSync)
        {
            try
            {
                var maintenanceListTask = this.UpdateMaintenanceCollections();

                await Task.WhenAll(maintenanceListTask);
            }
            catch (Exception ex)
            {
                // Failures are logged here and not rethrown.
                this.Log().Error(ex, "Error loading maintenance data in garage.");
            }
        }

        #endregion Utility Methods

        #region Navigation

        /// <summary>
        /// Called when a user taps the back button on the navigation bar
        /// </summary>
        /// <param name="arg">The any required parameter.</param>
        private async Task OnBackAsync(object arg)
        {
            await this.navigationService.GoBack();
        }

        #endregion Navigation

        private async Task LoadData()
        {
            try
            {
                // The first run passes false and later runs pass true.
                await this.UpdateMaintenanceInformation(!this.isFirstLoad);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "MaintLogPageModel - LoadData");
            }
            finally
            {
                if (this.isFirstLoad)
                {
                    this.isFirstLoad = false;
                }

                // IsLoading is cleared here and again in RefreshCommand's finally block. The
                // setter ignores the second, unchanged assignment.
                this.IsLoading = false;
            }
        }
    }
}
