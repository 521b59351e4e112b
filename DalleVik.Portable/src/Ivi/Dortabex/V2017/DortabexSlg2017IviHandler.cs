/*
 * Refreshes a fixed set of named device variables and maps them into a VehicleData snapshot
 * stamped with SyncTime.UtcNow. Any exception, or an empty variable array, gives null instead of a
 * snapshot.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public class DortabexSlg2017IviHandler : Dortabex2017IviHandler
    {
        public DortabexSlg2017IviHandler(
            IBluetoothNativeConduit nativeConduit,
            IBluetoothDeviceSelector deviceSelector,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper) : base(
                nativeConduit,
                deviceSelector,
                eventHub,
                threadHelper)
        { }

        public override async Task<VehicleData> GetVehicleData()
        {
            try
            {

                // Fetch is awaited first so that GetVariables reads values refreshed by this call.
                await VariableClientHelper.Fetch();
                // Results are read by position, so the order of these names fixes the indexes used
                // below: 0 voltage, 1 odometer, 2 fuel level, 3 hours, 4 oil change, 5 oil life, 6
                // fuel range.
                var vars = VariableClientHelper.GetVariables(
                                "J1939.Engine.Electrical Potential Voltage",
                                "Odometer",
                                "FuelLevel",
                                "J1939.Engine.Engine Total Hours of Operation",
                                "oilChangeIn",
                                "OilLifeInterval",
                                "pFuelRange");

                // An empty array means no data. An array with fewer than seven values throws on
                // indexing and ends in the catch below.
                if (vars.Length == 0)
                    return null;

                // Only the fuel range is scaled before its Distance cast, for example 42 becomes
                // 42000.
                var fuelRangeMeters = vars[6] * 1000;

                return new VehicleData
                {
                    BatteryVoltage = vars[0],
                    Odometer = (Distance)vars[1],
                    FuelLevel = vars[2],
                    FuelRange = (Distance)fuelRangeMeters,
                    Hours = vars[3],
                    DistanceUntilOilChange = (Distance)vars[4],
                    MaximumOilLife = (Distance)vars[5],
                    Timestamp = SyncTime.UtcNow
                };
            }
            catch (Exception)
            {
                // Every exception, including a fetch failure or an index out of range, gives null.
                return null;
            }

        }
    }
}
