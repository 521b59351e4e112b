/*
 * Gauge values for tire pressure that combine several telemetry readings into one gauge. Each
 * ApplyTelemetryValue call adds the reading's health-value definition to ModelHealthValues and
 * keeps the highest reading as Value. It also stores the pressure in a front, rear or corner slot
 * chosen by the threshold key. Units, colour, circle style, logical event id and thresholds all
 * come from the first definition added. The per-tire display properties convert stored kPa values
 * to the user's pressure units, and fall back to "-- " when a slot is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models.Gauge
{
    public class TirePressureGaugeValues : TirePressureValueTelemetry, IGaugeValues
    {
        /// <summary>
        /// Grows by one entry for each applied reading, including repeats of the same definition;
        /// only the first entry is read.
        /// </summary>
        public List<VehicleHealthValue> ModelHealthValues { get; protected set; } = new List<VehicleHealthValue> ();

        public GaugeType GaugeType { get; protected set; } = GaugeType.TirePressure;

        public string Text { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// Same rule as the generic gauge: non-empty assigned text, else Value as a string, else
        /// "-- ".
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (!string.IsNullOrEmpty(displayValue))
                {
                    return displayValue;
                }

                if (Value.HasValue)
                {
                    return Value.ToString();
                }

                return "-- ";
            }
            set
            {
                displayValue = value;
            }
        }

        /// <summary>
        /// This gauge is never treated as a default gauge.
        /// </summary>
        public bool IsDefault => false;

        public int DisplayValueFontSize { get; set; } = 28;

        public Color? DisplayValueColor { get; set; }

        public System.DateTime? Timestamp { get; set; }

        /// <summary>
        /// Shows the elapsed time through TimeElapsedConverter, or the unknown-update text when
        /// Timestamp is null.
        /// </summary>
        public string TimestampDisplayValue
        {
            get
            {
                if (Timestamp == null)
                {
                    return StringResources.TimeElapsedConverterLastUpdateUnknown;
                }
                var converter = new TimeElapsedConverter();
                return (string)converter.Convert(Timestamp, typeof(string), null, null);
            }

        }

        /// <summary>
        /// Thresholds come from the first definition only, so a later reading's thresholds never
        /// change the colour; with no readings the colour is transparent.
        /// </summary>
        public Color Color
        {
            get
            {
                var thresholds = ModelHealthValues?.FirstOrDefault()?.Thresholds;
                if (Value.HasValue && thresholds != null)
                {
                    return thresholds.GetColor(Value);
                }

                return Color.Transparent;
            }
        }

        public bool IsCircle => ModelHealthValues?.FirstOrDefault()?.DisplaySolidCircle == true;

        public float? Value { get; set; }

        /// <summary>
        /// The first definition's units in lower case, or empty when there is none.
        /// </summary>
        public string Units
        {
            get
            {
                return ModelHealthValues?.FirstOrDefault()?.DisplayUnits.ToLower() ?? string.Empty;
            }
        }

        /// <summary>
        /// Empty when no definition has been applied yet.
        /// </summary>
        public string LogicalEventId
        {
            get
            {
                string returnValue = string.Empty;
                var healthValue = ModelHealthValues?.FirstOrDefault();
                if (healthValue != null)
                {
                    returnValue = healthValue.LogicalEventId;
                }

                return returnValue;
            }
        }

        //Pressure in KPA converted to user selected units
        public string FrontDisplay
        {
            get
            {
                // A single front reading takes priority and the front-left reading stands in for
                // it, so a vehicle with only corner readings still shows a front value.
                var pressure = Front ?? FrontLeft;
                if (!pressure.HasValue)
                {
                    return "-- ";
                }

                // Formatted with no decimals and followed by Units; a value that converts to 32
                // with Units "psi" reads "32 psi".
                return UserUnitsConverter.Number(Pressure.InKpa(pressure.Value), UserUnits.PsiKpa, "F0") + " " + Units;
            }
        }

        public string FrontRightDisplay
        {
            get
            {
                var pressure = FrontRight;
                if (!pressure.HasValue)
                {
                    return "-- ";
                }

                return UserUnitsConverter.Number(Pressure.InKpa(pressure.Value), UserUnits.PsiKpa, "F0") + " " + Units;
            }
        }

        public string FrontLeftDisplay
        {
            get
            {
                var pressure = FrontLeft;
                if (!pressure.HasValue)
                {
                    return "-- ";
                }

                return UserUnitsConverter.Number(Pressure.InKpa(pressure.Value), UserUnits.PsiKpa, "F0") + " " + Units;
            }
        }

        public string RearRightDisplay
        {
            get
            {
                var pressure = RearRight;
                if (!pressure.HasValue)
                {
                    return "-- ";
                }

                return UserUnitsConverter.Number(Pressure.InKpa(pressure.Value), UserUnits.PsiKpa, "F0") + " " + Units;
            }
        }

        public string RearLeftDisplay
        {
            get
            {
                var pressure = RearLeft;
                if (!pressure.HasValue)
                {
                    return "-- ";
                }

                return UserUnitsConverter.Number(Pressure.InKpa(pressure.Value), UserUnits.PsiKpa, "F0") + " " + Units;
            }
        }

        public string RearDisplay
        {
            get
            {
                // Mirrors the front rule: Rear first, then RearLeft.
                var pressure = Rear ?? RearLeft;
                if (!pressure.HasValue)
                {
                    return "-- ";
                }

                return UserUnitsConverter.Number(Pressure.InKpa(pressure.Value), UserUnits.PsiKpa, "F0") + " " + Units;
            }
        }

        public string DisplayName { get; set; }

        public bool IsDisabled { get; set; }

        private string displayValue = string.Empty;

        public TirePressureGaugeValues() { }

        /// <summary>
        /// Builds the gauge from a first reading; further readings go through ApplyTelemetryValue.
        /// </summary>
        public TirePressureGaugeValues(ValueTelemetry<double> telemetryValue, VehicleHealthValue modelHealthValue)
                    : this()
        {
            ApplyTelemetryValue(telemetryValue, modelHealthValue);
        }

        /// <summary>
        /// Neither argument may be null, and modelHealthValue must have thresholds, because its key
        /// picks the slot.
        /// </summary>
        public void ApplyTelemetryValue(ValueTelemetry<double> telemetryValue, VehicleHealthValue modelHealthValue)
        {
            this.Text = StringResources.TirePressure;
            this.Image = modelHealthValue.IconUrl;
            ModelHealthValues.Add(modelHealthValue);
            // The timestamp always follows the latest call, even when that reading is lower than
            // Value.
            TimestampSeconds = telemetryValue.TimestampSeconds;
            // Value keeps the maximum, narrowed to float: applying 210 then 190 leaves 210, and
            // applying 190 then 210 gives 210.
            if (Value == null || Value < telemetryValue.Value)
            {
                Value = (float)telemetryValue.Value;
            }

            var key = modelHealthValue.Thresholds.HealthValueKey;
            // Keys that set the single front reading write Front, so a later one replaces an
            // earlier one. Front and rear left and right stay separate. Unknown keys set no side.
            switch (key)
            {
                case "tirePressuresFrontRight":
                    Front = telemetryValue.Value;
                    break;
                case "frontLeft":
                    FrontLeft = telemetryValue.Value;
                    break;
                case "frontRight":
                    FrontRight = telemetryValue.Value;
                    break;
                // Both rear keys write Rear, so the last one applied wins.
                case "rear":
                    Rear = telemetryValue.Value;
                    break;
                case "rearLeft":
                    RearLeft = telemetryValue.Value;
                    break;
                case "rearRight":
                    RearRight = telemetryValue.Value;
                    break;
                case "tirePressuresRear":
                    Rear = telemetryValue.Value;
                    break;
                case "tirePressuresFront":
                    Front = telemetryValue.Value;
                    break;
            }
        }

        /// <summary>
        /// Returns the first definition's thresholds, or null before any reading has been applied.
        /// </summary>
        public VehicleHealthThreshold GetModelHealthThresholds()
        {
            return ModelHealthValues.FirstOrDefault()?.Thresholds;
        }
    }
}
