/*
 * Declares a disposable service with winch in, out and stop commands, a synchronous connection
 * check, and asynchronous queries for winch presence, plow mode, VIN and firmware.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    public interface ITextProtocolCommunicationService : IDisposable
    {
        Task SendWinchInCommand();
        Task SendWinchOutCommand();
        Task SendWinchStopCommand();
        bool IsConnectedToVehicleOverBluetooth();

        Task<bool> IsWinchInstalled();

        Task<bool> IsInPlowMode();
        Task<string> GetVin();
        Task<string> GetFirmwareVersion();
    }
}
