using DalleVik.Portable.Converters;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// An enum indicating the type of a notification
	/// </summary>
	[JsonConverter(typeof(TolerantEnumConverter))]
	public enum NotificationTypeEnum
	{
		/// <summary>
		/// Unknown. Not Specified
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Post ride report
		/// </summary>
		PostRideReport = 1,

		/// <summary>
		/// Geofence Breach Alert
		/// </summary>
		GeofenceBreach = 2,

		/// <summary>
		/// Bump Alert
		/// </summary>
		BumpAlert = 3,

		/// <summary>
		/// Location Status Alert
		/// </summary>
		LocationStatusAlert = 4,

        ///<summary>
        ///Security Setting Change Pending
        /// </summary>
        SecuritySettingChangePending = 5,


        /// <summary>
        /// Mileage Based Maintenance
        /// </summary>
        MileageBasedMaintenance = 6,

        /// <summary>
        /// Members from here on have no summary. Values run without gaps from 0 to 29. Keep
        /// existing numbers fixed, since anything stored or sent as a number maps to the member
        /// with that value.
        /// </summary>
        DiagnosticTroubleCode = 7,

        TalvitraDeviceInstalled = 8,

        TalvitraDeviceRemoved = 9,

        LowBattery = 10,

        PreHibernationAlert = 11,

        EvLowBattery = 12,

        EvVeryLowBattery = 13,

        EvCriticalLowBattery = 14,

        Geofence = 15,

        OtaUpdate = 16,

        SosAlert = 17,

        Legacy = 18,

        PrivacySettingsChanged = 19,

        ContactDeclined = 20,

        IgnitionSecurityUpdated = 21,
        
        IgnitionSecurityUpdateFailed = 22,

        NetworkIssue = 23,

        RemoteWakeIsProcessing = 24,

        RemoteWakeIsLimited = 25,

        RemoteWakePreventedByBattery = 26,

        RemoteWakePreventedByTooManyRequests = 27,

        RemoteWakePreventedByConnection = 28,

        RemoteWakeFailed = 29,

        IgnitionSecyrityUpdateInProgress = 30,

        /// <summary>
        /// Add new kinds after this one, starting at the next free number, 32.
        /// </summary>
        SecuritySettingChangeInProgress = 31,
    }
}
