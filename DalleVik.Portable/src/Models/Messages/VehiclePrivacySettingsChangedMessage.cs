namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Vehicle privacy settings changed message.
    /// </summary>
    public class VehiclePrivacySettingsChangedMessage
    {
        /// <summary>
        /// Gets or sets the vin.
        /// </summary>
        /// <value>The vin.</value>
        public string Vin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is telemetry disabled.
        /// </summary>
        /// <value><c>true</c> if this instance is telemetry disabled; otherwise, <c>false</c>.</value>
        public bool IsTelemetryDisabled { get; set; }

        /// <summary>
        /// The vehicle is identified by its VIN string only. isTelemetryDisabled is the new
        /// setting, so true means telemetry is now off for that VIN.
        /// </summary>
        public VehiclePrivacySettingsChangedMessage(string vin, bool isTelemetryDisabled)
        {
            Vin = vin;
            IsTelemetryDisabled = isTelemetryDisabled;
        }
    }
}
