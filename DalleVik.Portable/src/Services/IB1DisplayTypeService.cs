/*
 * Describes the B1 gauge display types of vehicles: the youth and full-size speed intervals, each
 * display type's speed range in mph keyed by its name, and per-vehicle checks for start lockout
 * and the helmet behavior texts.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable
{
    public interface IB1DisplayTypeService
    {
        int YouthB1SpeedInterval { get; }
        int FullsizeB1SpeedInterval { get; }
        /// <summary>
        /// Each pair is the minimum and maximum Speed for the display type named by the key.
        /// </summary>
        Dictionary<string, (Speed minimum, Speed maximum)> DisplayTypeSpeedRangesInMph { get; }
        (Speed minimum, Speed maximum) MaxSpeedRangeForDisplayType(string displayType);
        bool IsFullsizeB1DisplayType(string displayType);
        bool VehicleHasB1GaugeDisplayType(Vehicle vehicle);
        string GetBLEEnabledB1DisplayTypeFromVIN(string vin);
        bool IsStartLockoutEnabledForVehicle(Vehicle vehicle);
        string GetHelmetDetectionBehaviorTextForVehicle(Vehicle vehicle);
        string GetHelmentBehaviorLimitSpeedTextForVehicle(Vehicle vehicle);
    }
}
