/*
 * Keeps local stores and remote service clients in step for many model types. The constructor
 * files each repository and its service client under their model type and SyncType. Every sync
 * path looks up both sources, fetches models, pairs them by Guid and lets SynchronizerHelpers pick
 * a store or delete action. Children and extended data are handled before that action runs.
 * Whole-type runs are tracked per type in syncTaskForType, so a second caller awaits the running
 * task instead of starting another. Each step returns a SyncReport, and the caller merges and
 * finishes these reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Polly;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Policies;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Services.Equipments;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Services.V2;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Storage.V2;
using DalleVik.Portable.Synchronizer2.ExtendedDataResolvers;
using Splat;
using IPlannedRideRepository = DalleVik.Portable.Storage.V2.IPlannedRideRepository;
using IPlannedRideServiceClient = DalleVik.Portable.Services.V2.IPlannedRideServiceClient;

namespace DalleVik.Portable.Synchronizer2
{
    public class Synchronizer : ISynchronizer, IEnableLogger
    {
        private readonly IConfigurationService configService;
        private readonly IAuthStateService authStateService;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// Cached handle to the generic InternalSynchronizeTypeAsync, filled lazily by
        /// InternalSynchronizeTypeReflectAsync on first use. It is protected and not readonly, so a
        /// subclass can set it before that first use.
        /// </summary>
        protected MethodInfo internalSynchronizeTypeAsyncMethodInfo;
        /// <summary>
        /// Supplies the named dynamic async policies that wrap whole-type runs and individual
        /// source reads and writes.
        /// </summary>
        private readonly IReadOnlyDynamicPolicyRegistry policyRegistry;

        /// <summary>
        /// Holds at most one in-flight task per model type. An entry is added when a type run
        /// starts and removed by a continuation when it ends. It is a ConcurrentDictionary, so that
        /// removal can run on another thread while lookups continue.
        /// </summary>
        private readonly IDictionary<Type, Task> syncTaskForType = new ConcurrentDictionary<Type, Task>();

        /// <summary>
        /// Two-level map from model type to SyncType to source. Values are kept as object and cast
        /// back to ISynchronizableSource&lt;T&gt; in GetSource. The first source registered for a
        /// type and SyncType stays and later ones are ignored. Its keys are the set of types that
        /// the parameterless Synchronize walks.
        /// </summary>
        private IDictionary<Type, IDictionary<SyncType, object>> sourcesByType = new Dictionary<Type, IDictionary<SyncType, object>>();

        /// <summary>
        /// Resolvers are matched by generic interface in GetExtendedDataResolver, and the first
        /// match in this list wins, so the order in which they are supplied matters.
        /// </summary>
        private List<ISynchronizableWithExtendedDataResolver> extendedDataResolvers = new List<ISynchronizableWithExtendedDataResolver>();

        public Synchronizer(
            IReadOnlyDynamicPolicyRegistry policyRegistry,
            IEnumerable<ISynchronizableWithExtendedDataResolver> extendedDataResolvers,

            IConfigurationService configService,
            IAuthStateService authStateService,
            IRideRecordingRepository rideRecordingRepo,
            IRideServiceClient rideServiceClient,
            IPlannedRideRepository plannedRideRepository,
            IPlannedRideServiceClient plannedRideServiceClient,
            ISynchronizableSource<DalleVik.Portable.Models.Geofence> geofenceRepository,
            IGeofenceServiceClient geofenceServiceClient,
            ISynchronizableSource<DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase> notificationRepository,
            INotificationServiceClient notificationServiceClient,
            ImageRepository imageRepository,
            IImageServiceClient imageServiceClient,
            ShareRepository shareRepository,
            IShareServiceClient shareServiceClient,
            ICollectionRepository collectionRepository,
            ICollectionServiceClient collectionServiceClient,
            IEventRepository eventRepository,
            IEventServiceClient eventServiceClient,
            IEventHub eventHub,
            IVehicleServiceClient vehicleServiceClient,
            ISynchronizableSource<DalleVik.Portable.Models.Vehicle> vehicleRepository,
            IMaintenanceRecordServiceClient maintenanceRecordServiceClient,
            MaintenanceRecordRepository maintenanceRecordRepository,
            IMaintenanceReminderServiceClient maintenanceReminderServiceClient,
            MaintenanceReminderRepository maintenanceReminderRepository,
            IWaypointServiceClient waypointServiceClient,
            WaypointRepository waypointRepository,

            IGroupRideDeviceServiceClient groupRideDeviceServiceClient,
            IGroupRideDeviceRepository groupRideDeviceRepository,
            IGroupRideDeviceProfileServiceClient groupRideDeviceProfileServiceClient,
            IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository,
            IGroupSummaryServiceClient groupSummaryServiceClient,
            IGroupSummaryRepository groupSummaryRepository,

            IEquipmentServiceClient equipmentServiceClient,
            EquipmentRepository equipmentRepository,
            ICheckInContactServiceClient checkInContactServiceClient,

            IThreadInvocationHelper threadHelper)
        {
            this.policyRegistry = policyRegistry;

            this.configService = configService;
            this.authStateService = authStateService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            // The constructor's IEnumerable argument binds to the IEnumerable overload. A null
            // enumerable would make AddRange throw before any source is registered.
            RegisterExtendedDataResolvers(extendedDataResolvers);

            // Each call infers one T from both arguments and files the repository and the client
            // under that type. A null argument is skipped by RegisterSource, which leaves that
            // side missing so GetSource fails for it later.
            RegisterSources(vehicleRepository, vehicleServiceClient);
            RegisterSources(rideRecordingRepo, rideServiceClient);
            RegisterSources(plannedRideRepository, plannedRideServiceClient);
            RegisterSources(notificationRepository, notificationServiceClient);

            RegisterSources(groupRideDeviceRepository, groupRideDeviceServiceClient);
            RegisterSources(groupRideDeviceProfileRepository, groupRideDeviceProfileServiceClient);
            RegisterSources(groupSummaryRepository, groupSummaryServiceClient);

            RegisterSources(geofenceRepository, geofenceServiceClient);
            RegisterSources(imageRepository, imageServiceClient);
            RegisterSources(shareRepository, shareServiceClient);
            RegisterSources(collectionRepository, collectionServiceClient);
            RegisterSources(eventRepository, eventServiceClient);

            RegisterSources(maintenanceRecordRepository, maintenanceRecordServiceClient);
            RegisterSources(maintenanceReminderRepository, maintenanceReminderServiceClient);
            RegisterSources(waypointRepository, waypointServiceClient);
            RegisterSources(equipmentRepository, equipmentServiceClient);
        }

        /// <summary>
        /// Runs a type sync for every registered model type at once and collects all outcomes into
        /// one report. It publishes SyncCompletedMessage only after every type has finished.
        /// </summary>
        public async Task<SyncReport> Synchronize(SyncType syncType = SyncType.CVC,
            bool syncSummaryDataOnly = false)
        {
            var report = new SyncReport();

            // An unauthenticated caller gets an empty, unfinished report, and no completion
            // message is published.
            var isAuthenticated = await IsAuthenticated();
            if (!isAuthenticated)
            {
                return report;
            }

            var synchronizeAllTasks = new List<Task>();

            foreach (var type in sourcesByType.Keys)
            {
                // When a run for this type is already registered, no new run starts; the existing
                // task is still awaited below. Its results go into the report of the caller that
                // started it, not into this one.
                if (!IsSynching(type))
                {
                    // The type-level policy wraps a hop to a background thread. The inner try
                    // records anything that escapes SwallowExceptionWithLogging as a type failure,
                    // so one bad type does not fault WhenAll.
                    var syncTask = SynchronizeTypeWithPolicy(async () =>
                    {
                        await threadHelper.InvokeOnBackgroundThread(async () =>
                        {
                            try
                            {
                                // Reflection is needed here because the model type is only known
                                // as a runtime Type taken from the registered keys.
                                await InternalSynchronizeTypeReflectAsync(type, syncType, syncSummaryDataOnly)
                                    .WithSyncReporting(report,
                                        (runningReport, resultReport) => runningReport += resultReport)
                                    .SwallowExceptionWithLogging("Synchronize Exception:", this);
                            }
                            catch (Exception e)
                            {
                                OnSynchronizeTypeFailed(report, e, type);
                            }
                        });
                    });
                    // The task is registered before the continuation is attached, so
                    // GetSynchingTask below can find it even if the run finishes quickly.
                    SetSynchingTask(type, syncTask);
                    // Removal passes this exact task instance. A task registered later for the
                    // same type is therefore not removed by this continuation.
                    syncTask.ContinueWith(_ => RemoveSynchingTask(type, syncTask));
                }

                // If the continuation has already removed the entry, this returns
                // Task.CompletedTask, which is correct because that run has finished.
                var task = GetSynchingTask(type);
                synchronizeAllTasks.Add(task);
            }

            await Task.WhenAll(synchronizeAllTasks);

            report.Finish(this);
            eventHub.Publish(new SyncCompletedMessage());
            return report;
        }

        /// <summary>
        /// Same flow as the parameterless overload, but for one compile-time type, so no reflection
        /// is needed. InternalSynchronizeTypeAsync publishes the per-type Started and Succeeded or
        /// Failed messages; this method publishes no SyncCompletedMessage.
        /// </summary>
        public async Task<SyncReport> Synchronize<T>(SyncType syncType = SyncType.CVC,
            bool syncSummaryDataOnly = false)
            where T : ModelBase, ISynchronizable
        {
            var modelType = typeof(T);
            var report = new SyncReport();

            var isAuthenticated = await IsAuthenticated();
            if (!isAuthenticated)
            {
                return report;
            }

            if (!IsSynching(modelType))
            {
                var syncTask = SynchronizeTypeWithPolicy(async () =>
                {
                    await threadHelper.InvokeOnBackgroundThread(async () =>
                    {
                        try
                        {
                            await InternalSynchronizeTypeAsync<T>(syncType, syncSummaryDataOnly)
                                .WithSyncReporting(report,
                                    (runningReport, resultReport) => runningReport += resultReport)
                                .SwallowExceptionWithLogging("Synchronize Exception:", this);
                        }
                        catch (Exception e)
                        {
                            OnSynchronizeTypeFailed(report, e, modelType);
                        }
                    });
                });
                SetSynchingTask(modelType, syncTask);
                syncTask.ContinueWith(_ => RemoveSynchingTask(modelType, syncTask));
            }

            // Awaits either the task started above or one started earlier by another caller.
            await GetSynchingTask(modelType);

            report.Finish(this);

            return report;
        }

        /// <summary>
        /// Individual syncs bypass syncTaskForType, so two calls for the same id can run at the
        /// same time.
        /// </summary>
        public async Task<SyncReport> Synchronize<T>(Guid id, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false)
            where T : ModelBase, ISynchronizable
        {
            var isAuthenticated = await IsAuthenticated();
            if (!isAuthenticated)
            {
                return new SyncReport();
            }

            var report = await InternalSynchronizeModelByIdAsync<T>(id, syncType, syncSummaryDataOnly);
            report.Finish(this);
            PublishIndividualSyncStatusMessage<T>(report);
            return report;
        }

        /// <summary>
        /// The model is first written to the local source, then reconciled against the remote one
        /// by its Guid.
        /// </summary>
        public async Task<SyncReport> Synchronize<T>(T model, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false)
            where T : ModelBase, ISynchronizable
        {
            var isAuthenticated = await IsAuthenticated();
            if (!isAuthenticated)
            {
                return new SyncReport();
            }

            var report = await InternalSynchronizeModelAsync<T>(model, syncType, syncSummaryDataOnly);
            report.Finish(this);
            PublishIndividualSyncStatusMessage<T>(report);
            return report;
        }

        public async Task<SyncReport> Synchronize<T>(IEnumerable<Guid> ids, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false)
            where T : ModelBase, ISynchronizable
        {
            var report = new SyncReport();

            var isAuthenticated = await IsAuthenticated();
            if (!isAuthenticated)
            {
                return report;
            }

            // Each id runs concurrently and has its exceptions swallowed on its own, so one
            // failing id does not stop the others. An empty list yields an empty report that is
            // finished and published as is.
            var synchronizationTasks = ids
                .Select(id => InternalSynchronizeModelByIdAsync<T>(id, syncType, syncSummaryDataOnly)
                     .WithSyncReporting(report, (runningReport, resultReport) => runningReport += resultReport)
                     .SwallowExceptionWithLogging("Synchronize Exception:", this))
                .ToList();

            await Task.WhenAll(synchronizationTasks);

            report.Finish(this);
            PublishIndividualSyncStatusMessage<T>(report);
            return report;
        }

        public async Task<SyncReport> Synchronize<T>(IEnumerable<T> models, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false)
            where T : ModelBase, ISynchronizable
        {
            var report = new SyncReport();

            var isAuthenticated = await IsAuthenticated();
            if (!isAuthenticated)
            {
                return report;
            }

            // Same pattern as the id overload, except each model is stored locally before it is
            // compared with the remote copy.
            var synchronizationTasks = models
                .Select(model => InternalSynchronizeModelAsync(model, syncType, syncSummaryDataOnly)
                    .WithSyncReporting(report, (runningReport, resultReport) => runningReport += resultReport)
                    .SwallowExceptionWithLogging("Synchronize Exception:", this))
                .ToList();

            await Task.WhenAll(synchronizationTasks);

            report.Finish(this);
            PublishIndividualSyncStatusMessage<T>(report);
            return report;
        }

        /// <summary>
        /// Reads the per-type watermark, keyed by the type's full name. It returns null when the
        /// configuration or its dictionary is missing, when the key is absent, or when the read
        /// throws. The result is computed synchronously and wrapped in a completed task.
        /// </summary>
        public Task<DateTime?> GetLastSynchronized<T>() where T : ModelBase, ISynchronizable
        {
            DateTime? lastSyncDate = null;

            try
            {
                var typeName = typeof(T).FullName;
                var config = configService.CurrentConfiguration;
                if (config == null)
                {
                    this.Log().Error(new NullReferenceException("config is null"), "Error loading config for GetLastSynchronized.");
                }

                if (config != null &&
                    config.LastSynchronizedIndividual != null &&
                    config.LastSynchronizedIndividual.ContainsKey(typeName))
                {
                    lastSyncDate = config.LastSynchronizedIndividual[typeName];
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to get last synchronized data of '{typeof(T)}'.");
            }

            return Task.FromResult(lastSyncDate);
        }

        /// <summary>
        /// No message is sent when Failures is null. Otherwise a single failure among, say, ten
        /// models is enough to publish Failed; only an empty list publishes Succeeded.
        /// </summary>
        private void PublishIndividualSyncStatusMessage<T>(SyncReport report)
            where T : ISynchronizable
        {
            if (report?.Failures == null)
            {
                return;
            }

            var messageType = report.Failures.Any() ? SyncStatusMessageType.Failed : SyncStatusMessageType.Succeeded;
            eventHub.Publish(new IndividualSyncStatusMessage(messageType, typeof(T)));
        }

        private bool IsSynching(Type type)
        {
            return syncTaskForType.ContainsKey(type);
        }

        private void SetSynchingTask(Type type, Task syncTask)
        {
            syncTaskForType[type] = syncTask;
        }

        /// <summary>
        /// The key-value overload of ICollection.Remove deletes the entry only when both the type
        /// and the stored task match.
        /// </summary>
        private void RemoveSynchingTask(Type type, Task syncTask)
        {
            ((ICollection<KeyValuePair<Type, Task>>)syncTaskForType).Remove(new KeyValuePair<Type, Task>(type, syncTask));
        }

        private Task GetSynchingTask(Type type)
        {
            if (syncTaskForType.TryGetValue(type, out var synchingTask))
            {
                return synchingTask;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A null auth state is treated the same as a signed-out one.
        /// </summary>
        private async Task<bool> IsAuthenticated()
        {
            var authState = await authStateService.Get();

            return authState != null && authState.CurrentState() == AuthenticationState.Authenticated;
        }

        /// <summary>
        /// Stores the given model locally, then calls InternalSynchronizeModelByIdAsync so the
        /// by-id path reads it back from the local source. The sync type is validated only on that
        /// second step. For example, with SyncType.Local the model is still stored locally, then
        /// the by-id step logs an invalid sync type and stops.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeModelAsync<T>(T localModel,
            SyncType syncType,
            bool syncSummaryDataOnly)
            where T : ModelBase, ISynchronizable
        {
            var report = new SyncReport();

            Trace<T>(() => $"[Sync Model] [Started] Model: {localModel.Guid} | Sync Type: {syncType} | Sync Summary Data Only: {syncSummaryDataOnly}");

            try
            {
                Trace<T>(() => $"[Sync Model] [Executing] Getting local sync source.");

                // GetSource throws when nothing is registered. The failure callback records that
                // in the report, and the null check below ends the run.
                var localSource = ExceptionHandler.RunWithCallback(() => GetSource<T>(SyncType.Local), null, null,
                    e => OnGetSourceFailed<T>(report, e, SyncType.Local));
                if (localSource == null)
                {
                    Trace<T>(() => $"[Sync Model] [Terminated] local sync source not found.");
                    return report;
                }

                Trace<T>(() => $"[Sync Model] [Executing] Getting local sync source finished");

                Trace<T>(() => $"[Sync Model] [Executing] Storing model locally");

                await SourceActionWithPolicy<T>(async () =>
                {
                    await SourceStoreActionAsync(report, localSource, localModel, false);
                });

                Trace<T>(() => $"[Sync Model] [Executing] Storing model locally finished");

                Trace<T>(() => $"[Sync Model] [Executing] Sync Model By Id");

                // The by-id result is added to the report that already holds the local store
                // outcome.
                report = report + await InternalSynchronizeModelByIdAsync<T>(localModel.Guid, syncType, syncSummaryDataOnly);

                Trace<T>(() => $"[Sync Model] [Executing] Sync Model By Id finished");
            }
            catch (Exception ex)
            {
                Trace<T>(() => $"[Sync Model] [Terminated] An exception occurred: {ex.Message}");
            }

            Trace<T>(() => $"[Sync Model] [Completed] Model: {localModel.Guid} | Sync Type: {syncType} | Sync Summary Data Only: {syncSummaryDataOnly}");

            return report;
        }

        /// <summary>
        /// Reconciles one id by fetching it from both sources and handing the pair to
        /// InternalSynchronizeLocalAndRemoteAsync.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeModelByIdAsync<T>(Guid id,
            SyncType syncType,
            bool syncSummaryDataOnly)
            where T : ModelBase, ISynchronizable
        {
            Trace<T>(() => $"[Sync Model Id] [Started] Id: {id} | Sync Type: {syncType} | Sync Summary Data Only: {syncSummaryDataOnly}");

            var report = new SyncReport();

            // Only SyncType.Local is rejected, because the second source would then be the local
            // one again.
            var isSyncTypeValid = ExceptionHandler.RunWithCallback(() => IsSyncTypeValid<T>(syncType), false, result => OnSyncTypeForModelTypeValidated<T>(report, result));
            if (!isSyncTypeValid)
            {
                Trace<T>(() => $"[Sync Model Id] [Terminated] Sync Type For Model Type is Invalid.");
                return report;
            }

            try
            {
                #region Getting Source

                Trace<T>(() => $"[Sync Model Id] [Executing] Getting Sync Sources");

                // Either source may come back null here; the fetch helpers catch the resulting
                // error and return default, so that side is treated as absent.
                var localSource = ExceptionHandler.RunWithCallback(() => GetSource<T>(SyncType.Local), null, null,
                    e => OnGetSourceFailed<T>(report, e, SyncType.Local));
                var remoteSource = ExceptionHandler.RunWithCallback(() => GetSource<T>(syncType), null, null,
                    e => OnGetSourceFailed<T>(report, e, syncType));

                Trace<T>(() => $"[Sync Model Id] [Executing] Getting Sync Sources finished");

                #endregion

                #region Getting Models

                Trace<T>(() => $"[Sync Model Id] [Executing] Getting Local and Remote Model");

                T remoteModel = null;
                T localModel = null;

                await SourceActionWithPolicy<T>(async () =>
                {
                    localModel = await SourceGetModelActionAsync(report, localSource, id).FromResultOrDefault(null);
                });

                // The remote copy is fetched when there is no local copy or when the local copy is
                // marked as existing on the server. A local-only model skips the remote call, so
                // remoteModel stays null and only the local side is passed on.
                if (localModel == null || localModel.ExistsOnServer)
                {
                    await SourceActionWithPolicy<T>(async () =>
                    {
                        remoteModel = await SourceGetModelActionAsync(report, remoteSource, id).FromResultOrDefault(null);
                    });
                }
                else
                {
                    Trace<T>(() => $"[Sync Model Id] [Executing] Model does not exist on server");
                }

                Trace<T>(() => $"[Sync Model Id] [Executing] Getting Local and Remote Model finished");

                #endregion

                Trace<T>(() => $"[Sync Model Id] [Executing] Synchronizing Local and Remote Model");

                report = report + await InternalSynchronizeLocalAndRemoteAsync(localSource, localModel,
                        remoteSource, remoteModel, syncType, syncSummaryDataOnly);

                Trace<T>(() => $"[Sync Model Id] [Executing] Synchronizing Local and Remote Model finished");
            }
            catch (Exception ex)
            {
                Trace<T>(() => $"[Sync Model Id] [Terminated] An exception occurred: {ex.Message}");
            }

            Trace<T>(() => $"[Sync Model Id] [Completed] Id: {id} | Sync Type: {syncType} | Sync Summary Data Only: {syncSummaryDataOnly}");

            return report;
        }

        /// <summary>
        /// Reconciles every changed model of type T since the stored watermark. It fetches both
        /// sides with the same watermark filter, pairs the results, runs each pair's actions
        /// concurrently, and advances the watermark only on a clean run.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeTypeAsync<T>(SyncType syncType, bool syncSummaryDataOnly)
            where T : ModelBase, ISynchronizable
        {
            Trace<T>(() => $"[Sync Type] [Started] Sync Type: {syncType} | Sync Summary Data Only: {syncSummaryDataOnly}");

            var report = new SyncReport();

            var isSyncTypeValid = ExceptionHandler.RunWithCallback(() => IsSyncTypeValid<T>(syncType), false, result => OnSyncTypeForModelTypeValidated<T>(report, result));
            if (!isSyncTypeValid)
            {
                Trace<T>(() => $"[Sync Type] [Terminated] Sync Type for Model Type is Invalid");
                return report;
            }

            // Set only after every diff action has been awaited. LastSynchronized is advanced only
            // when this is true, so a run that throws or fails to read remote models fetches the
            // same window again next time.
            var finishedExecuting = false;
            // Taken before any fetch. It becomes the next run's receivedAfter, so the next window
            // starts where this run began, not where it ended.
            var syncStartTime = SyncTime.UtcNow;
            try
            {
                #region Getting LastSync Value from Configuration

                eventHub.Publish(new IndividualSyncStatusMessage(SyncStatusMessageType.Started, typeof(T)));

                Trace<T>(() => $"[Sync Type] [Executing] Getting Last Synchronized");

                // On the first run for a type this is null, which is passed on to both sources
                // unchanged.
                var lastSynchronized = await GetLastSynchronized<T>();

                Trace<T>(() => $"[Sync Type] [Executing] Getting LastSynchronized Finished: {lastSynchronized}");

                #endregion

                #region Getting Source

                Trace<T>(() => $"[Sync Type] [Executing] Getting Sync Sources");

                var localSource = ExceptionHandler.RunWithCallback(() => GetSource<T>(SyncType.Local), null, null,
                    e => OnGetSourceFailed<T>(report, e, SyncType.Local));
                var remoteSource = ExceptionHandler.RunWithCallback(() => GetSource<T>(syncType), null, null,
                    e => OnGetSourceFailed<T>(report, e, syncType));

                Trace<T>(() => $"[Sync Type] [Executing] Getting Sync Sources Finished");

                #endregion

                #region Getting Models

                Trace<T>(() => $"[Sync Type] [Executing] Getting Local and Remote Models");

                IEnumerable<T> localModels = Enumerable.Empty<T>();
                IEnumerable<T> remoteModels = Enumerable.Empty<T>();

                await SourceActionWithPolicy<T>(async () =>
                {
                    var models = await SourceGetModelsActionAsync(report, localSource, syncSummaryDataOnly,
                        lastSynchronized);
                    localModels = models ?? Enumerable.Empty<T>();
                });

                // A failed remote fetch is detected by counting report log entries.
                // OnRetrieveModelFailed adds one entry, so a count of 2 before and 3 after marks
                // the fetch as failed, even though remoteModels falls back to empty.
                var logsBeforeRemoteFetch = report.Logs.Count;
                await SourceActionWithPolicy<T>(async () =>
                {
                    var models = await SourceGetModelsActionAsync(report, remoteSource, syncSummaryDataOnly,
                        lastSynchronized);
                    remoteModels = models ?? Enumerable.Empty<T>();
                });
                var remoteFetchFailed = report.Logs.Count > logsBeforeRemoteFetch;

                Trace<T>(() => $"[Sync Type] [Executing] Getting Local and Remote Models Finished: localModels={localModels.Count()}, remoteModels={remoteModels.Count()}");

                #endregion

                #region Getting Model Diffs and Running Diff Actions

                Trace<T>(() => $"[Sync Type] [Executing] Getting Model Diffs");

                // If pairing throws, an empty list is used, so no actions run for this type.
                var modelDiffs = ExceptionHandler.RunWithCallback(() => GenerateModelDiffs(localModels, remoteModels),
                        Enumerable.Empty<(T, T)>(),
                        null,
                        e => OnModelDiffFailed<T>(report, e));

                Trace<T>(() => $"[Sync Type] [Executing] Getting Model Diffs Finished: modelDiffs={modelDiffs.Count()}");

                Trace<T>(() => $"[Sync Type] [Executing] Running Model Diffs Actions");

                var syncActionTasks = new List<Task>(modelDiffs.Count());

                // Each pair is reconciled concurrently with the others. Their reports are merged
                // into this run's report, and their exceptions are swallowed one by one.
                foreach (var (localModel, remoteModel) in modelDiffs)
                {
                    syncActionTasks.Add(InternalSynchronizeLocalAndRemoteAsync(localSource, localModel,
                            remoteSource, remoteModel, syncType, syncSummaryDataOnly)
                        .WithSyncReporting(report, (runningReport, resultReport) => runningReport += resultReport)
                        .SwallowExceptionWithLogging("Synchronize Exception:", this));
                }

                await Task.WhenAll(syncActionTasks);

                Trace<T>(() => $"[Sync Type] [Executing] Running Model Diffs Actions Finished");

                // Reached only when nothing above threw. It then still depends on the remote fetch
                // having logged nothing.
                finishedExecuting = !remoteFetchFailed;

                #endregion
            }

            #region Handling Exception

            catch (Exception ex)
            {
                Trace<T>(() => $"[Sync Type] [Terminated] An exception occurred: {ex.Message}");
            }

            #endregion

            finally
            {
                // The finally block guarantees an end message for the Started message published
                // above, whether the run succeeded, failed or threw.
                eventHub.Publish(new IndividualSyncStatusMessage(
                    finishedExecuting ? SyncStatusMessageType.Succeeded : SyncStatusMessageType.Failed, typeof(T)));

                if (finishedExecuting)
                {
                    Trace<T>(() => $"[Sync Type] [Executing] Setting Last Synchronized Value");

                    try
                    {
                        // The watermark write happens in configuration. A failure there is only
                        // written to the console and does not change the report or the message
                        // already sent.
                        configService.ApplyChanges(c =>
                            c.LastSynchronizedIndividual[typeof(T).FullName] = syncStartTime);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"[Sync Type] [ERROR] Failed to set last synchronized value of '{typeof(T)}': {e}");
                    }

                    Trace<T>(() => $"[Sync Type] [Executing] Setting Last Synchronized Value Finished");
                }
                else
                {
                    Trace<T>(() => $"[Sync Type] [Executing] Execution did not complete - Last Synchronized Value is not updated");
                }
            }

            Trace<T>(() =>
                $"[Sync Type] [Completed] Sync Type: {syncType} | Sync Summary Data Only: {syncSummaryDataOnly}");

            return report;
        }

        /// <summary>
        /// Calls the generic type sync for a Type known only at runtime. The method is found by
        /// name among non-public instance methods and closed over the given type. A type that does
        /// not meet the ModelBase and ISynchronizable constraints makes MakeGenericMethod throw
        /// here, and the caller's catch records it as a type failure.
        /// </summary>
        protected Task<SyncReport> InternalSynchronizeTypeReflectAsync(Type type,
            SyncType syncType, bool syncSummaryDataOnly)
        {
            if (internalSynchronizeTypeAsyncMethodInfo == null)
            {
                internalSynchronizeTypeAsyncMethodInfo = GetType().GetMethod(nameof(InternalSynchronizeTypeAsync),
                    BindingFlags.Instance | BindingFlags.NonPublic);
            }

            if (internalSynchronizeTypeAsyncMethodInfo == null)
            {
                throw new Exception($"*** {nameof(internalSynchronizeTypeAsyncMethodInfo)} is null!");
            }

            return (Task<SyncReport>) internalSynchronizeTypeAsyncMethodInfo.MakeGenericMethod(type)
                .Invoke(this, new object[] {syncType, syncSummaryDataOnly});
        }

        /// <summary>
        /// Syncs every child of the parent through InternalSynchronizeModelAsync, one child at a
        /// time. Each child goes through the full store-then-reconcile path for its own runtime
        /// type. Afterwards the parent's children are reset if any child was rejected.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeChildren<T>(T parent, SyncType syncType, bool syncSummaryDataOnly)
            where T : ISynchronizableWithChildren
        {
            var report = new SyncReport();
            if (parent == null)
            {
                return report; // we're done
            }

            IEnumerable<ISynchronizable> childSynchronizables = Enumerable.Empty<ISynchronizable>();
            try
            {
                childSynchronizables = parent.GetChildSynchronizables();
            }
            catch (Exception e)
            {
                // A failure while listing children leaves the empty default, so the method logs it
                // and returns without syncing anything.
                OnRetrieveChildrenFailed<T>(report, e);
            }

            if (childSynchronizables == null || !childSynchronizables.Any())
            {
                return report; // we're done
            }

            var synchronizeModelAsyncMethodInfo = GetType().GetMethod(nameof(InternalSynchronizeModelAsync),
                BindingFlags.Instance | BindingFlags.NonPublic);

            // Iterates a copy, so changes to the parent's collection during child syncs do not
            // break the loop. Awaiting inside the loop keeps the children in sequence rather than
            // concurrent.
            foreach (var childSynchronizeable in childSynchronizables.ToList())
            {
                await((Task<SyncReport>)synchronizeModelAsyncMethodInfo
                        .MakeGenericMethod(childSynchronizeable.GetType())
                        .Invoke(this, new object[] { childSynchronizeable, syncType, syncSummaryDataOnly }))
                    .WithSyncReporting(report, (runningReport, resultReport) => runningReport += resultReport)
                    .SwallowExceptionWithLogging("Synchronize Exception:", this);
            }

            // Runs after all children, so a ContentRejectedException from any of them resets the
            // parent's child list.
            await FilterContentForParent(parent, report);

            return report;
        }

        /// <summary>
        /// Core reconcile step for one pair, either side of which may be null. Children of the
        /// local model are synced first. Then SynchronizerHelpers chooses the action and the model
        /// it applies to, extended data is resolved for that model, and finally the chosen store or
        /// delete tasks run under the per-type source policy.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeLocalAndRemoteAsync<T>(
            ISynchronizableSource<T> localSource,
            T localModel,
            ISynchronizableSource<T> remoteSource,
            T remoteModel,
            SyncType syncType,
            bool syncSummaryDataOnly)
            where T : ModelBase, ISynchronizable
        {
            Trace<T>(() =>
                $"[START] Sync for local id: {(localModel as ModelBase)?.Guid.ToString() ?? string.Empty} && remote id: {(remoteModel as ModelBase)?.Guid.ToString() ?? string.Empty}");

            var report = new SyncReport();

            // our local model may have children that need to be synchronized.
            if (localModel is ISynchronizableWithChildren localModelWithChildren)
            {
                await InternalSynchronizeChildren(localModelWithChildren, syncType, syncSummaryDataOnly)
                    .WithSyncReporting(report, (runningReport, resultReport) => runningReport += resultReport,
                        OnSyncChildrenModelsFailed<T>)
                    .SwallowExceptionWithLogging("Synchronize Exception:", this);
            }

            Trace<T>(() => $"Diffing models");

            // applicableModel is the copy that the chosen action will write or delete; it is also
            // the one handed to extended data resolution.
            var syncAction = SynchronizerHelpers.IdentifySyncAction(localModel, remoteModel, out var applicableModel);

            await InternalSynchronizeExtendedData(localSource, localModel, remoteSource, applicableModel, syncAction)
                .WithSyncReporting(report, (runningReport, resultReport) => runningReport += resultReport)
                .SwallowExceptionWithLogging("Synchronize Exception:", this);

            // GetSyncActionTasksAsync returns a list of tasks that have already been started. For
            // LocalAndRemoteStoreWithMerged there are two of them, one per source, and they run
            // side by side.
            var modelSyncTasks = GetSyncActionTasksAsync(report, syncAction, localSource, remoteSource, applicableModel)
                         .Select(t => SourceActionWithPolicy<T>(() => t.SwallowExceptionWithLogging("Synchronize Exception:", this)));

            await Task.WhenAll(modelSyncTasks);

            Trace<T>(() =>
                $"[END] Sync for local id: {(localModel as ModelBase)?.Guid.ToString() ?? string.Empty} && remote id: {(remoteModel as ModelBase)?.Guid.ToString() ?? string.Empty}");

            return report;
        }

        /// <summary>
        /// Decides which model needs extended data, resolves that data, and optionally stores the
        /// result locally. When the helper sets shouldStoreLocally, the resolved model is written
        /// to the local source here, before the caller runs the main action.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeExtendedData<T>(
            ISynchronizableSource<T> localSource,
            T localModel,
            ISynchronizableSource<T> remoteSource,
            T applicableModel,
            SyncAction syncAction) where T : ISynchronizable
        {
            var report = new SyncReport();

            try
            {
                var modelForExtendedDataSynchronization = SynchronizerHelpers.IdentifyModelForExtendedDataSynchronization(localModel, applicableModel, syncAction, out var shouldStoreLocally);

                if (modelForExtendedDataSynchronization != null)
                {
                    await InternalSynchronizeExtendedData(localModel, modelForExtendedDataSynchronization)
                        .WithSyncReporting(report, (r, result) => r += result,
                            (r, e) => OnSynchronizerExtendedDataFailed(r, e, modelForExtendedDataSynchronization))
                        .SwallowExceptionWithLogging("Synchronize Exception:", this);

                    if (shouldStoreLocally)
                    {
                        Trace<T>(() => $"[Executing] Storing model with extended data locally ");

                        await Task.WhenAll(GetSyncActionTasksAsync(report, SyncAction.LocalStore, localSource, remoteSource, modelForExtendedDataSynchronization)
                            .Select(t => SourceActionWithPolicy<T>(() =>
                                t.SwallowExceptionWithLogging("Synchronize Exception:", this))));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace<T>(() => $"[Error] {ex.Message}");
            }

            return report;
        }

        /// <summary>
        /// Fills extended data on applicableModel from the resolver registered for T. Models that
        /// do not implement ISynchronizableWithExtendedData&lt;T&gt; return an empty report
        /// straight away.
        /// </summary>
        protected async Task<SyncReport> InternalSynchronizeExtendedData<T>(T localModel, T applicableModel)
            where T : ISynchronizable
        {
            var report = new SyncReport();

            Trace<T>(() => $"[Sync Extended Data] [Started] Local Model: {localModel?.Guid} | Applicable Model: {applicableModel?.Guid}");

            try
            {
                if (!(applicableModel is ISynchronizableWithExtendedData<T> applicableModelWithExtendedData))
                {
                    Trace<T>(() => $"[Sync Extended Data] [Terminated] model is not of type {typeof(ISynchronizableWithExtendedData<T>).FullName}");
                    return report;
                }

                Trace<T>(() => $"[Sync Extended Data] [Executing] Getting extended data resolver.");

                var extendedDataResolver = ExceptionHandler.RunWithCallback(() => GetExtendedDataResolver<T>(), null,
                    null, e => OnGetExtendedDataResolverFailed<T>(report, e));
                if (extendedDataResolver == null)
                {
                    Trace<T>(() => $"[Sync Extended Data] [Terminated] Extended data resolver not found.");
                    return report;
                }

                Trace<T>(() => $"[Sync Extended Data] [Executing] Copying Existing Local Data Extensions.");

                // Local extension data is copied onto the applicable model first, so the resolver
                // starts from what is already held locally. A copy failure is logged and the
                // resolver still runs.
                ExceptionHandler.RunWithCallback(() => applicableModelWithExtendedData.CopyExtendedDataFrom(localModel),
                    null, e => OnCopyExtendedDataFromFailed<T>(report, e, applicableModel));

                Trace<T>(() => $"[Sync Extended Data] [Executing] Synching Data Extensions.");

                await extendedDataResolver.SynchronizeExtendedDataToModelAsync(applicableModel)
                    .WithSyncReporting(report, null,
                        (r, e) => OnSynchronizerExtendedDataFailed(r, e, applicableModel));
            }
            catch
            {
                Trace<T>(() => $"[Sync Extended Data] [Terminated] An exception occurred.");
            }

            Trace<T>(() => $"[Sync Extended Data] [Completed] Local Model: {localModel?.Guid} | Applicable Model: {applicableModel?.Guid}");

            return report;
        }

        /// <summary>
        /// Splits two lists into local-only, remote-only and matched pairs, using Guid for hashing
        /// and IsSameItem for equality. For example, local {A,B} and remote {B,C} give (A,default),
        /// (default,C) and (local B, remote B).
        /// </summary>
        protected IEnumerable<(T localModel, T remoteModel)>
            GenerateModelDiffs<T>(IEnumerable<T> localModels, IEnumerable<T> remoteModels)
            where T : ISynchronizable
        {
            var equalityComparer = new BaseISynchronizableComparer<T>();

            var combinedModels = new List<(T localModel, T remoteModel)>();
            combinedModels.AddRange(localModels
                .Except(remoteModels, equalityComparer)
                .Select(lm => (lm, default(T))));
            combinedModels.AddRange(remoteModels
                .Except(localModels, equalityComparer)
                .Select(rm => (default(T), rm)));
            // Intersect yields each matching item once, so duplicate Guids within one list
            // collapse into a single pair. The FirstOrDefault scans then pick the first matching
            // item from each side, which costs a full list scan per match.
            foreach (var model in localModels.Intersect(remoteModels, equalityComparer))
            {
                var localModel = localModels.FirstOrDefault(y => y.IsSameItem(model));
                var remoteModel = remoteModels.FirstOrDefault(y => y.IsSameItem(model));

                combinedModels.Add((localModel, remoteModel));
            }

            return combinedModels;
        }

        /// <summary>
        /// Uses ThrowExceptionFor as a probe. When it raises ContentRejectedException, the parent
        /// resets its children; any other exception it raises propagates to the caller.
        /// </summary>
        protected async Task FilterContentForParent(ISynchronizableWithChildren parent, SyncReport report)
        {
            try
            {
                report.ThrowExceptionFor<ContentRejectedException>();
            }
            catch (ContentRejectedException)
            {
                await parent.ResetChildSynchronizeables();
            }
        }

        protected bool IsSyncTypeValid<T>(SyncType syncType)
        {
            if (syncType == SyncType.Local)
            {
                return false;
            }

            return true;
        }

        #region Actions with policy

        /// <summary>
        /// The policy is fetched by name on every call. The second key, built from the model type,
        /// gives each model type its own entry within that dynamic policy.
        /// </summary>
        private Task SourceActionWithPolicy<TModel>(Func<Task> taskProvider)
        {
            var sourceActionPolicy = policyRegistry.GetDynamicAsyncPolicy(
                "PolicyKeys:Synchronizer:SourceActionDynamicAsyncPolicy",
                PolicyKeys.CreateUniqueKey(typeof(TModel)));

            return sourceActionPolicy.ExecuteAsync(taskProvider);
        }

        private Task SynchronizeTypeWithPolicy(Func<Task> taskProvider)
        {
            var syncTypePolicy = policyRegistry.GetDynamicAsyncPolicy("PolicyKeys:Synchronizer:SyncTypeDynamicAsyncPolicy");

            return syncTypePolicy.ExecuteAsync(taskProvider);
        }

        #endregion

        /// <summary>
        /// Maps a sync action to the store and delete calls it needs, with remote calls flagged as
        /// remote. Any action not listed here yields an empty list, so nothing runs. The method is
        /// virtual, so subclasses can change the mapping.
        /// </summary>
        protected virtual IEnumerable<Task> GetSyncActionTasksAsync<T>(SyncReport report,
            SyncAction syncAction, ISynchronizableSource<T> localSource, ISynchronizableSource<T> remoteSource, T applicableModel)
            where T : ISynchronizable
        {
            var tasks = new List<Task>();
            switch (syncAction)
            {
                case SyncAction.LocalStore:
                    tasks.Add(SourceStoreActionAsync(report, localSource, applicableModel, false));
                    break;
                case SyncAction.LocalDelete:
                    tasks.Add(SourceDeleteActionAsync(report, localSource, applicableModel, false));
                    break;
                case SyncAction.RemoteStore:
                    tasks.Add(SourceStoreActionAsync(report, remoteSource, applicableModel, true));
                    break;
                case SyncAction.RemoteDelete:
                    tasks.Add(SourceDeleteActionAsync(report, remoteSource, applicableModel, true));
                    break;
                case SyncAction.LocalAndRemoteStoreWithMerged:
                    tasks.Add(SourceStoreActionAsync(report, localSource, applicableModel, false));
                    tasks.Add(SourceStoreActionAsync(report, remoteSource, applicableModel, true));
                    break;
            }

            return tasks;
        }

        /// <summary>
        /// A successful store is logged in the report against the model and action, and a failed
        /// one goes through OnSyncActionFailed. If setting up the call throws synchronously, for
        /// example on a null source, the error only goes to the logger and a completed task is
        /// returned.
        /// </summary>
        protected virtual Task SourceStoreActionAsync<T>(SyncReport report, ISynchronizableSource<T> source, T applicableModel, bool isRemote)
            where T : ISynchronizable
        {
            try
            {
                var syncAction = isRemote ? SyncAction.RemoteStore : SyncAction.LocalStore;
                Trace<T>(() => $"Model: {applicableModel.Guid} - storing {(isRemote ? "remotely" : "locally")}.");
                return source.StoreModel(applicableModel)
                    .WithSyncReporting(report, r => r.Log(applicableModel, syncAction), (r, e) => OnSyncActionFailed(r, e, syncAction, applicableModel));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to Store during synchronization.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same reporting pattern as storing, but the delete itself goes through
        /// SourceDeleteActionIfExistsAsync.
        /// </summary>
        protected virtual Task SourceDeleteActionAsync<T>(SyncReport report, ISynchronizableSource<T> source, T applicableModel, bool isRemote)
            where T : ISynchronizable
        {
            try
            {
                var syncAction = isRemote ? SyncAction.RemoteDelete : SyncAction.LocalDelete;
                Trace<T>(() => $"Model: {applicableModel.Guid} - deleting {(isRemote ? "remotely" : "locally")}.");
                return SourceDeleteActionIfExistsAsync(report, source, applicableModel, isRemote)
                    .WithSyncReporting(report, r => r.Log(applicableModel, syncAction), (r, e) => OnSyncActionFailed(r, e, syncAction, applicableModel));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to Delete during synchronization.");
            }

            return Task.CompletedTask;
        }

        protected virtual async Task<T> SourceGetModelActionAsync<T>(SyncReport report, ISynchronizableSource<T> source, Guid id) where T : ISynchronizable
        {
            T result = default; // in most cases, model.ExistsOnServer controls whether or not we look to the source.
            try
            {
                // Any SyncType other than Local counts as remote when the failure message is
                // worded.
                var isRemote = source.SyncType != SyncType.Local;

                result = await source.GetModel(id, false)
                    .WithSyncReporting(report, null, (r, e) => OnRetrieveModelFailed<T>(r, e, isRemote));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to GetModel during synchronization.");
            }

            return result;
        }

        /// <summary>
        /// Starts from an empty list, so a failure before assignment returns no models rather than
        /// null.
        /// </summary>
        protected virtual async Task<IEnumerable<T>> SourceGetModelsActionAsync<T>(SyncReport report, ISynchronizableSource<T> source,
            bool summaryDataOnly = false, DateTime? receivedAfter = null)
            where T : ISynchronizable
        {
            IEnumerable<T> result = new List<T>();
            try
            {
                var isRemote = source.SyncType != SyncType.Local;

                result = await source.GetModels(summaryDataOnly, receivedAfter)
                    .WithSyncReporting(report, null, (r, e) => OnRetrieveModelFailed<T>(r, e, isRemote));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to GetModels during synchronization.");
            }

            return result;
        }

        /// <summary>
        /// Deletes the model from the source unless the local copy is already marked deleted.
        /// Remote deletes always call DeleteModel. Locally, a stored copy that has a DeletionDate
        /// ends the call early.
        /// </summary>
        private async Task SourceDeleteActionIfExistsAsync<T>(SyncReport report, ISynchronizableSource<T> source, T applicableModel, bool isRemote)
            where T : ISynchronizable
        {
            if (applicableModel == null)
            {
                return; // nothing to do...
            }

            if (!isRemote)
            {
                // we don't have to check server models!
                try
                {
                    var storedModlel = await source.GetModel(applicableModel.Guid, false);
                    if (storedModlel != null && storedModlel.DeletionDate.HasValue)
                    {
                        return; // we're done - the model has been "deleted".
                    }
                }
                catch (NotImplementedException ex)
                {
                    this.Log().Debug(ex, "DeleteIfExists during synchronization is not implemented by this model.");
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Failed to DeleteIfExists during synchronization.");
                }
            }

            await source.DeleteModel(applicableModel);
        }

        /// <summary>
        /// Registers each source under T. A null or empty array registers nothing.
        /// </summary>
        private void RegisterSources<T>(params ISynchronizableSource<T>[] sources)
            where T : ISynchronizable
        {
            if (sources == null || !sources.Any())
            {
                return;
            }

            foreach (var source in sources)
            {
                RegisterSource(source);
            }
        }

        /// <summary>
        /// All sources for one T share one inner dictionary keyed by SyncType. A second source with
        /// the same SyncType is traced and ignored.
        /// </summary>
        private void RegisterSource<T>(ISynchronizableSource<T> source)
            where T : ISynchronizable
        {
            if (source == null)
            {
                return;
            }

            var sourceType = typeof(T);

            Trace<T>(() => $"{this}.RegisterSource({source}): sourceType={sourceType}");

            if (!sourcesByType.TryGetValue(sourceType, out var sourcesBySyncType))
            {
                sourcesBySyncType = new Dictionary<SyncType, object>();
                sourcesByType.Add(sourceType, sourcesBySyncType);
                Trace<T>(() => $"... {this}.RegisterSource({source}): sourcesByType has NO entry for sourceType={sourceType}; added to collection");
            }
            else
            {
                Trace<T>(() => $"... {this}.RegisterSource({source}): sourcesByType has entry for sourceType={sourceType}; sourcesBySyncType={sourcesBySyncType.Count()}");
            }

            if (!sourcesBySyncType.ContainsKey(source.SyncType))
            {
                sourcesBySyncType.Add(source.SyncType, source);
                Trace<T>(() => $"... {this}.RegisterSource({source}): sourcesBySyncType has NO entry for source.SyncType={source.SyncType}; added to collection");
            }
            else
            {
                Trace<T>(() => $"... {this}.RegisterSource({source}): sourcesBySyncType has entry for source.SyncType={source.SyncType}");
            }
        }

        /// <summary>
        /// Looks up the source for T and syncType. A missing type entry and a missing SyncType both
        /// end in the exception below, which the callers turn into report entries.
        /// </summary>
        private ISynchronizableSource<T> GetSource<T>(SyncType syncType)
            where T : ISynchronizable
        {
            Trace<T>(() => $"{this}.GetSource<T>() syncType={syncType}");

            var deviceType = typeof(T);
            ISynchronizableSource<T> source = null;

            if (sourcesByType.ContainsKey(deviceType))
            {
                var sourcesBySyncType = sourcesByType[deviceType];
                Trace<T>(() => $"... {this}.GetSource<T>() sourcesByType contains T: {sourcesBySyncType.Count()}");

                if (sourcesBySyncType.ContainsKey(syncType))
                {
                    source = sourcesBySyncType[syncType] as ISynchronizableSource<T>;
                    Trace<T>(() => $"... {this}.GetSource<T>() sourcesBySyncType contains syncType={syncType}: source={source}");
                }
            }

            return source ?? throw new DalleVikException($"{syncType} sync source not found for type {deviceType}");
        }

        private void RegisterExtendedDataResolvers(params ISynchronizableWithExtendedDataResolver[] dataResolvers)
        {
            extendedDataResolvers.AddRange(dataResolvers);
        }

        private void RegisterExtendedDataResolvers(IEnumerable<ISynchronizableWithExtendedDataResolver> dataResolvers)
        {
            extendedDataResolvers.AddRange(dataResolvers);
        }

        /// <summary>
        /// Picks the first registered resolver that implements the generic interface for T. It
        /// throws when none matches, and the caller turns that into a report entry.
        /// </summary>
        private ISynchronizableWithExtendedDataResolver<T> GetExtendedDataResolver<T>()
            where T : ISynchronizable
        {
            var resolver = extendedDataResolvers?.OfType<ISynchronizableWithExtendedDataResolver<T>>().FirstOrDefault();
            return resolver ?? throw new DalleVikException($"extended data resolver not found for type {typeof(T)}");
        }

        protected void OnGetSourceFailed<T>(SyncReport report, Exception e, SyncType syncType) where T : ISynchronizable
        {
            var message = $"Failed to retrieve {syncType} source for type {typeof(T).Name}";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        protected void OnRetrieveModelFailed<T>(SyncReport report, Exception e, bool isRemote) where T : ISynchronizable
        {
            var authority = isRemote ? "remote" : "local";
            var message = $"Failed to retrieve {authority} model(s) for type {typeof(T).Name}";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        /// <summary>
        /// Only traces the message; nothing is added to the report.
        /// </summary>
        protected void OnModelDiffFailed<T>(SyncReport report, Exception e) where T : ISynchronizable
        {
            var message = $"Failed to diff models for type {typeof(T).Name}.";
            Trace<T>(() => message);
        }

        protected void OnSyncChildrenModelsFailed<T>(SyncReport report, Exception e) where T : ISynchronizable
        {
            var message = $"Failed to synchronize children models of type {typeof(T).Name}.";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        protected void OnRetrieveChildrenFailed<T>(SyncReport report, Exception e) where T : ISynchronizable
        {
            var message = $"Failure retrieving children for parent type {typeof(T).Name}.";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        /// <summary>
        /// Records the failure in the report, then traces a message for it.
        /// LocalAndRemoteStoreWithMerged never arrives here, because its store calls pass
        /// LocalStore or RemoteStore. Any other action hits the default branch, which empties the
        /// message, so Trace drops it.
        /// </summary>
        protected void OnSyncActionFailed<T>(SyncReport report, Exception e, SyncAction syncAction, T applicableModel) where T : ISynchronizable
        {
            report.Log(e, applicableModel, syncAction);

            Trace<T>(() =>
            {
                var message = $"Model: {applicableModel.Guid} - ";
                switch (syncAction)
                {
                    case SyncAction.LocalStore:
                        message += "error storing locally";
                        break;
                    case SyncAction.LocalDelete:
                        message += "error deleting locally";
                        break;
                    case SyncAction.RemoteStore:
                        message += "error storing remotely";
                        break;
                    case SyncAction.RemoteDelete:
                        message += "error deleting remotely";
                        break;
                    default:
                        message = string.Empty;
                        break;
                }

                return message;
            });
        }

        /// <summary>
        /// Called with the validation result. Only a false result logs a report entry and traces
        /// the abort.
        /// </summary>
        protected void OnSyncTypeForModelTypeValidated<T>(SyncReport report, bool isValid)
        {
            if (isValid)
            {
                return;
            }

            var log = $"Sync failed. Attempted to sync with invalid sync type for {typeof(T).Name}.";
            report.Log(log);

            Trace<T>(() => $"{log} - aborting");
        }

        protected void OnSynchronizeTypeFailed(SyncReport report, Exception e, Type syncModelType)
        {
            var log = $"Failed Synchronizing Type: {syncModelType.Name}.";

            report.Log(log, e);
            Trace(syncModelType, () => log);
        }

        protected void OnGetExtendedDataResolverFailed<T>(SyncReport report, Exception e)
        {
            var message = $"Failed to retrieve extended data resolver for type {typeof(T)}";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        protected void OnCopyExtendedDataFromFailed<T>(SyncReport report, Exception e, T targetModel) where T : ISynchronizable
        {
            var message = $"Failed to copy extended data for model with id {targetModel?.Guid}";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        protected void OnSynchronizerExtendedDataFailed<T>(SyncReport report, Exception e, T targetModel) where T : ISynchronizable
        {
            var message = $"Failed to synchronize extended data for model with id {targetModel?.Guid}";
            report.Log(message, e);
            Trace<T>(() => message);
        }

        protected void Trace<T>(Func<string> messageProvider)
        {
            Trace(typeof(T), messageProvider);
        }

        /// <summary>
        /// The message provider is invoked on every call, whatever the log level. A null provider,
        /// a null message and an empty message are all dropped before the debug write.
        /// </summary>
        protected void Trace(Type type, Func<string> messageProvider)
        {
            var message = messageProvider?.Invoke() ?? string.Empty;

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            this.Log().Debug(message);
        }

        /// <summary>
        /// Equality and hashing must agree: items that IsSameItem treats as equal need the same
        /// Guid, or Except and Intersect will not match them.
        /// </summary>
        protected class BaseISynchronizableComparer<T> : IEqualityComparer<T> where T : ISynchronizable
        {
            public bool Equals(T x, T y) => x.IsSameItem(y);

            public int GetHashCode(T obj) => obj.Guid.GetHashCode();
        }
    }
}
