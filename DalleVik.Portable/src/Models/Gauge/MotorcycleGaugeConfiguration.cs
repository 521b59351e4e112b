/*
 * Extends GaugeConfiguration with a tire pressure gauge built from the connected telemetry.
 * GetTirePressureGaugeValues reads the front and rear pressures and converts them from kPa to the
 * user's pressure units. It joins them into one "front / rear" text, and returns an empty gauge
 * when the telemetry is not a VehicleTelemetry. HasValue is a small helper that reports whether
 * any of the given nullable flags equals a wanted value.
 */
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models.Gauge
{
    public class MotorcycleGaugeConfiguration : GaugeConfiguration
    {
         public MotorcycleGaugeConfiguration(IConnectedData connectedDataProperties, Vehicle vehicle)
                    : base(connectedDataProperties, vehicle)
                {
                }

                public MotorcycleGaugeConfiguration()
                    : this(null, null)
                {
                }

                private GaugeValues GetTirePressureGaugeValues()
                {
                    var telemetry = ConnectedTelemetry as VehicleTelemetry;
                    if (telemetry != null)
                    {
                        var tirePressureLowIndicators = telemetry?
                                                    .TirePressureLowIndicators();

                        HasValue(false, tirePressureLowIndicators?.FrontLeftLow,
                                       tirePressureLowIndicators?.FrontRightLow,
                                       tirePressureLowIndicators?.FrontLow,
                                       tirePressureLowIndicators?.RearLeftLow,
                                       tirePressureLowIndicators?.RearRightLow,
                                       tirePressureLowIndicators?.RearLow);

                        var tirePressureTelemetry = telemetry?.TirePressure;
                        var frontPressure = tirePressureTelemetry?.GetFrontPressure();
                        var rearPressure = tirePressureTelemetry?.GetRearPressure();

                        // Each side shows "-- " when missing. The front gives only the converted
                        // number and the rear adds units, and the two are joined with " / ".
                        string front = frontPressure != null
                            ? UserUnitsConverter
                                .Number(Pressure.InKpa((double)frontPressure), UserUnits.PsiKpa, "F0")
                            : "-- ";

                        var rear = rearPressure != null
                            ? UserUnitsConverter
                                .NumberAndUnits(Pressure.InKpa((double)rearPressure), UserUnits.PsiKpa, "F0")
                            : "-- ";

                        string value = $"{front} / {rear}";
                        // Value is fixed at 1, which makes the gauge's Value.HasValue checks pass;
                        // the pressures themselves live only in Text.
                        return new GaugeValues
                        {
                            Image = "IconVehicleGaugeTires.png",
                            Value = 1f,
                            Text = value,
                        };
                    }
                    return GaugeValues.Empty();
                }

                /// <summary>
                /// Null flags never match. For example, HasValue(false, null, true, false) returns
                /// true at the third flag, and a null or empty array returns false.
                /// </summary>
                private bool HasValue(bool valueToFind, params bool?[] nullableBoolFlags)
                {
                    if (nullableBoolFlags != null)
                    {
                        foreach (var nullableBoolFlag in nullableBoolFlags)
                        {
                            if (nullableBoolFlag != null && nullableBoolFlag == valueToFind)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
    }
}
