/*
 * Passes an optional map coordinate and an optional callback to the riding conditions popup.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class RidingConditionsPopupArguments
    {
        public RidingConditionsPopupArguments() { }

        /// <summary>
        /// Coordinate is nullable, so the parameterless constructor leaves it without a value.
        /// </summary>
        public RidingConditionsPopupArguments(GeoCoordinate coordinate)
        {
            Coordinate = coordinate;
        }

        public GeoCoordinate? Coordinate { get; set; }

        public Action AfterSubmittedAction { get; set; }
    }
}
