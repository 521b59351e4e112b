/*
 * Declares the link module's connection (connect, disconnect, connected flag and state-change
 * event), a version query, a text request sent with a timeout and an attempt count, and a reflash
 * progress value.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.BluetoothLink
{
    /// <summary>
    /// The Bluetooth link to the vehicle's data module (LinkDataHandler).
    /// </summary>
    public interface ILinkDataHandler
    {
        event EventHandler<LinkStateChangedEventArgs> LinkStateChanged;

        bool IsConnected { get; }

        double ReflashPercentComplete { get; }

        string Connect();

        bool Disconnect();

        Task<string> RequestVersion();

        Task<byte[]> RequestMessage(string message, int timeout, int attempts, string successMessage = null);

        byte[] BuildCleanMessageArray(string message);
    }
}
