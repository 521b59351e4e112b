/*
 * Shared logic for ride-command home cards. It tracks the selected vehicle, its role policy, the
 * signed-in rider id and a persisted list of dismissed VINs, and it recomputes IsVisible whenever
 * one of these inputs changes. The setters chain together. Setting the policy or the rider id
 * calls UpdateOwnerProperties, which sets the owner flags, and each flag setter calls
 * UpdateIsVisible, which asks the overridable GetUpdatedIsVisible. UpdateAsync is the entry point
 * when the selection changes, while InitializeAsync only loads data. Subclasses supply the
 * persisted dismissed-VIN property and the Continue action, and they may add visibility
 * conditions.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using RoleService.Contracts;

namespace DalleVik.Portable.Models.HomePageCards.RideCommandPlus
{
    public abstract class RideCommandCardViewModelBase : BindableViewModelBase, IRideCommandCardViewModel
    {
        protected bool showDebugInfo;

        /// <summary>
        /// Shared by DismissAsync and ContinueAsync, so a tap on either one is ignored while the
        /// other is still awaiting.
        /// </summary>
        private bool isBusy;
        private bool isVisible;
        private Vehicle selectedVehicle;
        private bool isUserTheOwner;
        private bool hasOwner;
        private bool isUserGivenAnyConnectedVehiclePermission;
        private bool isConnectedVehicle;
        private bool isConnectedEligible;
        private VehiclePolicyContract selectedVehiclePolicy;
        private string currentRiderId;
        private System.Collections.Generic.IReadOnlyList<string> dismissedVins;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                {
                    return;
                }
                isVisible = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx DismissCommand { get; }
        public CommandEx ContinueCommand { get; }

        protected Vehicle SelectedVehicle
        {
            get => selectedVehicle;
            set
            {
                // An equal vehicle raises no notifications. Unlike the flag setters, this setter
                // does not recompute visibility; UpdateAsync does that afterwards.
                if (Equals(selectedVehicle, value))
                {
                    return;
                }
                selectedVehicle = value;
                RaisePropertyChanged(nameof(SelectedVehicleVin));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no vehicle or no VIN, and
        /// OnDismissAsync treats that as nothing to dismiss.
        /// </summary>
        protected string SelectedVehicleVin => SelectedVehicle?.Vin ?? string.Empty;

        /// <summary>
        /// Each flag setter stores its new value before calling UpdateIsVisible, so
        /// GetUpdatedIsVisible sees the new value. Setting the same value again skips both the
        /// recompute and the notification.
        /// </summary>
        protected bool IsUserTheOwner
        {
            get => isUserTheOwner;
            set
            {
                if (isUserTheOwner == value)
                {
                    return;
                }
                isUserTheOwner = value;
                UpdateIsVisible();
                RaisePropertyChanged();
            }
        }

        protected bool HasOwner
        {
            get => hasOwner;
            set
            {
                if (hasOwner == value)
                {
                    return;
                }
                hasOwner = value;
                UpdateIsVisible();
                RaisePropertyChanged();
            }
        }

        protected bool IsUserGivenAnyConnectedVehiclePermission
        {
            get => isUserGivenAnyConnectedVehiclePermission;
            set
            {
                if (isUserGivenAnyConnectedVehiclePermission == value)
                {
                    return;
                }
                isUserGivenAnyConnectedVehiclePermission = value;
                UpdateIsVisible();
                RaisePropertyChanged();
            }
        }

        protected bool IsConnectedVehicle
        {
            get => isConnectedVehicle;
            set
            {
                if (isConnectedVehicle == value)
                {
                    return;
                }
                isConnectedVehicle = value;
                UpdateIsVisible();
                RaisePropertyChanged();
            }
        }

        protected bool IsConnectedEligible
        {
            get => isConnectedEligible;
            set
            {
                if (isConnectedEligible == value)
                {
                    return;
                }
                isConnectedEligible = value;
                UpdateIsVisible();
                RaisePropertyChanged();
            }
        }

        protected RoleService.Contracts.VehiclePolicyContract SelectedVehiclePolicy
        {
            get => selectedVehiclePolicy;
            set
            {
                if (Equals(selectedVehiclePolicy, value))
                {
                    return;
                }
                // A policy change immediately recomputes HasOwner, IsUserTheOwner and the
                // permission flag, and each of these can in turn recompute IsVisible, up to three
                // times in all.
                selectedVehiclePolicy = value;
                UpdateOwnerProperties();
                RaisePropertyChanged();
            }
        }

        protected string CurrentRiderId
        {
            get => currentRiderId;
            set
            {
                // The comparison is ordinal, so ids that differ only in case count as different
                // and trigger an owner recompute.
                if (string.Equals(currentRiderId, value, StringComparison.Ordinal))
                {
                    return;
                }
                currentRiderId = value;
                UpdateOwnerProperties();
                RaisePropertyChanged();
            }
        }

        protected System.Collections.Generic.IReadOnlyList<string> DismissedVins
        {
            get => dismissedVins;
            set
            {
                // For ReadOnlyCollection values like the ones this class creates, a new list with
                // the same contents still counts as a change and recomputes visibility.
                if (Equals(DismissedVins, value))
                {
                    return;
                }
                dismissedVins = value;
                UpdateIsVisible();
                RaisePropertyChanged();
            }
        }

        protected IEventHub EventHub { get; }
        protected IRolesService RolesService { get; }
        protected IAuthenticationService AuthenticationService { get; }
        protected IThreadInvocationHelper ThreadInvocationHelper { get; }

        public RideCommandCardViewModelBase(
            IEventHub eventHub,
            IRolesService rolesService,
            IAuthenticationService authenticationService,
            IThreadInvocationHelper threadInvocationHelper)
        {
            EventHub = eventHub ?? throw new ArgumentNullException(nameof(eventHub));
            RolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            AuthenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            ThreadInvocationHelper = threadInvocationHelper ?? throw new ArgumentNullException(nameof(threadInvocationHelper));

            DismissCommand = new CommandEx(DismissAsync);
            ContinueCommand = new CommandEx(ContinueAsync);
        }

        public virtual async Task InitializeAsync()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// The order matters. Vehicle and policy are set first so the owner flags see them, then
        /// the connected flags are set. LoadDataAsync may then fill CurrentRiderId.
        /// UpdateOwnerProperties runs again explicitly because the policy setter may have used an
        /// older or missing rider id. The last visibility pass is queued through
        /// ThreadInvocationHelper.BeginInvoke rather than run inline.
        /// </summary>
        public virtual async Task UpdateAsync(Vehicle vehicle, VehiclePolicyContract vehiclePolicy)
        {
            SelectedVehicle = vehicle;
            SelectedVehiclePolicy = vehiclePolicy;
            IsConnectedVehicle = SelectedVehicle?.IsConnectedEquipment == true;
            IsConnectedEligible = SelectedVehicle?.IsConnectedEligible == true;

            await LoadDataAsync();
            UpdateOwnerProperties();
            ThreadInvocationHelper.BeginInvoke(() => UpdateIsVisible());
        }

        protected virtual Task UpdateCurrentRiderIdAsync()
        {
            // A missing profile gives a null rider id, which IsOwnedBy treats as not the owner.
            CurrentRiderId = AuthenticationService.CurrentAuthenticatedUserProfile?.RiderId;
            return Task.CompletedTask;
        }

        protected abstract Task OnContinueAsync(object args);

        protected virtual async Task OnDismissAsync(object args)
        {
            var vin = SelectedVehicleVin;

            if (string.IsNullOrEmpty(vin))
            {
                return;
            }

            // Re-reads the stored list instead of using DismissedVins, and appends the VIN only
            // when it is absent, so dismissing the same vehicle twice keeps one entry. For a
            // stored [A] and VIN B, the result is [A, B]. That list is written both to storage and
            // to DismissedVins, whose setter hides the card.
            var dismissedVinsPersistedProperty = await RetrievePersistedDismissedVinsAsync();

            var vins = dismissedVinsPersistedProperty.Value?.ToList() ?? new System.Collections.Generic.List<string>();

            if (!vins.Contains(vin))
            {
                vins.Add(vin);
            }

            dismissedVinsPersistedProperty.Value = DismissedVins = vins.AsReadOnly();
        }

        protected abstract Task<IPersisted<System.Collections.Generic.IReadOnlyList<string>>> RetrievePersistedDismissedVinsAsync();

        protected virtual bool IsDismissed(Vehicle vehicle)
        {
            // A null vehicle, an empty VIN or an empty dismissed list is never counted as
            // dismissed.
            if (!string.IsNullOrEmpty(vehicle?.Vin) && DismissedVins?.Any() == true)
            {
                return DismissedVins?.Contains(vehicle?.Vin) ?? false;
            }

            return false;
        }

        protected virtual bool IsOwned(RoleService.Contracts.VehiclePolicyContract vehiclePolicy)
        {
            if (!string.IsNullOrEmpty(vehiclePolicy?.OwnerGrant?.RiderId))
            {
                return true;
            }

            return false;
        }

        protected virtual bool IsOwnedBy(RoleService.Contracts.VehiclePolicyContract vehiclePolicy, string riderId)
        {
            // Both ids must be non-empty, so a null current rider never matches. The comparison
            // uses string ==, which is ordinal and case-sensitive.
            if (!string.IsNullOrEmpty(riderId) && !string.IsNullOrEmpty(vehiclePolicy?.OwnerGrant?.RiderId))
            {
                return vehiclePolicy?.OwnerGrant.RiderId == riderId;
            }

            return false;
        }

        protected virtual void UpdateOwnerProperties()
        {
            HasOwner = IsOwned(SelectedVehiclePolicy);
            IsUserTheOwner = IsOwnedBy(SelectedVehiclePolicy, CurrentRiderId);
            // RolesService is asked only when someone else owns the vehicle; an owner or an
            // unowned vehicle gives false without the call. This line reads the two flags set just
            // above it, so it must stay after them.
            IsUserGivenAnyConnectedVehiclePermission = HasOwner && !IsUserTheOwner
                && RolesService.HasAnyPermission(CurrentRiderId, PermissionKeys.KnownConnectedVehiclePermissions, SelectedVehiclePolicy);
        }

        protected virtual void UpdateIsVisible() => IsVisible = GetUpdatedIsVisible();

        /// <summary>
        /// Base rule: the vehicle is not dismissed, is connected and eligible, and the user holds
        /// none of the known connected-vehicle permissions. Subclasses add further conditions with
        /// &amp;&amp;.
        /// </summary>
        protected virtual bool GetUpdatedIsVisible()
            => !IsDismissed(SelectedVehicle)
            && IsConnectedVehicle && IsConnectedEligible
            && !IsUserGivenAnyConnectedVehiclePermission;

        /// <summary>
        /// Signed-in users get the stored list, or an empty one if nothing is stored, and the rider
        /// id is fetched only when none is held yet. Signed-out users get an empty list and a null
        /// rider id, which recomputes the owner flags through the CurrentRiderId setter.
        /// </summary>
        private async Task LoadDataAsync()
        {
            if (AuthenticationService.IsUserAuthenticated)
            {
                var dismissedVinsPersistedProperty = await RetrievePersistedDismissedVinsAsync();
                DismissedVins = dismissedVinsPersistedProperty.Value ?? new System.Collections.Generic.List<string>().AsReadOnly();

                if (string.IsNullOrEmpty(CurrentRiderId))
                {
                    await UpdateCurrentRiderIdAsync();
                }
            }
            else
            {
                DismissedVins = new System.Collections.Generic.List<string>().AsReadOnly();
                CurrentRiderId = null;
            }
        }

        /// <summary>
        /// The finally block resets isBusy even when OnDismissAsync throws, so a failure does not
        /// block later taps. The exception still propagates out of this method.
        /// </summary>
        private async Task DismissAsync(object args)
        {
            if (isBusy)
            {
                return;
            }

            try
            {
                isBusy = true;
                await OnDismissAsync(args);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Uses the same guard as DismissAsync: while busy, a second Continue or Dismiss is
        /// dropped, not queued.
        /// </summary>
        private async Task ContinueAsync(object args)
        {
            if (isBusy)
            {
                return;
            }

            try
            {
                isBusy = true;
                await OnContinueAsync(args);
            }
            finally
            {
                isBusy = false;
            }
        }
    }
}
