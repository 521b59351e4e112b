/*
 * Declares the contract for active-alert state: events for alert and settings changes, properties
 * about the current alert notification, two commands, and async operations over alerts,
 * location-alert settings and status dialogs. Because it extends
 * IConnectedVehicleSummaryDataHandler, every implementer must also supply the summary-data order
 * value and both apply overloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;

namespace DalleVik.Portable.Services
{
    // An interface for this service feels a bit overkill, but it really is just a simple State machine handler.
    public interface IActiveAlertStateService : IConnectedVehicleSummaryDataHandler
    {
        // Events
        event EventHandler<IEnumerable<ConnectedVehicleActiveAlert>> OnActiveAlertsUpdated;
        /// <summary>
        /// Carries a single alert, whereas OnActiveAlertsUpdated carries a sequence of alerts.
        /// </summary>
        event EventHandler<ConnectedVehicleActiveAlert> OnSelectedVehicleActiveAlertUpdated;
        event EventHandler<Vehicle> OnLocationAlertsSettingsChanged;
        event EventHandler<bool> OnVehicleSecuritySettingsStatusApplied;

        // Properties
        NotificationTypeEnum? ActiveAlertNotificationType { get; }
        string ActiveAlertNotificationText { get; }

        bool IsActiveAlertDismissable { get; }
        bool IsActiveAlertTappable { get; }

        /// <summary>
        /// This is the only property in the interface with a setter; the others are read-only to
        /// consumers.
        /// </summary>
        string PoorConnectivityMessage { get; set; }

        bool AreLocationAlertsSupported { get; }

        /// <summary>
        /// Exposed as an ObservableCollectionEx, while OtherVehiclesWithActiveAlerts is only a
        /// plain IEnumerable.
        /// </summary>
        ObservableCollectionEx<ConnectedVehicleActiveAlert> ActiveAlerts { get; }
        ConnectedVehicleActiveAlert SelectedVehicleActiveAlert { get; }
        IEnumerable<ConnectedVehicleActiveAlert> OtherVehiclesWithActiveAlerts { get; }

        ICommand DismissActiveAlertCommand { get; }
        ICommand ActiveAlertTappedCommand { get; }

        bool IsAlertToggleEnabled(string vin);

        /// <summary>
        /// Takes any IGarageable and returns a bool. UpdateLocationAlertSettings needs a Vehicle
        /// and sets the location and bump flags separately.
        /// </summary>
        Task<bool> ToggleLocationAlerts(IGarageable garageMember);
        Task UpdateLocationAlertSettings(Vehicle vehicle, bool shouldSendLocationAlerts, bool shouldSendBumpAlerts);

        /// <summary>
        /// Both deleteActiveAlert here and dismissAlert on the next method default to true, so
        /// callers must pass false to opt out.
        /// </summary>
        Task DismissActiveAlert(ConnectedVehicleActiveAlert activeAlert, bool deleteActiveAlert = true);
        Task ExecuteActiveAlertAction(ConnectedVehicleActiveAlert activeAlert, bool dismissAlert = true);
        /// <summary>
        /// The vehicle parameter defaults to null.
        /// </summary>
        Task GetActiveAlertsForConnectedVehicles(Vehicle vehicle = null);

        ConnectedVehicleActiveAlert GetActiveAlertForVehicle(Vehicle vehicle);

        string GetAlertNotificationIcon(ConnectedVehicleActiveAlert activeAlert, Vehicle connectedVehicle);
        NavigationParameters GetDefaultPopupNavigationParameters(ConnectedVehicleActiveAlert activeAlert,
            Vehicle connectedVehicle);

        /// <summary>
        /// Identifies the vehicle by its vin string rather than by a Vehicle object.
        /// </summary>
        void ApplyIncomingAlertNotifications(string vin, IEnumerable<AlertNotification> alertNotifications);

        Task ShowIgnitionSecurity(Vehicle vehicle, VehicleIgnitionSecurityStatus ignitionSecurityStatus);
        Task ShowRemoteOperationsStatusDialog(RemoteOperation remoteOperation, string stateModifier = null);
        /// <summary>
        /// Overload that takes a command code and status instead of a RemoteOperation. In both
        /// overloads stateModifier is optional and defaults to null.
        /// </summary>
        Task ShowRemoteOperationsStatusDialog(VehicleCommandCodes commandCode, VehicleCommandStatuses status, string stateModifier = null);
    }
}
