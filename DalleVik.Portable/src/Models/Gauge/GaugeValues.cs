/*
 * Holds what one gauge shows: text, icon, a numeric value and the health-value definition that
 * supplies its units, thresholds and display flags. Display properties are computed on each read
 * with fixed fallbacks, so an empty gauge still shows "-- " and a transparent colour. The
 * VehicleHealthValue constructor seeds text, icon and name from that definition, while Empty gives
 * an instance with all defaults.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Models.Gauge
{
    public partial class GaugeValues : IGaugeValues
    {
        public VehicleHealthValue VehicleHealthValue { get; set; }

        public GaugeType GaugeType { get; set; }

        public string Text { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// Precedence: a non-empty assigned text, then Value's string form, then "-- ". Assigning
        /// null or empty brings back the fallback.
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

        public bool IsDefault => VehicleHealthValue?.IsDefault == true;

        public string Units => VehicleHealthValue?.Units;

        public float? Value { get; set; }

        public List<VehicleDiagnosticTroubleCodes> DiagnosticCodes { get; set; }

        public bool IsDiagNosticCode => DiagnosticCodes != null;

        public IConnectedData ConnectedDataProperties { get; set; }

        public bool IsDisabled { get; set; }

        /// <summary>
        /// Colour precedence: SpecificGaugeColor, then gray when disabled with a value, then the
        /// threshold colour for the value, else transparent. A disabled gauge without a value is
        /// transparent.
        /// </summary>
        public Color Color
        {
            get
            {
                if (SpecificGaugeColor != null)
                {
                    return SpecificGaugeColor.Value;
                }

                if (Value.HasValue && IsDisabled)
                {
                    return Color.Gray;
                }

                if (Value.HasValue && VehicleHealthValue?.Thresholds != null)
                {
                    return VehicleHealthValue.Thresholds.GetColor(Value);
                }

                return Color.Transparent;
            }
        }

        public bool IsCircle => VehicleHealthValue?.DisplaySolidCircle == true;

        public int DisplayValueFontSize { get; set; } = 28;

        public Color? DisplayValueColor { get; set; }

        public Color? SpecificGaugeColor { get; set; }


        public string DisplayName { get; set; }

        public string LogicalEventId => VehicleHealthValue?.LogicalEventId;

        private string displayValue = string.Empty;
        public DateTime? Timestamp { get; set; }
        /// <summary>
        /// Formats the time elapsed since Timestamp through TimeElapsedConverter, or returns the
        /// unknown-update text when no timestamp is set.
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



        public GaugeValues()
        {
        }

        /// <summary>
        /// Text starts as the "-- " placeholder; a null model throws here.
        /// </summary>
        public GaugeValues(VehicleHealthValue modelHealthValue)
            : this()
        {
            this.Text = "-- ";
            this.Image = modelHealthValue.IconUrl;
            this.VehicleHealthValue = modelHealthValue;
            this.DisplayName = modelHealthValue.DisplayName;
        }

        public static GaugeValues Empty()
        {
            return new GaugeValues();
        }

        public VehicleHealthThreshold GetModelHealthThresholds()
        {

            return VehicleHealthValue?.Thresholds;
        }
    }
}
