namespace Connected.Rider.Common.Contracts.Connected
{
    /// <summary>A generator's readings; the gauges match their keys against these property names.</summary>
    public class ConnectedGeneratorTelemetryData
    {
        public bool EngineTemperature { get; set; }
        public double PowerOutput { get; set; }
    }
}
