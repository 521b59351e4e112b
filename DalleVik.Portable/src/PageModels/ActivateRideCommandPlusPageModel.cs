/*
 * Drives a page that walks the user through claiming the selected vehicle: a proximity poll, then
 * three polls of the claim service until it reports a given step, then a telemetry refresh, a
 * policy update and a success popup. OnLoading starts the chain through
 * ExecuteClaimProcessAndForget. Each step awaits the previous one and sets a StepNComplete flag,
 * whose setter raises the derived IsStepNCurrentStep and spinner properties for the view. Every
 * call shares one linked token built from two instance cancellation sources and an eight-minute
 * timer, so closing the page, the cancel or back command, or app sleep during a run stops the
 * polls. Failures end in ExecuteClaimProcessAsync, which maps each exception kind to a popup,
 * while recoverable service errors only set SoftErrorText on the main thread and polling
 * continues.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Exceptions.ProofOfPossession;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class ActivateRideCommandPlusPageModel : PageModelBase, IApplicationLifeCycleAware
    {
        /// <summary>
        /// Overall limit for the whole claim chain, 480000 ms = 8 minutes. ExecuteClaimProcessAsync
        /// arms it with CancelAfter just before step 1, so it covers all four steps together rather
        /// than each step.
        /// </summary>
        public const int ClaimTimeLimitInMs = 480000;
        /// <summary>
        /// Pause between poll attempts, 5 s. The delay is not given the cancellation token, so a
        /// cancel that lands during the pause is noticed only when the next loop pass checks the
        /// token.
        /// </summary>
        public const int PollFrequencyInMs = 5000;
        /// <summary>
        /// Values compared with the CurrentStep of each ClaimContinueAsync response;
        /// ContinueClaimAsync keeps polling until the service reports exactly the value passed in.
        /// Steps 2, 3 and 4 pass FirstKeyOn, FirstKeyOff and CompleteKeyCycle in that order.
        /// </summary>
        public const int FirstKeyOn = 1;
        public const int FirstKeyOff = 2;
        public const int CompleteKeyCycle = -1;

        private readonly INavigationService navigationService;
        private readonly IProofOfPossessionService proofOfPossessionService;
        private readonly IGarageService garageService;
        private readonly ILocationService locationService;
        private readonly Acr.UserDialogs.IUserDialogs userDialogs;
        private readonly IRolesService rolesService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IFeatureService featureService;
        private readonly IEventHub eventHub;

        /// <summary>
        /// Re-entrancy guard for HandleCancelAsync, so a double tap on cancel or back runs the
        /// cancel and the navigation once.
        /// </summary>
        private bool isBusy = false;
        /// <summary>
        /// Set by OnSleep when it cancels a running claim, read and cleared by OnResume.
        /// terminatedMessageOnResumeShown is never reset, so the backgrounded message appears at
        /// most once per page model instance.
        /// </summary>
        private bool showTerminatedMessageOnResume = false;
        private bool terminatedMessageOnResumeShown = false;
        /// <summary>
        /// True only while ExecuteClaimProcessAndForget is awaiting the chain; it blocks a second
        /// concurrent run and tells OnSleep whether there is anything to cancel.
        /// </summary>
        private bool isClaimProcessAndForgetInitiated = false;
        private bool showDebugInfo = false;

        // instance variables for a shared CancellationToken across the multi-step process claim
        private CancellationTokenSource cancelClaimCTS;
        /// <summary>
        /// Cancelled only by OnSleep, while cancelClaimCTS is cancelled by CancelClaim from
        /// OnClosing and the cancel and back commands. Both are created only when null, so a
        /// cancelled source stays in place for the life of this instance.
        /// </summary>
        private CancellationTokenSource backgroundedCancelClaimCTS;

        public ActivateRideCommandPlusPageModel(
            INetworkConnectivityService networkConnectivityService,
            IThreadInvocationHelper threadHelper,
            INavigationService navigationService,
            IProofOfPossessionService proofOfPossessionService,
            IGarageService garageService,
            ILocationService locationService,
            Acr.UserDialogs.IUserDialogs userDialogs,
            IRolesService rolesService,
            IFeatureService featureService,
            IEventHub eventHub)
        {
            this.networkConnectivityService = networkConnectivityService;
            this.threadHelper = threadHelper;
            this.navigationService = navigationService;
            this.proofOfPossessionService = proofOfPossessionService;
            this.garageService = garageService;
            this.locationService = locationService;
            this.userDialogs = userDialogs;
            this.rolesService = rolesService;
            this.featureService = featureService;
            this.eventHub = eventHub;
        }

        /// <summary>
        /// Set to true when step 2 finishes; nothing in this class sets it back to false.
        /// </summary>
        public bool VehicleOnAndConnected
        {
            get => vehicleOnAndConnected;
            set
            {
                if (vehicleOnAndConnected == value)
                    return;

                vehicleOnAndConnected = value;
                RaisePropertyChanged(nameof(VehicleOnAndConnected));
            }
        }
        private bool vehicleOnAndConnected = false;

        /// <summary>
        /// Non-empty text marks a recoverable poll error; the poll loops write it through the main
        /// thread. DisplaySoftErrorIndicator is raised too because it is computed from this value.
        /// </summary>
        public string SoftErrorText
        {
            get => softErrorText;
            set
            {
                if (string.Equals(softErrorText, value, StringComparison.Ordinal))
                    return;

                softErrorText = value;
                RaisePropertyChanged(nameof(DisplaySoftErrorIndicator));
                RaisePropertyChanged(nameof(SoftErrorText));
            }
        }
        private string softErrorText;
        public bool DisplaySoftErrorIndicator => !string.IsNullOrEmpty(SoftErrorText);

        /// <summary>
        /// The completion flags are set in order by ClaimStep1Async to ClaimStep4Async. Each setter
        /// raises every derived property that reads it, so one assignment refreshes the view's step
        /// highlighting and spinners.
        /// </summary>
        public bool Step1Complete
        {
            get => step1Complete;
            set
            {
                if (step1Complete == value)
                    return;

                step1Complete = value;
                RaisePropertyChanged(nameof(IsStep1CurrentStep));
                RaisePropertyChanged(nameof(IsStep2CurrentStep));
                RaisePropertyChanged(nameof(IsStep3CurrentStep));
                RaisePropertyChanged(nameof(ShowSpinner));
                RaisePropertyChanged(nameof(Step1Complete));
            }
        }
        private bool step1Complete = false;

        public bool Step2Complete
        {
            get => step2Complete;
            set
            {
                if (step2Complete == value)
                    return;

                step2Complete = value;
                RaisePropertyChanged(nameof(IsStep1CurrentStep));
                RaisePropertyChanged(nameof(IsStep2CurrentStep));
                RaisePropertyChanged(nameof(IsStep3CurrentStep));
                RaisePropertyChanged(nameof(Step2Complete));
            }
        }
        private bool step2Complete = false;

        public bool Step3Complete
        {
            get => step3Complete;
            set
            {
                if (step3Complete == value)
                    return;

                step3Complete = value;
                RaisePropertyChanged(nameof(IsStep2CurrentStep));
                RaisePropertyChanged(nameof(IsStep3CurrentStep));
                RaisePropertyChanged(nameof(Step3Complete));
            }
        }
        private bool step3Complete = false;

        public bool Step4Complete
        {
            get => step4Complete;
            set
            {
                if (step4Complete == value)
                    return;

                step4Complete = value;
                RaisePropertyChanged(nameof(IsStep3CurrentStep));
                RaisePropertyChanged(nameof(ShowSecondSpinner));
                RaisePropertyChanged(nameof(Step4Complete));
            }
        }
        private bool step4Complete = false;

        /// <summary>
        /// Lowercased bike word for the IND SKU, otherwise the generic lowercase vehicle string; it
        /// fills the placeholders of the step texts below.
        /// </summary>
        public string VehicleType => AppConfig.AppSku == AppSku.IND ? StringResources.Bike.ToLower() : StringResources.VehicleLowercase;

        /// <summary>
        /// The electric check comes before the IND SKU check, so an electric vehicle gets the EV
        /// text, which takes no format arguments.
        /// </summary>
        public string ActivateRideCommandPlusStep1
        {
            get
            {
                if (IsElectric)
                {
                    return StringResources.ActivateRideCommandPlusEVStep1;
                }
                else if (IsBike)
                {
                    return string.Format(StringResources.ActivateRideCommandPlusINDStep1, VehicleType, VehicleType, VehicleType);
                }
                else
                {
                    return string.Format(StringResources.ActivateRideCommandPlusStep1, VehicleType, VehicleType, VehicleType);
                }
            }
        }
        public string ActivateRideCommandPlusStep3 => IsBike ? string.Format(StringResources.ActivateRideCommandPlusINDStep3, VehicleType) : string.Format(StringResources.ActivateRideCommandPlusStep3, VehicleType);
        public string ActivateRideCommandPlusStep2And4 => IsBike ? string.Format(StringResources.ActivateRideCommandPlusINDStep2And4, VehicleType) : string.Format(StringResources.ActivateRideCommandPlusStep2And4, VehicleType);
        public string ActivateRideCommandPlusConfirmVehicleLocation => string.Format(StringResources.ActivateRideCommandPlusConfirmVehicleLocation, VehicleType);
        public string ActivateRideCommandPlus => string.Format(StringResources.ActivateRideCommandPlus, VehicleType);

        /// <summary>
        /// Step 1 stays current until both Step1Complete and Step2Complete are true. For example,
        /// after step 1 alone IsStep1CurrentStep is true and IsStep2CurrentStep false; after steps
        /// 1 and 2 only IsStep2CurrentStep is true; after 1 to 3 only IsStep3CurrentStep; after all
        /// four none of them.
        /// </summary>
        public bool IsStep1CurrentStep => !Step1Complete || !Step2Complete;
        public bool IsStep2CurrentStep => Step1Complete && Step2Complete && !Step3Complete;
        public bool IsStep3CurrentStep => Step1Complete && Step2Complete && Step3Complete && !Step4Complete;
        public Color ActiveBackgroundColor => AppConfig.AppSku.Equals(AppSku.IND) ? ColorPalette.GrayishRed : Color.AliceBlue;

        public bool ShowSpinner => Step1Complete;
        public bool ShowSecondSpinner => Step4Complete;

        /// <summary>
        /// Both commands run HandleCancelAsync; the getter builds a new CommandEx on every read.
        /// </summary>
        public CommandEx CancelCommand => new CommandEx(HandleCancelAsync);
        public CommandEx BackCommand => new CommandEx(HandleCancelAsync);

        public bool IsElectric
        {
            get => isElectric;
            set
            {
                if (isElectric == value)
                    return;

                isElectric = value;
                RaisePropertyChanged(nameof(ActivateRideCommandPlusStep1));
                RaisePropertyChanged(nameof(IsElectric));
            }
        }

        public bool IsBike => AppConfig.AppSku == AppSku.IND;

        public bool HasConnectivity
        {
            get => hasConnectivity;
            set
            {
                if (hasConnectivity == value)
                    return;

                hasConnectivity = value;
                RaisePropertyChanged(nameof(HasConnectivity));
            }
        }

        /// <summary>
        /// Set in OnNavigatingTo from the garage service. The setter also raises
        /// SelectedVehicleVIN, which every claim request and popup parameter reads.
        /// </summary>
        protected Vehicle SelectedVehicle
        {
            get => selectedVehicle;
            set
            {
                if (Equals(selectedVehicle, value))
                    return;

                selectedVehicle = value;
                RaisePropertyChanged(nameof(SelectedVehicleVIN));
                RaisePropertyChanged(nameof(SelectedVehicle));
            }
        }
        protected string SelectedVehicleVIN => SelectedVehicle?.Vin;

        private bool hasConnectivity = true;
        private bool isElectric = false;
        private Vehicle selectedVehicle;

        /// <summary>
        /// Whether the vehicle policy already names an owner rider. It is filled in OnNavigatingTo,
        /// passed to every popup, and used by HandleGoBackAsync to pick its branch.
        /// </summary>
        protected bool HasOwner
        {
            get => hasOwner;
            set
            {
                if (hasOwner == value)
                    return;

                hasOwner = value;
                RaisePropertyChanged(nameof(HasOwner));
            }
        }
        private bool hasOwner;

        /// <summary>
        /// Throws ArgumentException when the garage selection is not a Vehicle or has no VIN,
        /// because every later request and popup is keyed on the VIN.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            // by the nature of this screen, it always requires a selected vehicle to continue
            SelectedVehicle = (garageService.SelectedGarageMember as Vehicle) ?? throw new ArgumentException("No Selected Vehicle Member Found!");

            if (string.IsNullOrEmpty(SelectedVehicleVIN))
            {
                throw new ArgumentException("No vin found for Vehicle " + (SelectedVehicle.Name ?? SelectedVehicle.GuidKey));
            }

            // The electric flag comes from the ToString form of the "electric" entry in
            // AdditionalProperties. "true" or "True" sets IsElectric, while a missing entry or a
            // value such as "1" that bool.TryParse rejects leaves IsElectric as it was.
            if (SelectedVehicle.AdditionalProperties != null
                && SelectedVehicle.AdditionalProperties.TryGetValue("electric", out var isElectricValue)
                && bool.TryParse(isElectricValue?.ToString(), out var isElectricParsed))
            {
                IsElectric = isElectricParsed;
                RaisePropertyChanged(nameof(ActivateRideCommandPlusStep1));
            }

            // DoesVehicleHaveAnOwnerAsync throws on an empty VIN, which the check above already
            // rules out.
            HasOwner = await DoesVehicleHaveAnOwnerAsync(SelectedVehicleVIN);
        }

        /// <summary>
        /// Shows the tab bar that OnAppearing hid and cancels the user cancellation source, which
        /// stops any running poll at its next token check.
        /// </summary>
        public override Task OnClosing()
        {
            eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));

            CancelClaim();

            return base.OnClosing();
        }

        /// <summary>
        /// Creates the shared sources, then starts the claim without awaiting it (async void), so
        /// loading returns while polling runs.
        /// </summary>
        public override Task OnLoading(object parameter = null)
        {
            EnsureSharedCancellationTokenSources();
            ExecuteClaimProcessAndForget();
            return base.OnLoading(parameter);
        }

        /// <summary>
        /// Reads connectivity once and then follows changes. OnDisappearing removes the handler, so
        /// each appear and disappear pair adds and removes one subscription.
        /// </summary>
        public override Task OnAppearing()
        {
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            networkConnectivityService.InternetAccessChanged += InternetAccessChangedHandler;

            eventHub.Publish(new TabBarMessage(TabBarMessageType.HideTabBar));
            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            networkConnectivityService.InternetAccessChanged -= InternetAccessChangedHandler;

            return base.OnDisappearing();
        }

        /// <summary>
        /// Backgrounding the app cancels the claim only when a run is in progress and the
        /// background source is still live. The flag set here makes OnResume show the
        /// stopped-in-background popup. Errors are logged and swallowed.
        /// </summary>
        public void OnSleep()
        {
            try
            {
                if (backgroundedCancelClaimCTS?.IsCancellationRequested == false 
                    && isClaimProcessAndForgetInitiated)
                {
                    backgroundedCancelClaimCTS?.Cancel();
                    showTerminatedMessageOnResume = true;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "[PoP] Failed to cancel the claim process on app sleep");
            }
        }

        /// <summary>
        /// This is an async void lifecycle callback, so an escaping exception would reach no
        /// caller, and failures are logged here. The popup runs on the main thread. The request
        /// flag is cleared in finally whether or not the popup showed, while
        /// terminatedMessageOnResumeShown is set only on success.
        /// </summary>
        public async void OnResume()
        {
            if (showTerminatedMessageOnResume && !terminatedMessageOnResumeShown)
            {
                try
                {
                    await threadHelper.InvokeOnMainThreadAsync(() => HandleGenericTerminatedErrorMessageAsync(StringResources.VehicleClaimStoppedBackgroundedErrorMessage));
                    terminatedMessageOnResumeShown = true;
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "[PoP] Failed to prompt the user for cancelled claim process on app resume");
                }
                finally
                {
                    showTerminatedMessageOnResume = false;
                }
            }
        }

        ///
        /// NOTES ON CLAIM STEPS
        ///
        /// Step1: checks every few seconds for being close enough to the vehicle to proceed (within 10 metres)
        /// Step2: checks every few seconds for the completion of Key-On/Key-Off sequence (completes once 1st Key-On, Key-Off and 2nd Key-On have been received by the service)
        /// Step3: checks every few seconds for the completion of Key-Off (completes once the final Key-Off is received by the service); excludes 1st Key-On sequence which can take several minutes
        /// Step4: completes once the sequence of seven presses of the 'UTILITY' button completes; will return within seconds
        ///
        /// Combined the four steps add up to be the full process of claim
        ///
        /// For the user, the final three steps are indistinguishable in the process, as the messaging is identical
        ///
        /// The only messages in this process are for the initial proximity checks (Step1) and the final Claim Successful (Step4)
        ///
        /// NOTE: for all intents and purposes this entire workflow is a SINGULAR workflow -- the user only expects one workflow
        /// to execute (for not only them, but the utilities screen, and the vehicle itself) --- allowing additional executions will
        /// potentially yield issues that will be difficult to track down
        ///

        public virtual async void ExecuteClaimProcessAndForget()
        {
            // A second call while a run is in progress returns immediately, keeping the
            // single-workflow rule in the note above. The flag is reset in finally, so a later
            // call can start a new run once this one ends.
            if (isClaimProcessAndForgetInitiated)
                return;

            try
            {
                isClaimProcessAndForgetInitiated = true;

                // ExecuteClaimProcessAsync turns its known failures into popups. Anything that
                // still escapes, such as a throwing popup navigation, is only logged here because
                // this async void method has no caller to report to.
                await ExecuteClaimProcessAsync();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"[PoP] Failed to process claim - step1: {Step1Complete} - step2: {Step2Complete} - step3: {Step3Complete} - step4: {Step4Complete}");
            }
            finally
            {
                isClaimProcessAndForgetInitiated = false;
            }
        }

        /// <summary>
        /// The steps run strictly in sequence, and each uses the ProofOfPossessionClaimRequest from
        /// step 1, which carries the VIN, location and ProcessId. The linked token cancels when the
        /// user cancels, the app sleeps, or the 8-minute timer fires. Success continues with a
        /// telemetry refresh, a policy update and the success popup.
        /// </summary>
        public virtual async Task ExecuteClaimProcessAsync()
        {
            EnsureSharedCancellationTokenSources();

            var timeoutCTS = new CancellationTokenSource();
            var timeoutToken = timeoutCTS.Token;

            // Cancelling any one of the three sources cancels linkedToken, and linkedToken is what
            // every step and service call receives.
            var timeoutControlCTS = CancellationTokenSource.CreateLinkedTokenSource(cancelClaimCTS.Token, backgroundedCancelClaimCTS.Token, timeoutToken);
            var linkedToken = timeoutControlCTS.Token;

            try
            {
                // The timer starts here, so the limit counts from the first proximity poll.
                timeoutCTS.CancelAfter(ClaimTimeLimitInMs);
                var claimRequest = await ClaimStep1Async(linkedToken);

                await ClaimStep2Async(claimRequest, linkedToken);

                await ClaimStep3Async(claimRequest, linkedToken);

                await ClaimStep4Async(claimRequest, linkedToken);

                await garageService.UpdateConnectedTelemetry(garageService.SelectedGarageMember);

                await HandleSuccessfulActivationAsync();
            }
            catch (LocationServiceNotEnabledException ex)
            {
                // The location failures are raised by ClaimStep1Async before any network call, and
                // each gets its own popup text.
                this.Log().Error(ex, "[PoP] Failed to start process claim - location disabled");
                await HandleGenericTerminatedErrorMessageAsync(StringResources.LocationServicesDisabledMessage);
            }
            catch(InvalidCurrentLocationException ex)
            {
                this.Log().Error(ex, "[PoP] Failed to start process claim - user's current location is not valid");
                await HandleGenericTerminatedErrorMessageAsync(StringResources.LocationPermissionRationale);
            }
            catch (ProofOfPossessionClaimTerminatedServiceException popctse)
            {
                // A terminal service response; HandleClaimTerminatedExceptionAsync picks the popup
                // from its FailureCode.
                this.Log().Error(popctse, $"[PoP] Process claim terminated - {popctse.Message}");
                await HandleClaimTerminatedExceptionAsync(popctse);
            }
            catch (OperationCanceledException ce)
            {
                // NOTE: due to a known .NET Xamarin.Android.Net.AndroidClientHandler current issue, 
                // (https://github.com/xamarin/Xamarin.Android/blob/xamarin-android-d16-10/src/Mono.Android/System.Net.Http/AndroidMessageHandler.cs#L1821)
                // accounting for System.OperationCanceledException with a .TimedOut == true is the only way to capture
                // HttpClient False Positive Timeout Errors thrown from a CancellationTokenSource.CancelAfter() call
                if (ce.CancellationToken == timeoutToken || timeoutCTS.IsCancellationRequested)
                {
                    // The timeout popup is shown whether the exception carried the timeout token
                    // itself or another token while the timer had fired.
                    await NavigateToPopupAsync<ActivationTimeoutPopupPageModel>();
                }
                else if (!backgroundedCancelClaimCTS.IsCancellationRequested
                    && !timeoutCTS.IsCancellationRequested
                    && !cancelClaimCTS.IsCancellationRequested
                    && !backgroundedCancelClaimCTS.IsCancellationRequested)
                {
                    // Reached only when none of the three sources is cancelled, so the
                    // cancellation came from elsewhere. A user or background cancellation matches
                    // neither branch and ends here without a popup.
                    this.Log().Error(ce, $"[PoP] Failed to process claim - step1: {Step1Complete} - step2: {Step2Complete} - step3: {Step3Complete} - step4: {Step4Complete}");
                    await HandleGenericTerminatedErrorMessageAsync();
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including a failed telemetry refresh or policy update after
                // step 4, opens the generic terminated popup with no message key.
                this.Log().Error(ex, $"[PoP] Failed to process claim - step1: {Step1Complete} - step2: {Step2Complete} - step3: {Step3Complete} - step4: {Step4Complete}");
                await HandleGenericTerminatedErrorMessageAsync();
            }
        }

        public virtual async Task<ProofOfPossessionClaimRequest> ClaimStep1Async(CancellationToken cancellationToken = default)
        {
            // The checks run in this order: location services off throws
            // LocationServiceNotEnabledException, then an invalid current location throws
            // InvalidCurrentLocationException. Only after both pass does polling start on a
            // background thread.
            if (!locationService.IsLocationServiceEnabled())
            {
                throw new LocationServiceNotEnabledException();
            }
            else if (!locationService.HasValidCurrentLocation())
            {
                throw new InvalidCurrentLocationException();
            }
            else
            {
                var response = await threadHelper.InvokeOnBackgroundThread(() => PollUserProximityAsync(cancellationToken));
            
                // Set after the await returns, so the step counts as done only once the service
                // has accepted a claim.
                Step1Complete = true;

                return response;
            }
        }

        public virtual async Task ClaimStep2Async(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
            // Polls until the service reports FirstKeyOn as its current step; after that the
            // vehicle is marked on and connected for the view.
            await threadHelper.InvokeOnBackgroundThread(() => ContinueClaimAsync(request, FirstKeyOn, cancellationToken));
            
            Step2Complete = true;
            VehicleOnAndConnected = true;
        }

        public virtual async Task ClaimStep3Async(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
            // Same poll as step 2, waiting for FirstKeyOff.
            await threadHelper.InvokeOnBackgroundThread(() => ContinueClaimAsync(request, FirstKeyOff, cancellationToken));

            Step3Complete = true;
        }

        public virtual async Task ClaimStep4Async(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
            // Waits for CompleteKeyCycle; the Step4Complete setter then also raises
            // ShowSecondSpinner.
            await threadHelper.InvokeOnBackgroundThread(() => ContinueClaimAsync(request, CompleteKeyCycle, cancellationToken));
           
            Step4Complete = true;
        }

        /// <summary>
        /// Polls the claim endpoint with a fresh location on each pass until the service returns a
        /// non-null response. It then returns the request stamped with that response's ProcessId
        /// for the continue calls. Terminated and cancellation exceptions end the loop, claim error
        /// exceptions set soft error text, and any other exception is swallowed before the loop
        /// retries after 5 s.
        /// </summary>
        protected virtual async Task<ProofOfPossessionClaimRequest> PollUserProximityAsync(CancellationToken cancellationToken = default)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // The location is read again on every pass, so a user moving toward the
                    // vehicle is checked with a new position on the next request.
                    var positionDetail = locationService.GetCurrentLocation();
                    var request = new ProofOfPossessionClaimRequest { Vin = SelectedVehicleVIN, UserLocation = positionDetail };
                    var response = await proofOfPossessionService.ClaimAsync(request, cancellationToken);

                    // short circuit cancellation
                    cancellationToken.ThrowIfCancellationRequested();

                    if (response != null) // NOTE: if we receive a valid response we succceed and return the processId in the request that was used
                    {
                        // Later ContinueClaimAsync calls send this same request object, so the
                        // ProcessId stored here ties them to this claim.
                        request.ProcessId = response.ProcessId;

                        // clear any displaying error, if there is one
                        if (!string.IsNullOrEmpty(SoftErrorText))
                        {
                            // Checked again so that a run cancelled while the request was in
                            // flight stops before dispatching to the main thread.
                            cancellationToken.ThrowIfCancellationRequested();

                            // NOTE: minimize dispatch maintaining this in the background
                            await threadHelper.InvokeOnMainThreadAsync(() =>
                            {
                                SoftErrorText = null;
                            });
                        }

                        return request;
                    }
                }
                catch (ProofOfPossessionClaimTerminatedServiceException)
                {
                    // NOTE: FOR ALL INTENTS AND PURPOSES, IF THE BACKEND RESPONDS WITH A 4XX CODE WE MUST TERMINATE THIS PROCESS ASAP
                    throw;
                }
                catch (ProofOfPossessionClaimErrorServiceException popcese)
                {
                    // NOTE: if we receive a ProofOfPossessionClaimErrorServiceException exception from the service
                    // convert it into a displayable pretty value (these result whenever the vehicle or user are not yet close enough)
                    cancellationToken.ThrowIfCancellationRequested();

                    // NOTE: minimize dispatch maintaining this in the background
                    await threadHelper.InvokeOnMainThreadAsync(() =>
                    {
                        SoftErrorText = proofOfPossessionService.GetSoftErrorText(popcese);
                    });
                }
                catch (OperationCanceledException)
                {
                    // NOTE: short circuit any cancellations happening (including backgrounding execution)
                    throw;
                }
                catch { }

                // Reached after a null response, a soft error or a swallowed exception. For
                // example, a user still out of range sees the soft error text, and the next
                // request goes out about 5 s later plus the request time.
                await Task.Delay(PollFrequencyInMs);
            }

        }

        /// <summary>
        /// Polls ClaimContinueAsync until the response's CurrentStep equals currentServiceStep.
        /// Only ProofOfPossessionClaimErrorServiceException is caught and turned into soft error
        /// text. Terminated, cancellation and all other exceptions leave the loop and reach
        /// ExecuteClaimProcessAsync, unlike in the proximity poll, which swallows unknown errors.
        /// </summary>
        protected virtual async Task ContinueClaimAsync(ProofOfPossessionClaimRequest request, int currentServiceStep, CancellationToken cancellationToken = default)
        {
            while (true)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var response = await proofOfPossessionService.ClaimContinueAsync(request, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    // A null response or a different CurrentStep is not an error, so the loop
                    // waits and asks again. For example, step 3, which waits for FirstKeyOff (2),
                    // keeps polling while the service reports any other value such as 1.
                    if (response != null && response.CurrentStep == currentServiceStep)
                    {
                        // clear any displaying error, if there is one
                        if (!string.IsNullOrEmpty(SoftErrorText))
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // NOTE: minimize dispatch maintaining this in the background
                            await threadHelper.InvokeOnMainThreadAsync(() =>
                            {
                                SoftErrorText = null;
                            });
                        }

                        return;
                    }
                }
                catch (ProofOfPossessionClaimErrorServiceException popcese)
                {
                    // NOTE: if we receive a ProofOfPossessionClaimErrorServiceException exception from the service
                    // convert it into a displayable pretty value (these result whenever the vehicle or user are not yet close enough)
                    cancellationToken.ThrowIfCancellationRequested();

                    // NOTE: minimize dispatch maintaining this in the background
                    await threadHelper.InvokeOnMainThreadAsync(() =>
                    {
                        SoftErrorText = proofOfPossessionService.GetSoftErrorText(popcese);
                    });
                }

                // otherwise potentially an earlier or concurrent step is finishing slower then the next one
                // so we allow this to continue
                await Task.Delay(PollFrequencyInMs);
            }
        }

        /// <summary>
        /// Clears the vehicle's location error flag, calls UpdateVehiclePolicy with the VIN and
        /// true, and then opens the success popup with the vehicle added to the parameters.
        /// NavigateToPopupAsync adds the VIN and the owner flag.
        /// </summary>
        private async Task HandleSuccessfulActivationAsync()
        {
            if (SelectedVehicle != null)
            {
                SelectedVehicle.HasLocationError = false;
            }

            await rolesService.UpdateVehiclePolicy(SelectedVehicleVIN, true);

            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(nameof(SelectedVehicle), SelectedVehicle);

            await NavigateToPopupAsync<ActivationSuccessPopupPageModel>(navigationParameters);
        }

        /// <summary>
        /// Every popup from this page goes through here. VehicleVin and HasOwner are added unless
        /// the caller already set them, and a failed navigation shows the generic alert instead of
        /// throwing.
        /// </summary>
        private async Task NavigateToPopupAsync<T>(INavigationParameters navParams = null)
            where T : RGPopupPageModelBase
        {
            if (navParams == null)
            {
                navParams = new NavigationParameters();
            }

            if (!navParams.ContainsKey("VehicleVin"))
            {
                navParams.Add("VehicleVin", SelectedVehicleVIN);
            }

            if (!navParams.ContainsKey("HasOwner"))
            {
                navParams.Add("HasOwner", HasOwner);
            }

            var result = await navigationService.NavigateToPopup<T>(navParams);

            if (!result.Success)
            {
                await HandleFailedNavigationAsync(exception: result.Exception);
            }
        }

        /// <summary>
        /// Both branches first try to return to RideCommandPlusActivationClaimOwnerPageModel. Only
        /// the second branch falls back to HomePageModel, when that page is not on the stack
        /// (PageNotFoundNavException). Any remaining failure shows the navigation alert.
        /// </summary>
        private async Task HandleGoBackAsync()
        {
            INavigationResult result;
            if (HasOwner && featureService.IsRiderAccessEnabled())
            {
                result = await navigationService.GoBackTo<RideCommandPlusActivationClaimOwnerPageModel>();
            }
            else
            {
                result = await navigationService.GoBackTo<RideCommandPlusActivationClaimOwnerPageModel>();
                if (!result.Success && result.Exception is PageNotFoundNavException)
                {
                    result = await navigationService.GoBackTo<HomePageModel>();
                }
            }

            if (result is not null && !result.Success)
            {
                await HandleFailedNavigationAsync(exception: result.Exception);
            }
        }

        /// <summary>
        /// Runs on each connectivity change while the page is visible, between OnAppearing and
        /// OnDisappearing.
        /// </summary>
        private void InternetAccessChangedHandler(object sender, InternetAccess e) => HasConnectivity = e.CanMakeNetworkCall();

        /// <summary>
        /// Cancels first, so the running claim is signalled before navigating away, and isBusy
        /// drops repeated taps until the navigation finishes.
        /// </summary>
        private async Task HandleCancelAsync()
        {
            if (isBusy)
                return;

            try
            {
                isBusy = true;
                CancelClaim();
                await HandleGoBackAsync();
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// The message and icon keys are added only when non-empty, so a caller passing neither
        /// sends just the VIN and owner flag.
        /// </summary>
        private Task HandleGenericTerminatedErrorMessageAsync(string message = null, string iconSource = null)
        {
            var navigationParameters = new NavigationParameters();

            if (!string.IsNullOrEmpty(message))
            {
                navigationParameters.Add("ErrorMessageText", message);
            }

            if (!string.IsNullOrEmpty(iconSource))
            {
                navigationParameters.Add("ErrorIconSource", iconSource);
            }

            return NavigateToPopupAsync<ActivationGenericTerminatedPopupPageModel>(navigationParameters);
        }

        /// <summary>
        /// Fills in the generic title and message when none are given, logs the exception if there
        /// is one, and shows an OK alert. A failing dialog is logged and swallowed, so this handler
        /// does not throw back into the claim flow.
        /// </summary>
        private async Task HandleFailedNavigationAsync(string title = null, string message = null, Exception exception = null)
        {
            try
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = StringResources.GenericErrorTitle;
                }

                if (string.IsNullOrEmpty(message))
                {
                    message = StringResources.GenericNavigationError;
                }

                if (exception is not null)
                {
                    this.Log().Error(exception, "[PoP] Handling Failed Navigation Errored");
                }

                await userDialogs.AlertAsync(message, title, StringResources.OkString);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "[PoP] Handling Failed Navigation Errored: Dialog Failed");
            }
        }

        /// <summary>
        /// Maps the service's FailureCode. DeviceOperationInProgress opens its own popup,
        /// DeviceNotEligible shows the not-eligible text with the warning icon, and any other code
        /// shows the exception's TerminationErrorText in the generic popup.
        /// </summary>
        private async Task HandleClaimTerminatedExceptionAsync(ProofOfPossessionClaimTerminatedServiceException popctse)
        {
            // do this only if explicitly matching the exception code; otherwise the terminated message popup
            switch (popctse?.FailureCode)
            {
                case "DeviceOperationInProgress":
                    await NavigateToPopupAsync<DeviceOperationInProgressPopupPageModel>();
                    break;
                case "DeviceNotEligible":
                    await HandleGenericTerminatedErrorMessageAsync(StringResources.ActivateRideCommandPlusDeviceNotEligibleText, "IconWarningTriangle.png");
                    break;
                default:
                    await HandleGenericTerminatedErrorMessageAsync(popctse.TerminationErrorText);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the policy has an OwnerGrant with a non-empty RiderId; a null
        /// policy or grant gives false. An empty VIN throws ArgumentNullException.
        /// </summary>
        private async Task<bool> DoesVehicleHaveAnOwnerAsync(string vin)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentNullException(nameof(vin));
            }

            var vehiclePolicy = await rolesService.GetVehiclePolicy(vin);

            if (string.IsNullOrEmpty(vehiclePolicy?.OwnerGrant?.RiderId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ??= creates each source only when it is null; an existing source is kept whether or not
        /// it has been cancelled.
        /// </summary>
        private void EnsureSharedCancellationTokenSources()
        {
            cancelClaimCTS ??= new CancellationTokenSource();
            backgroundedCancelClaimCTS ??= new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels only the user source, and skips it when it is missing or already cancelled;
        /// backgroundedCancelClaimCTS is cancelled only by OnSleep.
        /// </summary>
        private void CancelClaim()
        {
            if (cancelClaimCTS?.IsCancellationRequested == false)
            {
                cancelClaimCTS?.Cancel();
            }
        }
    }
}
