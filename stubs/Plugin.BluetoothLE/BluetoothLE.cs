// Stand-in for Plugin.BluetoothLE (Rx-based BLE): the adapter is powered on and finds no device unless one is set in its place (CrossBleAdapter.Current).
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, Unsupported, Unauthorized, PoweredOff, PoweredOn }

    public enum BleScanType { Background, LowPowered, Balanced, LowLatency }

    public enum ConnectionStatus { Disconnected, Disconnecting, Connected, Connecting }

    public class ScanConfig
    {
        public BleScanType ScanType { get; set; } = BleScanType.Balanced;
        public List<Guid> ServiceUuids { get; set; } = new List<Guid>();
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        bool IsScanning { get; }
        IObservable<IDevice> ScanForUniqueDevices(ScanConfig config = null);
        IObservable<IDevice> GetKnownDevice(Guid deviceId);
        void StopScan();
    }

    public interface IDevice
    {
        string Name { get; }
        Guid Uuid { get; }
        ConnectionStatus Status { get; }
        IObservable<IDevice> ConnectWait();
        void CancelConnection();
        IObservable<ConnectionStatus> WhenStatusChanged();
        IObservable<IGattService> DiscoverServices();
        IObservable<IGattService> GetKnownService(Guid serviceUuid);
    }

    public interface IGattService
    {
        Guid Uuid { get; }
        IDevice Device { get; }
        IObservable<IGattCharacteristic> DiscoverCharacteristics();
        IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds);
    }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        IGattService Service { get; }
        bool IsNotifying { get; }
        bool CanRead();
        bool CanNotify();
        bool CanWriteWithResponse();
        bool CanWriteWithoutResponse();
        IObservable<CharacteristicGattResult> Read();
        IObservable<CharacteristicGattResult> Write(byte[] value);
        IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value);
        IObservable<bool> EnableNotifications();
        IObservable<bool> DisableNotifications();
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
    }

    public static class DeviceExtensions
    {
        public static bool IsConnected(this IDevice device) => device.Status == ConnectionStatus.Connected;
    }

    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; set; } = new EmptyAdapter();

        // No radio here: a scan runs until stopped and finds nothing; an unknown device id answers null.
        private sealed class EmptyAdapter : IAdapter
        {
            /// <summary>
            /// This stub always answers PoweredOn, so code that checks or waits for the radio goes
            /// straight on to scanning. The library reports the phone's actual state, which can be
            /// PoweredOff, Unauthorized or Unsupported.
            /// </summary>
            public AdapterStatus Status => AdapterStatus.PoweredOn;

            public bool IsScanning { get; private set; }

            public IObservable<IDevice> ScanForUniqueDevices(ScanConfig config = null) => Observable.Create<IDevice>(observer =>
            {
                // The scan never emits a device and never completes. IsScanning stays true until
                // the subscription is disposed or StopScan clears it.
                IsScanning = true;
                return () => IsScanning = false;
            });

            public IObservable<IDevice> GetKnownDevice(Guid deviceId) => Observable.Return<IDevice>(null);

            public void StopScan() => IsScanning = false;
        }
    }
}
