/*
 * Telemetry from a connected vehicle, carrying its equipment ID, serial number and app SKU. The
 * readings are available as a sequence or a keyed dictionary, with a nullable latest timestamp.
 */
using System;
using System.Collections.Generic;

using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Models
{
    public interface IConnectedTelemetry
    {
        string EquipmentId { get; }
        string SerialNumber { get; }
        AppSku AppSku { get; }

        IEnumerable<TelemetryReading> Values { get; }

        IDictionary<string, object> TelemetryDictionary();
        DateTime? MostRecentTelemetryTimestamp();
    }
}
