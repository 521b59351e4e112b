/*
 * Model of one telemetry gauge reading, copied field by field from a TelemetryUpdateContract in
 * the constructor. It reports the Telemetry operation with an Undefined command code, and its
 * expiration is always null.
 */
using System;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public class TelemetryUpdate : ITcuCommandUpdate
    {
        public string Vin { get; protected set; }
        public TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation => TcuSubscriptionArgs.TcuSubscriptionOperations.Telemetry;
        public VehicleCommandCodes CommandCode => VehicleCommandCodes.Undefined;
        public DateTime? Timestamp { get; protected set; } = null;
        public DateTime? ExpirationDateTime { get; protected set; } = null;
        
        public string GaugeName { get; protected set; }
        public double GaugeValue { get; protected set; }
        public string LogicalEventId { get; protected set; }
        
        public TelemetryUpdate(TelemetryUpdateContract telemetryUpdateContract)
        {
            ParseIncomingContract(telemetryUpdateContract);
        }

        /// <summary>
        /// The contract must not be null; its creation date becomes Timestamp and may be null, and
        /// no field is checked or converted on the way.
        /// </summary>
        protected void ParseIncomingContract(TelemetryUpdateContract telemetryUpdateContract)
        {
            Vin = telemetryUpdateContract.Vin;
            Timestamp = telemetryUpdateContract.CreationDate;
            GaugeName = telemetryUpdateContract.GaugeName;
            GaugeValue = telemetryUpdateContract.GaugeValue;
            LogicalEventId = telemetryUpdateContract.LogicalEventId;
        }
    }
}
