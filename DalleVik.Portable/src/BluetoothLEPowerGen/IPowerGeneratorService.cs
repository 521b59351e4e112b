/*
 * Extends the BLE device service with generator telemetry start and stop, each returning a bool,
 * and power toggling for a Generator.
 */
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.BluetoothLEPowerGen
{
    public interface IPowerGeneratorService : IBluetoothLEService
    {
        Task<bool> StartReadingTelemetryUpdates(Generator generator);

        Task<bool> StopReadingTelemetryUpdates(Generator generator);

        Task ToggleGeneratorPower(Generator generator);
    }
}
