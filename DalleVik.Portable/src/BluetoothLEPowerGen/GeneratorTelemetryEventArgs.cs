/*
 * Event arguments that carry one connected-telemetry reading through the standard .NET event
 * pattern.
 */
using System;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.BluetoothLEPowerGen
{
    public class GeneratorTelemetryEventArgs : EventArgs
    {
        public IConnectedTelemetry GeneratorTelemetry { get; set; }
        public GeneratorTelemetryEventArgs()
        {
        }
    }
}
