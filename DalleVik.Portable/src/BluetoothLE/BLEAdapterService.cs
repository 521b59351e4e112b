/*
 * Holds the state that the partial parts of the adapter service share. This state covers scan
 * configs paired with their found-device callbacks, the discovery subscriptions for each device
 * and service, and the characteristics found so far. It also holds the active characteristic
 * subscriptions and the diagnostics buffer.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text;
using Plugin.BluetoothLE;
using DalleVik.Portable.Extensions;
using Splat;
using Device = Plugin.BluetoothLE;

namespace DalleVik.Portable.BluetoothLE
{
	/// <summary>
	/// Ble adapter service.
	/// </summary>
	public partial class BLEAdapterService : IBLEAdapterService
	{
		#region Variables
		/// <summary>
		/// These mutexes are static, so every instance of the service shares them. mutex guards
		/// scanning and subscriptions; mutexServices and mutexCharacteristics guard the discovery
		/// callbacks.
		/// </summary>
		protected static SafeMutex mutex = new SafeMutex();
		protected static SafeMutex mutexServices = new SafeMutex();
		protected static SafeMutex mutexCharacteristics = new SafeMutex();
		protected BLEScanConfig currentScanConfig;
		protected readonly IThreadInvocationHelper threadHelper;
		protected Dictionary<BLEScanConfig, Action<IDevice>> configuredScans = new Dictionary<BLEScanConfig, Action<IDevice>>();
		protected Dictionary<string, IDisposable> bleDiscoverServices = new Dictionary<string, IDisposable>();
		protected Dictionary<string, IDisposable> bleCharacteristicsServices= new Dictionary<string, IDisposable>();
		/// <summary>
		/// Keyed by "deviceUuid.characteristicUuid", as ProcessDiscoveredCharacteristic builds the
		/// key; reads, writes and subscriptions look characteristics up here.
		/// </summary>
		protected Dictionary<string, IGattCharacteristic> deviceCharacteristics = new Dictionary<string, IGattCharacteristic>();
		/// <summary>
		/// A null value marks a subscription that is registered but waiting for its characteristic
		/// to be discovered.
		/// </summary>
		protected Dictionary<BLESubscriptionParameter, IDisposable> characteristicSubscriptions = new Dictionary<BLESubscriptionParameter, IDisposable>();

		private bool showDebugInfo = false;
		private StringBuilder diagnosticsOutputBuilder = new StringBuilder();
		private int diagnosticOutputBuilderMaxCapacity = 3000;
		#endregion
    }
}
