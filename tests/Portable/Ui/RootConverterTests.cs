/*
 * Checks the app's Xamarin.Forms value converters by calling Convert directly and comparing what
 * it returns. Each case chooses its own input, target type and parameter. Most cases go through
 * Run, which fixes the culture to en-US so number and date text do not depend on the machine. The
 * distance and riding-condition converters branch on target type and parameter, so those cases
 * pass both explicitly with the invariant culture. Location comes from FixedLocation, and each of
 * its answers depends only on whether Current is set.
 */
using System;
using System.Globalization;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Portable.Ui
{
    public class RootConverterTests
    {
        /// <summary>
        /// Passes object as the target type and a null parameter, for converters whose result
        /// depends only on the value.
        /// </summary>
        private static object Run(IValueConverter converter, object value)
            => converter.Convert(value, typeof(object), null, CultureInfo.GetCultureInfo("en-US"));

        [Fact]
        public void ElapsedTimeAndVisibilityFollowTheirRules()
        {
            var synced = new TimeElapsedConverter("Last synced", "Syncing");
            // A null time gets the second constructor argument on its own; a current UTC time gets
            // the first argument, a space and the just-now text.
            Assert.Equal("Syncing", Run(synced, null));
            Assert.Equal("Last synced " + StringResources.GeneralTimeFormatJustNow, Run(synced, DateTime.UtcNow));
            Assert.StartsWith(StringResources.TimeElapsedConverterYesterday.ToTitleCase() + ", ", (string)Run(new TimeElapsedConverter(), DateTime.Now.AddHours(-30)));
            Assert.Equal(StringResources.TimeElapsedConverterLastUpdateUnknown, Run(new TimeElapsedConverter(), null));
            Assert.Equal(false, Run(new ReverseBooleanConverter(), true));
            // A null input reverses to true, the same as false would.
            Assert.Equal(true, Run(new ReverseBooleanConverter(), null));
            // Any non-empty error text gives true and an empty string gives false.
            Assert.Equal(true, Run(new ErrorStringValueConverter(), "Required"));
            Assert.Equal(false, Run(new ErrorStringValueConverter(), ""));
        }

        [Fact]
        public void RidingConditionsSplitIntoPoorOkayAndGoodAtThirdsOfTheScale()
        {
            var conditions = new RidingConditionTypeConverter();
            // The target type picks the kind of output: the enum, a palette colour, upper-case
            // text or an icon file name.
            object As(Type type, object value) => conditions.Convert(value, type, null, CultureInfo.InvariantCulture);
            // These four cases pin the boundaries: 67 and up is Good, 34 to 66 is Okay, 33 and
            // below is Poor, and null is NotAvailable.
            Assert.Equal(RidingCondition.Good, As(typeof(Enum), 67));
            Assert.Equal(RidingCondition.Okay, As(typeof(Enum), 66));
            Assert.Equal(RidingCondition.Okay, As(typeof(Enum), 34));
            Assert.Equal(RidingCondition.Poor, As(typeof(Enum), 33));
            Assert.Equal(RidingCondition.NotAvailable, As(typeof(Enum), null));
            Assert.Equal(ColorPalette.RidingConditionGood, As(typeof(Color), 90));
            Assert.Equal("POOR", As(typeof(string), 0));
            Assert.Equal("IconOkayCondition.png", As(typeof(ImageSource), 50));
        }

        [Fact]
        public void DistancesToTheUserSortUnknownsLastAndShowInTheGivenUnits()
        {
            var here = new FixedLocation { Current = new PositionDetail { Latitude = 45, Longitude = -93 } };
            var place = new GeoCoordinate(45.01, -93);
            var toUser = new DistanceToUserConverter(here);
            // 0.01 degree of latitude is about 1.11 km, so the result in meters must fall between
            // 1100 and 1125.
            Assert.InRange((double)toUser.Convert(place, typeof(double), null, CultureInfo.InvariantCulture), 1100, 1125);
            // With a string target, the UserUnitsConverter parameter sets the unit and the F1
            // format, so about 1112 m shows as 1.1 km.
            Assert.Equal("1.1 km", toUser.Convert(place, typeof(string), new UserUnitsConverter(UserUnits.Kilometers, "F1"), CultureInfo.InvariantCulture));
            // With no current position the distance is double.MaxValue, which puts such places
            // last in an ascending sort.
            Assert.Equal(double.MaxValue, new DistanceToUserConverter(new FixedLocation()).Convert(place, typeof(double), null, CultureInfo.InvariantCulture));

            // The bool parameter selects metric, and DisplayIfNull is shown in place of a null
            // distance.
            var rideDistance = new RideDistanceWithUnitsConverter { DisplayIfNull = "--" };
            Assert.Equal("--", rideDistance.Convert(null, typeof(string), false, CultureInfo.InvariantCulture));
            // 1609.344 m is exactly one mile, so the imperial form reads 1.0 mi and the metric
            // form reads 1.6 km.
            Assert.Equal("1.0 mi", rideDistance.Convert(1609.344, typeof(string), false, CultureInfo.InvariantCulture));
            Assert.Equal("1.6 km", rideDistance.Convert(1609.344, typeof(string), true, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void DistancesPickTheirUnitBySize()
        {
            // Each case builds a fresh DistanceConverter, and the bool parameter picks metric
            // (true) or imperial (false).
            object Show(double meters, bool metric) => new DistanceConverter().Convert(Distance.InMeters(meters), typeof(string), metric, CultureInfo.InvariantCulture);
            // Precision follows size: meters are whole, 5 km keeps one decimal and 25 km keeps
            // none, 30 m becomes 98 ft (30 / 0.3048 ≈ 98.4), 2.5 miles keeps its decimal, and 1234
            // miles drops it and gains a thousands separator.
            Assert.Equal("50 " + StringResources.UnitsMeters, Show(50, true));
            Assert.Equal("5.0 " + StringResources.UnitsKilometers, Show(5000, true));
            Assert.Equal("25 " + StringResources.UnitsKilometers, Show(25000, true));
            Assert.Equal("98 " + StringResources.UnitsFeet, Show(30, false));
            Assert.Equal("2.5 " + StringResources.UnitsMiles, Show(1609.344 * 2.5, false));
            Assert.Equal("1,234 " + StringResources.UnitsMiles, Show(1609.344 * 1234, false));
            Assert.Equal(string.Empty, new DistanceConverter().Convert(null, typeof(string), true, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void UnsetDatesShowBlankAndSetOnesTakeTheirPrefix()
        {
            // default(DateTime) counts as unset and yields an empty string.
            Assert.Equal(string.Empty, Run(new DateTimeStringConverter(), default(DateTime)));
            // The prefix and the formatted date are joined by a single space.
            Assert.Equal("Due 3/5/2024", Run(new DateTimeStringConverter("M/d/yyyy", "Due"), new DateTime(2024, 3, 5)));
        }

        /// <summary>
        /// Test location service: GetCurrentLocation and every availability check follow Current,
        /// so new FixedLocation() stands for a phone with no fix. BestPositionUpdate and
        /// GetCityName always return null.
        /// </summary>
        private class FixedLocation : ILocationService
        {
            public PositionDetail Current { get; set; }
            public LocationUpdateMessage BestPositionUpdate => null;
            public bool IsLocationServiceEnabled() => Current != null;
            public bool HasGpsModuleEnabled() => Current != null;
            public bool HasValidCurrentLocation() => Current != null;
            public PositionDetail GetCurrentLocation() => Current;
            public string GetCityName(GeoCoordinate coordinate) => null;
        }
    }
}
