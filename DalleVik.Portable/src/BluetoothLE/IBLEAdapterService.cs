/*
 * Declares a wrapper over the Plugin.BluetoothLE adapter: scanning into an observable ScanResults
 * collection, looking up known devices by Guid, discovering services and characteristics, reading,
 * subscribing to and writing characteristic values addressed by device and characteristic UUID
 * strings, disconnecting, and filtering diagnostic text by level into an output event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.BluetoothLE;

namespace DalleVik.Portable.BluetoothLE
{
    public interface IBLEAdapterService
    {
        IAdapter BLEAdapter { get; }

        ObservableCollection<IDevice> ScanResults { get; }

        List<BLEAdapterService.DiagnosticLevelValue> DiagnosticLevels { get; }

        event EventHandler<string> OnDiagnosticsOutput;

        void InitializeBluetoothAdapter();

        /// <summary>
        /// Each found device goes to the callback; StopScan takes a BLEScanConfig as well.
        /// </summary>
        Task<bool> StartScan(BLEScanConfig scanConfig, Action<IDevice> onDeviceFound);

        void StopScan(BLEScanConfig scanConfig);

        void GetKnownDevice(Guid deviceId, Action<IDevice> onDeviceFound);

        Task<bool> DiscoverServicesAndCharacteristics(Guid deviceUuid);

        Task<bool> DiscoverServicesAndCharacteristics(IDevice device);

        Task<byte[]> ReadCharacteristicValue(string deviceUuid, string characteristicUuid);

        /// <summary>
        /// Generic over a class implementing IBluetoothLEEnabled, so the subscription parameter
        /// carries a device model type.
        /// </summary>
        Task<bool> SubscribeToCharacteristicValue<T>(BLESubscriptionParameter<T> subscriptionParameter) where T : class, IBluetoothLEEnabled;

        Task<bool> EndSubscriptionToCharacteristic(string deviceUuid, string characteristicUuid);

        Task SendCommandToDevice(string deviceUuid, string characteristicUuid, byte[] commandValue);

        /// <summary>
        /// Overload that also takes a response callback and returns a byte array.
        /// </summary>
        Task<byte[]> SendCommandToDevice(string deviceUuid, string characteristicUuid, byte[] commandValue, Action<byte[]> responseAction);

        Task DisconnectDevice(string bleDeviceIdentifier);

        Task DisconnectDevice(Guid bleDeviceIdentifier);
        
        /// <summary>
        /// The output capacity defaults to 3000 when omitted.
        /// </summary>
        void SetDiagnosticsOutputSettings(List<BLEAdapterService.DiagnosticLevelValue> diagnosticLevels, int outputMaxCapacity = 3000);

        void SendToDiagnosticsOutput(BLEAdapterService.DiagnosticLevelValue diagnosticLevel, string diagnosticOutput);
    }
}
