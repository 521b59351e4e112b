/*
 * Runs registered work providers on timers, gated by the current app state. The constructor starts
 * an active cycle (every 4 seconds) and a passive cycle (every minute). When a cycle's timer
 * fires, it copies its provider list under the shared mutex, builds the app-state flags, runs each
 * provider whose flags and predicate allow it, then schedules its next timer. Scaled providers get
 * their own timer and cancellation source and are unregistered once HasExpired reports true.
 * Registration, unregistration and the cycle's copy step all hold the mutex that guards the three
 * registries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Polaris.ConnectedVehicle.Contracts;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.WorkPoller
{
    public class WorkPollerService : IWorkPoller, IEnableLogger
    {
        /// <summary>
        /// Providers run by the active cycle. The cycle enumerates a copy, so this list may change
        /// while a run is in progress.
        /// </summary>
        public List<IWorkPollProvider> RegisteredActiveWorkPollProviders { get; protected set; } = new List<IWorkPollProvider>();

        public List<IWorkPollProvider> RegisteredPassiveWorkPollProviders { get; protected set; } = new List<IWorkPollProvider>();

        /// <summary>
        /// Maps each scaled provider to its own cancellation source from
        /// GetCancellationTokenSource. These providers are run by their own timers, not by the
        /// active or passive cycle.
        /// </summary>
        public Dictionary<WorkPollScaledProvider, CancellationTokenSource> RegisteredScaledProviders { get; protected set; } = new Dictionary<WorkPollScaledProvider, CancellationTokenSource>();

        private TimeSpan activePollInterval = new TimeSpan(0, 0, 4);

        private TimeSpan passivePollInterval = new TimeSpan(0, 0, 1, 0);

        /// <summary>
        /// Shared by every active cycle. GetCancellationTokenSource creates it lazily and
        /// DeletePollWorkCancellationSource resets it to null, so the next request creates a new
        /// one.
        /// </summary>
        private CancellationTokenSource activePollCancellationToken;

        private CancellationTokenSource passivePollCancellationToken;

        readonly DalleVik.Portable.Services.IAuthStateService authenticationStateService;

        readonly IForegroundTrackerService foregroundTrackerService;

        readonly INetworkConnectivityService networkConnectivityService;

        readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Serialises changes to the registries and the cancellation-source fields; every holder
        /// releases it in a finally block, and only when WaitAsync reported the lock as taken.
        /// </summary>
        private readonly SafeMutex mutex = new SafeMutex();

        /// <summary>
        /// When true, extra diagnostic lines are written; the Console lines are written regardless.
        /// </summary>
        private bool showDebugInfo = false;

        public WorkPollerService(DalleVik.Portable.Services.IAuthStateService authenticationStateService,
            IForegroundTrackerService foregroundTrackerService,
            INetworkConnectivityService networkConnectivityService,
            IThreadInvocationHelper threadHelper)
        {
            this.authenticationStateService = authenticationStateService;
            this.foregroundTrackerService = foregroundTrackerService;
            this.networkConnectivityService = networkConnectivityService;
            this.threadHelper = threadHelper;

            // Starts both cycles. Each first fires after its interval, and each run queues the
            // next unless it hits an unexpected error.
            this.QueuePollWork(PollerFrequencyValue.Active);
            this.QueuePollWork(PollerFrequencyValue.Passive);
        }

        /// <summary>
        /// Accepts only Active or Passive; scaled providers use the overload that takes an
        /// interval. Registering an Id already in the active or passive list replaces the earlier
        /// entry.
        /// </summary>
        public async Task RegisterWorkPollProvider(IWorkPollProvider workPollProvider, PollerFrequencyValue pollerFrequency, bool executeImmediately = false)
        {
            // Checked before anything else, so an unsupported frequency throws without touching
            // the registries.
            if (pollerFrequency != PollerFrequencyValue.Active && pollerFrequency != PollerFrequencyValue.Passive)
                throw new NotSupportedException($"The poller frequency value '{pollerFrequency}' is not supported by this method.");

            // Read without the mutex. Only the list for pollerFrequency is checked here; a
            // registration in the other list is removed further down.
            var providerAlreadyRegistered = HasRegisteredWorkFor(pollerFrequency, workPollProvider.Id);

            if (showDebugInfo)
            {
                System.Diagnostics.Debug.WriteLine("[WorkPoller] Register work poll provider '{0}' ({1}).  Is already registered: {2}.", workPollProvider.Name, pollerFrequency, providerAlreadyRegistered);
            }

            if (providerAlreadyRegistered)
                await UnregisterWorkPollProvider(workPollProvider.Id);

            bool isLocked = false;

            try
            {
                isLocked = await mutex.WaitAsync();

                // Searches all registries, so registering an Active provider as Passive (or the
                // reverse) moves it; a prior Scaled registration is left as it is.
                var priorRegistration = FindRegisteredProvider(workPollProvider.Id);

                if (priorRegistration.Key != null && priorRegistration.Value == PollerFrequencyValue.Active)
                    RegisteredActiveWorkPollProviders.Remove(priorRegistration.Key);
                else if (priorRegistration.Key != null && priorRegistration.Value == PollerFrequencyValue.Passive)
                    RegisteredPassiveWorkPollProviders.Remove(priorRegistration.Key);

                if (pollerFrequency == PollerFrequencyValue.Active)
                {
                    RegisteredActiveWorkPollProviders.Add(workPollProvider);
                }
                else if (pollerFrequency == PollerFrequencyValue.Passive)
                {
                    RegisteredPassiveWorkPollProviders.Add(workPollProvider);
                }

                // The immediate run is started on a background thread and not awaited, so it can
                // overlap a scheduled cycle; it still goes through the same app-state and
                // predicate checks.
                if (executeImmediately)
                {
                    System.Console.WriteLine($"[WorkPoller] Registered and attempting to immediately execute '{workPollProvider.Name}' work poll provider ({pollerFrequency}).");

                    threadHelper.InvokeOnBackgroundThread(async () =>
                    {
                        var appStates = await GetCurrentPollerAppStates();
                        await ExecuteProviderTask(workPollProvider, appStates);
                    }).Forget();
                }
                else
                {
                    System.Console.WriteLine("[WorkPoller] Registered '{0}' work poll provider successfully ({1}).", workPollProvider.Name, pollerFrequency);
                }
            }
            finally
            {
                if (isLocked)
                    mutex.Release();
            }
        }

        /// <summary>
        /// Gives the provider its own cancellation source and a timer that keeps firing until the
        /// provider expires. A prior scaled registration with the same Id is unregistered first,
        /// which cancels its source.
        /// </summary>
        public async Task RegisterWorkPollProvider(WorkPollScaledProvider scaledProvider, TimeSpan interval)
        {
            var providerAlreadyRegistered = HasRegisteredWorkFor(PollerFrequencyValue.Scaled, scaledProvider.Id);

            if (showDebugInfo)
            {
                System.Diagnostics.Debug.WriteLine("[WorkPoller] Register work poll scaled provider '{0}'.  Is already registered: {1}.", scaledProvider.Name, providerAlreadyRegistered);
            }

            if (providerAlreadyRegistered)
                await UnregisterWorkPollProvider(scaledProvider.Id);
            
            try
            {
                bool isLocked = false;
                try
                {
                    isLocked = await mutex.WaitAsync();

                    //insert new ...
                    var priorRegistration = FindRegisteredProvider(scaledProvider.Id);

                    if (priorRegistration.Key is WorkPollScaledProvider scaledProviderKey)
                        RegisteredScaledProviders.Remove(scaledProviderKey);

                    // Dictionary.Add throws if the provider is already a key; that exception is
                    // caught below and logged, and the timer is not queued.
                    RegisteredScaledProviders.Add(scaledProvider, GetCancellationTokenSource(PollerFrequencyValue.Scaled, scaledProvider.Id));
                }
                finally
                {
                    if (isLocked)
                        mutex.Release();
                }

                // Queued after the mutex is released; the first tick comes one interval later.
                QueuePollWork(scaledProvider, interval);
            }
            catch (Exception e)
            {
                // Registration errors are logged and swallowed, so callers see a completed task
                // either way.
                this.Log().Warn(e, "Failed to register scaled work poll provider.");
            }
        }

        /// <summary>
        /// Removes the provider from whichever registry FindRegisteredProvider reports, and does
        /// nothing for an unknown Id. For a scaled provider it also cancels and disposes the
        /// provider's cancellation source.
        /// </summary>
        public async Task UnregisterWorkPollProvider(Guid id)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("[WorkPoller] Unregister work poll provider '{0}'.", id);

            bool isLocked = false;
            try
            {
                isLocked = await mutex.WaitAsync();

                var priorRegistration = FindRegisteredProvider(id);
                if (priorRegistration.Key == null)
                    return;

                // A provider found in the active or passive list takes the else branch, even if it
                // is a scaled provider.
                if (priorRegistration.Key is WorkPollScaledProvider scaledProvider && priorRegistration.Value == PollerFrequencyValue.Scaled)
                {
                    if (RegisteredScaledProviders.Select(a => a.Key).Contains(scaledProvider))
                    {
                        var cancelation = RegisteredScaledProviders[scaledProvider];
                        if (cancelation != null)
                        {
                            // Cancelling fires the callback registered in
                            // GetCancellationTokenSource, which calls
                            // DeletePollWorkCancellationSource for this Id. That method looks the
                            // provider up in RegisteredScaledProviders, which the provider is
                            // removed from just below.
                            cancelation.Cancel();
                            cancelation.Dispose();
                        }

                        RegisteredScaledProviders.Remove(scaledProvider);

                        System.Console.WriteLine("[WorkPoller] Unregistered and disposed of '" + priorRegistration.Key.Name + "' work poll scaled provider successfully.");
                    }
                }
                else
                {
                    if (priorRegistration.Value == PollerFrequencyValue.Active)
                        RegisteredActiveWorkPollProviders.Remove(priorRegistration.Key);
                    else if (priorRegistration.Value == PollerFrequencyValue.Passive)
                        RegisteredPassiveWorkPollProviders.Remove(priorRegistration.Key);

                    System.Console.WriteLine(string.Format("[WorkPoller] Unregistered '{0}' work poll provider successfully ({1}).  (activeProviders='{2}', passiveProviders='{3}')",
                        priorRegistration.Key.Name, priorRegistration.Value,
                        this.RegisteredActiveWorkPollProviders.Count,
                        this.RegisteredPassiveWorkPollProviders.Count));
                }
            }
            finally
            {
                if (isLocked)
                    mutex.Release();
            }
        }

        /// <summary>
        /// Searches the active, then the passive, then the scaled registry, and returns the first
        /// match paired with the registry it was found in, or (null, Empty) when none holds the Id.
        /// It takes no lock itself; the register and unregister methods call it while holding the
        /// mutex.
        /// </summary>
        public KeyValuePair<IWorkPollProvider, PollerFrequencyValue> FindRegisteredProvider(Guid id)
        {
            var result = new KeyValuePair<IWorkPollProvider, PollerFrequencyValue>(null, PollerFrequencyValue.Empty);
            IWorkPollProvider provider = null;
            var currentFrequency = PollerFrequencyValue.Empty;
            // Each pass moves currentFrequency from Empty to Active, then to Passive, then to
            // Scaled, and searches that registry. Example: an Id that is only in the passive list
            // misses on the first pass and matches on the second, so the loop ends with (provider,
            // Passive).
            do
            {
                if (currentFrequency == PollerFrequencyValue.Empty)
                    currentFrequency = PollerFrequencyValue.Active;
                else if (currentFrequency == PollerFrequencyValue.Active)
                    currentFrequency = PollerFrequencyValue.Passive;
                else if (currentFrequency == PollerFrequencyValue.Passive)
                    currentFrequency = PollerFrequencyValue.Scaled;
                else if (currentFrequency == PollerFrequencyValue.Scaled)
                    break;

                if (currentFrequency == PollerFrequencyValue.Active)
                {
                    provider = this.RegisteredActiveWorkPollProviders.FirstOrDefault(a => a.Id.Equals(id));
                    if (provider != null)
                        currentFrequency = PollerFrequencyValue.Active;
                }
                else if (currentFrequency == PollerFrequencyValue.Passive)
                {
                    provider = this.RegisteredPassiveWorkPollProviders.FirstOrDefault(a => a.Id.Equals(id));
                    if (provider != null)
                        currentFrequency = PollerFrequencyValue.Passive;
                }
                else if (currentFrequency == PollerFrequencyValue.Scaled)
                {
                    provider = this.RegisteredScaledProviders
                        .Select(a => a.Key)
                        .FirstOrDefault(a => a.Id.Equals(id));
                    if (provider != null)
                        currentFrequency = PollerFrequencyValue.Scaled;
                }
            }
            while (provider == null && currentFrequency != PollerFrequencyValue.Scaled);

            if (provider != null)
                result = new KeyValuePair<IWorkPollProvider, PollerFrequencyValue>(provider, currentFrequency);

            return result;
        }

        /// <summary>
        /// Checks a single registry without taking the mutex; Empty or any other value throws.
        /// </summary>
        public bool HasRegisteredWorkFor(PollerFrequencyValue pollerFrequency, Guid id)
        {
            var result = false;
            if (pollerFrequency == PollerFrequencyValue.Active)
            {
                result = this.RegisteredActiveWorkPollProviders.Any(a => a.Id.Equals(id));
            }
            else if (pollerFrequency == PollerFrequencyValue.Passive)
            {
                result = this.RegisteredPassiveWorkPollProviders.Any(a => a.Id.Equals(id));
            }
            else if (pollerFrequency == PollerFrequencyValue.Scaled)
            {
                result = this.RegisteredScaledProviders
                    .Select(a => a.Key)
                    .Any(a => a.Id.Equals(id));
            }
            else
                throw new NotSupportedException($"Poller frequency '{pollerFrequency}' is not supported by this method.");

            return result;
        }

        /// <summary>
        /// Schedules one active or passive cycle. When the timer fires, a new execution delegate is
        /// built, which fetches the shared cancellation token at that moment, and is handed to
        /// threadHelper.BeginInvoke.
        /// </summary>
        protected void QueuePollWork(PollerFrequencyValue pollerFrequency)
        {
            System.Action action = () =>
            {
                Action workPollerAction = GetWorkPollerExecutionAction(pollerFrequency);

                //We put this on the main thread because of this bug: https://bugzilla.xamarin.com/show_bug.cgi?id=23735
                
                threadHelper.BeginInvoke(workPollerAction);
            };

            // MaxValue is the value that means "schedule nothing" in the overloads below; here the
            // else branch throws first, so MaxValue never reaches them.
            var interval = TimeSpan.MaxValue;
            if (pollerFrequency == PollerFrequencyValue.Active)
            {
                interval = activePollInterval;
            }
            else if (pollerFrequency == PollerFrequencyValue.Passive)
            {
                interval = passivePollInterval;
            }
            else
                throw new NotSupportedException($"Poller frequency value '{pollerFrequency}' is not supported by this method.");

            QueuePollWork(action, interval);

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"[WorkPoller] Queue '{pollerFrequency}' work poll service successfully (interval={interval}).");
        }

        /// <summary>
        /// Arms a timer on a background thread that runs pollWorkAction. The callback returns
        /// false, and the next cycle is queued by the run itself. An interval of TimeSpan.MaxValue
        /// schedules nothing.
        /// </summary>
        protected void QueuePollWork(Action pollWorkAction, TimeSpan interval)
        {
            if (interval != TimeSpan.MaxValue)
            {
                threadHelper.InvokeOnBackgroundThread(() =>
                {
                    this.threadHelper.StartTimer(interval, () =>
                    {
                        pollWorkAction();

                        return false;
                    });
                }).Forget();
            }
        }

        /// <summary>
        /// Runs the scaled provider at each interval until it expires. The callback returns true to
        /// keep the timer going, and false once HasExpired is true, after starting the
        /// unregistration.
        /// </summary>
        protected void QueuePollWork(WorkPollScaledProvider scaledProvider, TimeSpan interval)
        {
            if (interval != TimeSpan.MaxValue)
            {
                Action providerTask = async () =>
                {
                    var appStates = await GetCurrentPollerAppStates();
                    await ExecuteProviderTask(scaledProvider, appStates);
                };

                threadHelper.InvokeOnBackgroundThread(() =>
                {
                    this.threadHelper.StartTimer(interval, () =>
                    {
                        providerTask();

                        var hasExpired = scaledProvider.HasExpired().GetAwaiter().GetResult();
                        if (hasExpired)
                        {
                            // Fire-and-forget. The unregistration cancels and disposes the
                            // provider's source and removes the provider from
                            // RegisteredScaledProviders.
                            UnregisterWorkPollProvider(scaledProvider.Id).Forget();

                            return false;
                        }

                        return true;
                    });
                }).Forget();
            }
        }

        /// <summary>
        /// Active and Passive each share one lazily created source, which repeated calls return
        /// until DeletePollWorkCancellationSource clears it; Scaled gets a new source on every
        /// call. Every call registers a cancellation callback that passes pollerFrequency and id to
        /// DeletePollWorkCancellationSource.
        /// </summary>
        protected CancellationTokenSource GetCancellationTokenSource(PollerFrequencyValue pollerFrequency, Guid id)
        {
            CancellationTokenSource result = null;
            if (pollerFrequency == PollerFrequencyValue.Active)
            {
                if (activePollCancellationToken == null)
                    activePollCancellationToken = new CancellationTokenSource();

                result = activePollCancellationToken;
            }
            else if (pollerFrequency == PollerFrequencyValue.Passive)
            {
                if (passivePollCancellationToken == null)
                    passivePollCancellationToken = new CancellationTokenSource();

                result = passivePollCancellationToken;
            }
            else if (pollerFrequency == PollerFrequencyValue.Scaled)
            {
                result = new CancellationTokenSource();
            }
            else
                throw new NotSupportedException($"Poller frequency '{pollerFrequency}' is not supported by this method.");

            result.Token.Register(async () =>
            {
                await DeletePollWorkCancellationSource(pollerFrequency, id);
            });

            return result;
        }

        /// <summary>
        /// Builds the delegate that runs one active or passive cycle. The delegate copies the
        /// registry and reads app states under the mutex, releases it, and runs each provider in
        /// turn. In its finally block it queues the next cycle unless an unexpected error occurred.
        /// </summary>
        protected Action GetWorkPollerExecutionAction(PollerFrequencyValue pollerFrequency)
        {
            if (pollerFrequency != PollerFrequencyValue.Active && pollerFrequency != PollerFrequencyValue.Passive)
                throw new NotSupportedException($"Poller frequency '{pollerFrequency}' is not supported by this method.");

            // Captured when the delegate is built; if that source is cancelled afterwards, the
            // check after each provider sees it.
            var cancellationToken = this.GetCancellationTokenSource(pollerFrequency, Guid.Empty).Token;

            return async () =>
            {
                // Only the generic catch below clears this, so cancellation and per-provider
                // failures still lead to a re-queue.
                bool allowRequeue = true;

                var workPollProviders = new List<IWorkPollProvider>();
                
                PollerAppStateValue currentAppStates = PollerAppStateValue.Empty;

                bool isLocked = false;
                bool canContinue = true;
                try
                {
                    isLocked = await mutex.WaitAsync();

                    // Copies the registry under the mutex so that registrations made during the
                    // run do not change the list being enumerated. Providers added during a run
                    // wait for the next cycle.
                    if (pollerFrequency == PollerFrequencyValue.Active)
                        workPollProviders.AddRange(this.RegisteredActiveWorkPollProviders);
                    else if (pollerFrequency == PollerFrequencyValue.Passive)
                        workPollProviders.AddRange(this.RegisteredPassiveWorkPollProviders);

                    currentAppStates = await GetCurrentPollerAppStates();
                }
                catch (SafeMutexDeadlockException deadlockEx)
                {
                    // Only a deadlock reported by the mutex is handled here; the cycle is skipped
                    // for this turn.
                    this.Log().Warn(deadlockEx, "[SafeMutex] Deadlock encountered retrieving active work poller providers and current poller app states; aborting this execution run.");
                    canContinue = false;
                }
                finally
                {
                    if (isLocked)
                        mutex.Release();
                }

                // Returning here skips the re-queue in the finally block below, so after a
                // deadlock this cycle is queued again before returning.
                if (!canContinue)
                {
                    QueuePollWork(pollerFrequency);
                    return;
                }

                try
                {
                    System.Console.WriteLine($"[WorkPoller] Poll service starting for '{pollerFrequency}': {nameof(workPollProviders)}='{workPollProviders.Count()}'. {DateTime.Now}");

                    // The loop calls UnregisterWorkPollProvider, which waits on the same mutex, so
                    // the mutex is released before the loop starts.
                    foreach (var pollProvider in workPollProviders)
                    {
                        try
                        {
                            // ExecuteProviderTask catches its own errors, so exceptions reaching
                            // the catch below come from the steps after it.
                            await ExecuteProviderTask(pollProvider, currentAppStates);

                            // Scaled providers placed in the active or passive list are expired
                            // here by the same rule their own timers use.
                            if (pollProvider is WorkPollScaledProvider scaledProvider)
                            {
                                if (await scaledProvider.HasExpired())
                                {
                                    await UnregisterWorkPollProvider(scaledProvider.Id);
                                    System.Console.WriteLine("[WorkPoller] '" + scaledProvider.Name + "' work poll provider has expired.");
                                }
                            }

                            // Checked after each provider, so a cancellation lets the current
                            // provider finish and skips the rest. Returning still runs the finally
                            // block, which re-queues the cycle.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                System.Console.WriteLine($"[WorkPoller] Poll service '{pollerFrequency}' operations have been canceled and service has been re-queued.");

                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            // The failure is recorded on the provider, and the loop carries on
                            // with the next one.
                            pollProvider.RecordExecutionDetails(DateTime.Now, e.Message);

                            this.Log().Error(e, "Failed to execute work poll provider '" + pollProvider.Name + "': " + e.Message);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the run but keeps allowRequeue true, so the cycle is still
                    // queued again.
                    System.Console.WriteLine($"[WorkPoller] Poll service '{pollerFrequency}' operations have been canceled.");
                }
                catch (Exception e)
                {
                    // Any other error escaping the loop stops this frequency: nothing queues it
                    // again until QueuePollWork is called for it.
                    string message = $"Error occurred for '{pollerFrequency}' poll service.  The poll will not be re-queued.";
                    allowRequeue = false;

                    this.Log().Error(e, message);
                    System.Console.WriteLine("[WorkPoller] " + message);
                }
                finally
                {
                    // A normal run arms the next timer only here, so the interval starts after all
                    // providers have finished.
                    if (allowRequeue)
                    {
                        QueuePollWork(pollerFrequency);
                    }

                    System.Console.WriteLine($"[WorkPoller] All work poll providers completed for '{pollerFrequency}' poll service. {DateTime.Now}");
                }
            };
        }

        /// <summary>
        /// Returns true only when the provider's flags cover every flag in currentAppStates and its
        /// own predicate then answers true. A null provider or one with Empty flags never runs, and
        /// any exception counts as false.
        /// </summary>
        protected async Task<bool> CanWorkPollProviderTaskBeExecuted(IWorkPollProvider pollProvider, PollerAppStateValue currentAppStates)
        {
            var result = false;
            if (pollProvider == null || pollProvider.PollerAppStates == PollerAppStateValue.Empty)
                return result;

            try
            {
                // HasFlag needs every bit of currentAppStates to be set on the provider. Example:
                // AppFocused | UserAuthenticated | HasNetworkConnectivity passes for a provider
                // allowing AppFocused, AppPaused, UserAuthenticated and HasNetworkConnectivity,
                // but fails if HasNetworkConnectivity is missing.
                result = pollProvider.PollerAppStates.HasFlag(currentAppStates);
                if (showDebugInfo)
                    System.Console.WriteLine($"{this}.{nameof(CanWorkPollProviderTaskBeExecuted)}('{pollProvider.Name}'): currentAppStates='{currentAppStates}', providerStates='{pollProvider.PollerAppStates}', hasFlag='{result}' ...");

                // The predicate is awaited only after the flags match, so a provider's check does
                // not run in states it does not allow.
                if (result == true)
                    result = await pollProvider.CanExecuteProviderTask();

                if (showDebugInfo)
                    System.Diagnostics.Debug.WriteLine($"{this}.{nameof(CanWorkPollProviderTaskBeExecuted)}('{pollProvider.Name}'): {nameof(result)}='{result}' !");
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed check on whether provider task can be executed.");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs the provider's task when CanWorkPollProviderTaskBeExecuted allows it, and records
        /// the outcome: a timestamp with empty details on success, or the exception message on
        /// failure. Exceptions are logged, not rethrown, so a failing provider does not stop the
        /// caller's loop.
        /// </summary>
        protected async Task ExecuteProviderTask(IWorkPollProvider pollProvider, PollerAppStateValue currentAppStates)
        {
            try
            {
                var canBeExecuted = await CanWorkPollProviderTaskBeExecuted(pollProvider, currentAppStates);
                if (canBeExecuted)
                {
                    System.Console.WriteLine($"[WorkPoller] '{pollProvider.Name}' is starting execution of its provider task action ... {DateTime.Now}");
                    await pollProvider.ProviderTask();
                    System.Console.WriteLine($"[WorkPoller] '{pollProvider.Name}' successfully executed its provider task action. {DateTime.Now}");

                    // Recorded only after the task completes; for a scaled provider this also
                    // advances its execution count.
                    pollProvider.RecordExecutionDetails(DateTime.Now);
                }
                else
                {
                    if (showDebugInfo)
                        System.Console.WriteLine("[WorkPoller] '" + pollProvider.Name + "' is not allowed to run its provider task action at this time.");
                }
            }
            catch (Exception e)
            {
                // Failures are recorded too, so a scaled provider's count rises on errors as well.
                pollProvider.RecordExecutionDetails(DateTime.Now, e.Message);

                this.Log().Warn(e, "Failed to execute provider task action.");
            }
        }

        /// <summary>
        /// Called from the cancellation callback set up in GetCancellationTokenSource. For Active
        /// or Passive it cancels, disposes and clears the shared field, so the next
        /// GetCancellationTokenSource call creates a new source. For Scaled it cancels and disposes
        /// the provider's source but leaves the registry entry.
        /// </summary>
        protected async Task DeletePollWorkCancellationSource(PollerFrequencyValue pollerFrequency, Guid id)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("[WorkPoller] Deleting cancellation source for '{0}' work poll service ...", pollerFrequency);

            bool isLocked = false;
            try
            {
                isLocked = await mutex.WaitAsync();

                var reset = false;

                if (pollerFrequency == PollerFrequencyValue.Active)
                {
                    activePollCancellationToken.Cancel();
                    activePollCancellationToken.Dispose();
                    activePollCancellationToken = null;

                    reset = true;
                }
                else if (pollerFrequency == PollerFrequencyValue.Passive)
                {
                    passivePollCancellationToken.Cancel();
                    passivePollCancellationToken.Dispose();
                    passivePollCancellationToken = null;

                    reset = true;
                }
                else if (pollerFrequency == PollerFrequencyValue.Scaled)
                {
                    // Matched by Id. When no entry exists, the default pair has a null Key and
                    // nothing is done.
                    var provider = RegisteredScaledProviders.FirstOrDefault(a => a.Key.Id == id);
                    if (provider.Key != null)
                    {
                        provider.Value.Cancel();
                        provider.Value.Dispose();

                        reset = true;
                    }
                }
                else
                    throw new NotSupportedException($"Poller frequency '{pollerFrequency}' is not supported by this method.");

                if (reset)
                {
                    System.Diagnostics.Debug.WriteLine($"[WorkPoller] Cancellation source for '{pollerFrequency}' work poll service has been cancelled and disposed of.");
                }
            }
            finally
            {
                if (isLocked)
                    mutex.Release();
            }

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("[WorkPoller] Delete cancellation source for '{0}' work poll service completed.", pollerFrequency);
        }

        /// <summary>
        /// Combines one flag from each of three pairs: AppPaused or AppFocused, UserAuthenticated
        /// or UserNotAuthenticated, and HasNetworkConnectivity or HasNoNetworkConnectivity. A
        /// focused, signed-in, online app gives AppFocused | UserAuthenticated |
        /// HasNetworkConnectivity.
        /// </summary>
        protected async Task<PollerAppStateValue> GetCurrentPollerAppStates()
        {
            PollerAppStateValue result = PollerAppStateValue.Empty;
            try
            {
                if (foregroundTrackerService.IsAppBackgrounded)
                {
                    result = PollerAppStateValue.AppPaused;
                }
                else
                {
                    result = PollerAppStateValue.AppFocused;
                }

                var authState = await authenticationStateService.Get();
                var userState = authState.CurrentState();

                if (userState == AuthenticationState.Authenticated)
                {
                    result = result | PollerAppStateValue.UserAuthenticated;
                }
                else
                {
                    result = result | PollerAppStateValue.UserNotAuthenticated;
                }

                if (networkConnectivityService.InternetAccess == InternetAccess.Available)
                {
                    result = result | PollerAppStateValue.HasNetworkConnectivity;
                }
                else
                {
                    result = result | PollerAppStateValue.HasNoNetworkConnectivity;
                }
            }
            catch (Exception e)
            {
                // On failure the flags gathered so far are returned. For example, if
                // authenticationStateService.Get throws, the result is only AppFocused or
                // AppPaused.
                this.Log().Warn(e, "Failed to get app poller states.");
            }

            return result;
        }
    }
}
