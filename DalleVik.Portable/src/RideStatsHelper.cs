namespace DalleVik.Portable
{
    #region

    using System;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Units;

    #endregion

    /// <summary>
    /// Ride List View Helpers
    /// </summary>
    public static class RideStatsHelper
    {
        /// <summary>
        /// Both thresholds are in the user's unit, kilometres or miles, depending on
        /// StaticUseMetricUnits.
        /// </summary>
        static double useFtmWithinDistance = 0.1;
        static double useDecimalPlaceDistance = 10.0;

        /// <summary>Gets the distance number formatted.</summary>
        /// <param name="distance">The distance.</param>
        /// <param name="decimalFormat">The decimal format.</param>
        /// <returns>String with distance converted and formatted.</returns>
        public static string GetDistanceNumberFormatted(Distance distance, string decimalFormat = "N1")
        {
            // Distances under 10 use decimalFormat and larger ones use whole numbers. For example,
            // 9.4 km shows with one decimal in N1, while 12.7 km shows as 13.
            if ((User.StaticUseMetricUnits ? distance.Kilometers : distance.Miles) < useDecimalPlaceDistance)
            {
                return UserUnitsConverter.Number(distance, UserUnits.MilesKilometers, decimalFormat);
            }

            return UserUnitsConverter.Number(distance, UserUnits.MilesKilometers, "N0");
        }

        /// <summary>Gets the distance number formatted.</summary>
        /// <param name="distance">The distance.</param>
        /// <returns>String with distance converted and formatted.</returns>
        public static string GetDistanceNumberFormattedWaypoints(Distance distance)
        {
            // There are three bands here. Up to and including 0.1 shows whole feet or metres,
            // above 0.1 and under 10 shows one decimal, and 10 or more shows whole miles or
            // kilometres.
            var distanceMiKM = User.StaticUseMetricUnits ? distance.Kilometers : distance.Miles;

            // Check for ftm (10th mi, 160 ft) than decimal
            if ((distanceMiKM < useDecimalPlaceDistance) && (distanceMiKM > useFtmWithinDistance))
            {
                return UserUnitsConverter.Number(distance, UserUnits.MilesKilometers, "N1");
            }

            // Check for ftm less than 10th mile, 160 ft
            if (distanceMiKM <= useFtmWithinDistance)
            {
                return UserUnitsConverter.Number(distance, UserUnits.Ftm, "N0");
            }

            // Check for integer
            return UserUnitsConverter.Number(distance, UserUnits.MilesKilometers, "N0");
        }

        /// <summary>
        /// Gets the distance units close far.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <returns>Returns feet, meters or miles, kilometers depending on size.</returns>
        public static string GetDistanceUnitsCloseFar(Distance distance)
        {
            // Check for ftm than MiKM
            if ((User.StaticUseMetricUnits ? distance.Kilometers : distance.Miles) < useFtmWithinDistance)
            {
                return GetDistanceUnitsftm();
            }

            return GetDistanceUnitsMiKm();
        }

        /// <summary>
        /// Gets the distance units ft,m.
        /// </summary>
        /// <returns>string</returns>
        public static string GetDistanceUnitsftm()
        {
            return UserUnitsConverter.Units(UserUnits.Ftm);
        }

        /// <summary>
        /// Gets the distance units mi,km.
        /// </summary>
        /// <returns>String</returns>
        public static string GetDistanceUnitsMiKm()
        {
            return UserUnitsConverter.Units(UserUnits.MiKm);
        }

        /// <summary>
        /// Gets the distance units mi,km.
        /// </summary>
        /// <returns>String</returns>
        public static string GetDistanceUnitsMilesKilometers()
        {
            return UserUnitsConverter.Units(UserUnits.MilesKilometers);
        }

        /// <summary>
        /// Gets the time hours.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns>The whole hours.</returns>
        public static int GetTimeHours(TimeSpan timeSpan)
        {
            // Zero and negative spans give 0. Whole hours are truncated and not capped at 24, so
            // 90 minutes gives 1 and 26 hours gives 26.
            if (timeSpan.TotalSeconds > 0)
            {
                return (int)timeSpan.TotalHours;
            }

            return 0;
        }

        /// <summary>
        /// Gets the time minutes.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns>The minutes component.</returns>
        public static int GetTimeMinutes(TimeSpan timeSpan)
        {
            // Returns the minutes part (0–59) to pair with GetTimeHours, so 90 minutes gives 30.
            // Zero and negative spans give 0.
            if (timeSpan.TotalSeconds > 0)
            {
                return timeSpan.Minutes;
            }

            return 0;
        }
    }
}
