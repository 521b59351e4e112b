using System;

namespace DalleVik.Portable.Models.Gauge
{
    /// <summary>
    /// Display model for one gauge. Value is nullable, so a gauge can exist with no reading, while
    /// Text, DisplayValue and TimestampDisplayValue carry the strings shown.
    /// </summary>
    public interface IGaugeValues
    {
        /// <summary>
        /// Gets the type of the gauge.
        /// </summary>
        /// <value>
        /// The type of the gauge.
        /// </value>
        GaugeType GaugeType { get; }

        /// <summary>
        /// Gets or sets the display text.
        /// </summary>
        /// <value>
        /// The display text.
        /// </value>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets the display image.
        /// </summary>
        /// <value>
        /// The display image.
        /// </value>
        string Image { get; set; }
        /// <summary>
        /// Gets or sets the display value.
        /// </summary>
        /// <value>
        /// The display value.
        /// </value>
        string DisplayValue { get; set; }
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        string DisplayName { get; set; }

        /// <summary>
        /// Font size applied to the DisplayValue text; settable, unlike Units or IsCircle.
        /// </summary>
        int DisplayValueFontSize { get; set; }

        Xamarin.Forms.Color? DisplayValueColor { get; set; }
        /// <summary>
        /// Gets the units of the value.
        /// </summary>
        /// <value>
        /// The units.
        /// </value>
        string Units { get; }

        /// <summary>
        /// Indicates if the value is a circular gauge.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is circle; otherwise, <c>false</c>.
        /// </value>
        bool IsCircle { get; }

        /// <summary>
        /// Gets or sets the value for this gauge.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        float? Value { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is default; otherwise (used as place holder), <c>false</c>.
        /// </value>
        bool IsDefault { get; }

        /// <summary>
        /// Separate from IsDefault: IsDefault is read-only and marks a placeholder, while
        /// IsDisabled can be changed at any time.
        /// </summary>
        bool IsDisabled { get; set; }

        /// <summary>
        /// Gets the logical event identifier.
        /// </summary>
        /// <value>
        /// The logical event identifier.
        /// </value>
        string LogicalEventId { get; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        DateTime? Timestamp { get; set; }

        /// <summary>
        /// Gets the timestamp display value.
        /// </summary>
        /// <value>
        /// The timestamp display value.
        /// </value>
        string TimestampDisplayValue { get; }

        /// <summary>
        /// Returns the health thresholds as a VehicleHealthThreshold from Services.Vehicle; because
        /// it is a method, it is not bound as a property.
        /// </summary>
        VehicleHealthThreshold GetModelHealthThresholds();
    }
}
