/*
 * Refreshes the display's variable store, reads eleven named values in one call and maps them by
 * position onto a VehicleData snapshot stamped with SyncTime.UtcNow. All Bluetooth and variable
 * plumbing is inherited; only GetVehicleData is overridden.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Threading.Tasks;
using System.Timers;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ProtoBuf;
using System.Xml.Serialization;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    /// <summary>
    /// Adds vehicle data reads to the base handler, which throws NotSupportedException for
    /// GetVehicleData.
    /// </summary>
    public class DortabexInd2017IviHandler : Dortabex2017IviHandler
	{
		/// <summary>
		/// Only forwards the dependencies, so the base constructor still subscribes to device
		/// removal and registers StartSessionAsync with the conduit.
		/// </summary>
		public DortabexInd2017IviHandler(
			IBluetoothNativeConduit nativeConduit,
			IBluetoothDeviceSelector deviceSelector,
			IEventHub eventHub,
			IThreadInvocationHelper threadHelper) : base(nativeConduit, deviceSelector, eventHub, threadHelper)
		{
		}

        public override async Task<VehicleData> GetVehicleData()
        {
            try
            {
                // Fetch runs first so GetVariables reads refreshed values. Its returned success
                // flag is not checked here.
                await VariableClientHelper.Fetch();

                var result = VariableClientHelper.GetVariables(new[] { "J1939.Engine.Electrical Potential Voltage", "Odometer", "J1939.Engine.Fuel Level", "J1939.Engine.Engine Total Hours of Operation", "oilChangeIn", "Tire Pressure Front", "Tire Pressure Rear", "OilLifeInterval", "J1939.Engine.pFuelRange", "Tire Pressure Low Front", "Tire Pressure Low Rear" });
                // The result indexes follow the names array above. No values gives null.
                if (result.Length == 0)
                    return null;

                // Only FuelRange is scaled: result[8] is multiplied by 1000 before the cast, so
                // 12.5 becomes 12500. The other distances are cast unchanged. Convert.ToBoolean on
                // a double is true for any nonzero value, so a low-pressure reading of 1 or 2
                // gives true and only 0 gives false.
                var data = new VehicleData
                {
                    BatteryVoltage = result[0],
                    Odometer = (Distance)result[1],
                    FuelLevel = result[2],
                    FuelRange = (Distance)(result[8] * 1000),
                    Hours = result[3],
                    DistanceUntilOilChange = (Distance)result[4],
                    MaximumOilLife = (Distance)result[7],
                    TirePressures = new TirePressures
                    {
                        Front = result[5],
                        Rear = result[6]
                    },
                    TirePressureLowIndicators = new TirePressureLowIndicators
                    {
                        Front = Convert.ToBoolean(result[9]),
                        Rear = Convert.ToBoolean(result[10])
                    },
                    Timestamp = SyncTime.UtcNow
                };
                return data;
            }
            catch (Exception ex)
            {
                // Any failure while fetching or converting yields null instead of partial data.
                return null;
            }
        }
    }
}
