/*
 * Stands in for the riding-conditions service by generating reports locally, with no request sent
 * anywhere. The two report methods just answer true, and each query walks a grid of points over
 * the requested bounds. Each grid point is hashed from its coordinates, so the same bounds always
 * produce the same report positions, conditions and ids. Each report gets a Guid built from its
 * coordinates, a time between the requested start and now, a user name, and sometimes a
 * description assembled from fixed phrase tables. GetCondition uses the injected map page model to
 * decide which area to regenerate when it looks up a report by id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{

    public class FakeRidingConditionsServiceClient : ServiceClientBase, IRidingConditionsServiceClient
    {
        /// <summary>
        /// Read only by GetCondition, which needs the camera's visible bounds to rebuild the
        /// reports it searches.
        /// </summary>
        readonly MapPageModel mapPageModel;


        public FakeRidingConditionsServiceClient(MapPageModel mapPageModel, HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
            this.mapPageModel = mapPageModel;
        }



        /// <summary>
        /// Accepts every report without sending anything. The token source is ignored, and
        /// Task.Delay(0) completes at once.
        /// </summary>
        public async Task<bool> ReportCondition(RidingConditionReportCollectionDto report, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            return true;
        }


        /// <summary>
        /// Works like ReportCondition: nothing is sent and the result is always true.
        /// </summary>
        public async Task<bool> ReportAbuse(RidingConditionReportCollectionDto report, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            return true;
        }


        /// <summary>
        /// Each call regenerates the grid, so repeated calls with the same bounds return new report
        /// objects at the same points.
        /// </summary>
        public async Task<IEnumerable<RidingConditionReportCollectionDto>> GetConditions(Bounds boundingBox, DateTime modifiedAfter, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            return GetFakeStatusReports(boundingBox, modifiedAfter);
        }


        public async Task<RidingConditionReportCollectionDto> GetCondition(Guid conditionReportId, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            // A report is found only if its point lies inside the map's current view, and it is
            // searched over a one-day window.
            var bounds = mapPageModel.Mapbox.CurrentCamera.VisibleBounds;
            // The cast holds because GetFakeStatusReports builds and returns a List. Find returns
            // null when no generated Guid matches.
            return ((List<RidingConditionReportCollectionDto>)GetFakeStatusReports(bounds, SyncTime.UtcNow.AddDays(-1))).Find(report => report.Guid == conditionReportId);
        }


        /// <summary>
        /// Boxes are generated independently and then concatenated, so overlapping boxes give
        /// duplicate reports. A null sequence gives an empty list. All work runs synchronously
        /// before the completed task is returned.
        /// </summary>
        public Task<IEnumerable<RidingConditionReportCollectionDto>> GetConditions(IEnumerable<Tuple<Bounds, DateTime>> boxes, CancellationTokenSource tokenSource = null)
        {
            var reports = new List<RidingConditionReportCollectionDto>();
            if (boxes != null)
            {
                foreach (var box in boxes)
                {
                    reports.AddRange(GetFakeStatusReports(box.Item1, box.Item2));
                }
            }
            return Task.FromResult<IEnumerable<RidingConditionReportCollectionDto>>(reports);
        }



        /// <summary>
        /// Builds a sentence from fixed tables, picking each entry by (condition + randomModifier)
        /// modulo the table length, so the same inputs always give the same text. Example:
        /// condition 42 and modifier 7 sum to 49, which chooses firstStrings[1], namesOfPlaces[11],
        /// secondStrings[4] and, with the +3 offset, times[2].
        /// </summary>
        static string CreateReportText(int condition, int randomModifier)
        {
            var converter = new RidingConditionTypeConverter();
            var report = new RidingConditionReport() { Condition = condition };
            // The lowercased label appears in the sentence and also selects the extra-detail table
            // in the switch below.
            var conditionString = ((string)converter.Convert(report, typeof(string), null, CultureInfo.CurrentCulture)).ToLower();

            string[] firstStrings = { "The trails by",
                                          "The trails near",
                                          "The state trails by",
                                          "The Forest Riders club trails near",
                                          "Snowmobile trails near",
                                          "The snow trails by",
                                          "The wooded trails near",
                                          "Sled trails by"};

            string[] namesOfPlaces = { "Cedar Point",
                                       "the national park",
                                       "the lake",
                                       "The Hitching Post",
                                       "Lake Baikal",
                                       "the St. Croix River",
                                       "Two Harbors",
                                       "Owasso",
                                       "the iron bridge",
                                       "the Texaco",
                                       "the border",
                                       "the ravine",
                                       "Mallard's Resort",
                                       "the lakes",
                                       "the old bridge",
                                       "the logging roads",
                                       "the old mine",
                                       "Jake's Bar",
                                       "the iron range"};

            string[] secondStrings = { "are in",
                                          "are in",
                                         "are in",
                                         "are definitely in",
                                         "are in"};

            string[] times = { "today",
                                     "right now",
                                     "compared to last weekend",
                                     "today, which is surprising considering the time",
                                     "this week"
                                   };

            string[] additionalString = null;

            switch (conditionString)
            {
                case "good":
                    additionalString = new string[] {"We had a blast doing about 120 miles in about 6 hours and had great snow the whole time.",
                                                     "We saw almost no one out on the trails.",
                                                     "Tons of people out, but the trails held up well.",
                                                     "The trails were freshly groomed.",
                                                     "The trails had been groomed two days ago, and not many riders since then.",
                                                     "I would definitely recommend riding here. If you are up for a long ride," +
                                                     " start at the trailhead by the river, keep right at the fork just outside town," +
                                                     " and continue north until you reach the dam. Cross the river there, and continue west" +
                                                     " until you reach Pete's Bar, have a drink, then head south and follow trail 6 back to the" +
                                                     " trailhead. That's about 120 miles - took us almost 8 hours. The trails are in great shape" +
                                                     " for the whole loop.",
                                                     "Almost 4 feet of base snow."};
                    break;

                case "okay":
                    additionalString = new string[] {"It got a little bit warm and the snow was sticky, but not too bad.",
                                                     "The trails had been groomed three days ago, and there haven't been many riders since then.",
                                                     "They are doing logging in the area, so be mindful of workers near the trail.",
                                                     "The snow base is thin in this area, but fresh snow the last few days helped.",
                                                     "About 2 feet of base snow.",
                                                     "It isn't safe to drive on the lake, but the trail continues around it."};
                    break;

                case "poor":
                    additionalString = new string[] {"It warmed up far too much and there was lots of exposed dirt on the trail.",
                                                    "The stretch of trail on the logging road was dirt for about a mile.",
                                                    "Also, there is a tree down blocking part of the trail just around the bend north of the river. Be careful!",
                                                    "The ice is too thin to cross the river, so you have to go about half a mile north on the road to the bridge.",
                                                    "Literally sucked.",
                                                    "Almost no base here, would recommend riding north.",
                                                    "Less than a foot of snow base.",
                                                    "The trail is super icy which does not make for great riding.",
                                                    "There is an open water warning on the lake, so there is no way to continue to the next section of trail."};
                    break;

                // Any other label leaves additionalString null, and the sentence gets no extra
                // detail.
                default:
                    break;
            }

            var randomFirst = firstStrings[(condition + randomModifier) % firstStrings.Length];
            var randomName = namesOfPlaces[(condition + randomModifier) % namesOfPlaces.Length];
            var randomSecond = secondStrings[(condition + randomModifier) % secondStrings.Length];
            var randomTime = times[(condition + randomModifier + 3) % times.Length];
            var randomAdditional = additionalString != null ? additionalString[(condition + randomModifier) % additionalString.Length] : string.Empty;
            // When there is no extra detail, the result ends with a space after the period.
            return $"{randomFirst} {randomName} {randomSecond} {conditionString} condition {randomTime}. {randomAdditional}";

        }

        /// <summary>
        /// Picks one of 15 names by (condition + randomModifier) % 15. Modifiers within one grid
        /// cell run from 0 to 9, so reports that share a condition but carry different modifiers
        /// get different names.
        /// </summary>
        static string CreateReportUser(int condition, int randomModifier)
        {
            string[] userStrings = { "tacokid12",
                                         "purplelemur",
                                         "trailfox",
                                         "sled.rider",
                                         "frostbite77",
                                         "RiderMan99",
                                         "snowdrift",
                                         "pinegrove",
                                         "northwindman",
                                         "CrazyBert",
                                         "icefisher",
                                         "drift.king",
                                         "PunMaster5",
                                         "powder.hound",
                                         "LonelyIsland"
                                       };

            return (userStrings[(condition + randomModifier) % userStrings.Length]);
        }


        /// <summary>
        /// Divides by the factor, rounds to a whole count with midpoints away from zero, then
        /// scales back. Example: 0.05 with factor 0.03663 gives 1.365, which rounds to 1, so the
        /// result is 0.03663.
        /// </summary>
        static double RoundToNearestMultiple(double valueToRound, double factorToRoundToNearestMultipleOf)
        {
            return Math.Round(valueToRound / factorToRoundToNearestMultipleOf, MidpointRounding.AwayFromZero) * factorToRoundToNearestMultipleOf;
        }

        /// <summary>
        /// Produces the reports for one bounding box. fromTime is passed unchanged to every
        /// GenerateFakeStatusReport call, where it becomes the earliest possible report time.
        /// </summary>
        IEnumerable<RidingConditionReportCollectionDto> GetFakeStatusReports(Bounds boundingBox, DateTime fromTime)
        {
            List<RidingConditionReportCollectionDto> reports = new List<RidingConditionReportCollectionDto>();

            double greatLakesLatitudeMin = 41.480808;
            double mostOfSuperiorIsGreaterThanLatitude = 44.975331;

            // A box whose top edge lies south of the minimum latitude has no row that could be
            // generated, so it returns empty at once.
            if (boundingBox.Top < greatLakesLatitudeMin)
            {
                return reports;
            }


            // Rounded to five places, these give 0.01449 degrees per row and 0.03663 degrees per
            // column.
            double latitudeStep = Math.Round(1 / 69d, 5);
            double longitudeStep = Math.Round(1 / 27.3d, 5);

            // number of degrees latitude per mile is always 1/69, no matter where you are
            var startingLongitude = RoundToNearestMultiple(Math.Min(boundingBox.Left, boundingBox.Right), longitudeStep);
            var endingLongitude = Math.Round(Math.Max(boundingBox.Left, boundingBox.Right), 5);

            // Start edges snap to multiples of the step, so cells line up between calls for
            // different boxes. End edges are only rounded to five places.
            var startingLatitude = RoundToNearestMultiple(Math.Min(boundingBox.Bottom, boundingBox.Top), latitudeStep);
            var endingLatitude = Math.Round(Math.Max(boundingBox.Bottom, boundingBox.Top), 5);

            // Snapping to the nearest multiple can land up to half a step above the minimum. If
            // that also passes the maximum in a narrow box, one step back ensures the loop still
            // visits one column. The latitude check below does the same for rows.
            if (startingLongitude > endingLongitude)
            {
                startingLongitude = startingLongitude - longitudeStep;
            }

            if (startingLatitude > endingLatitude)
            {
                startingLatitude = startingLatitude - latitudeStep;
            }


            var latitude = startingLatitude;
            while (latitude < endingLatitude)
            {
                // Rows south of the minimum latitude are skipped but still advance, so a box that
                // straddles that line generates only its northern rows.
                if (latitude < greatLakesLatitudeMin)
                {
                    latitude = latitude + latitudeStep;
                    continue;
                }

                var longitude = startingLongitude;
                while (longitude < endingLongitude)
                {
                    // A fixed 0 to 99 value derived from the coordinates decides how many reports
                    // the cell gets. The % 100 runs before Math.Abs, so the result stays within
                    // that range.
                    int positionHash = Math.Abs((int)((latitude * 8675) % 103 + (longitude * 2068) % 131) % 100);
                    // South of this latitude every threshold rises by 10, and positionHash never exceeds 99.
                    // A southern cell therefore gets at most 4 reports (1 + 3), while a northern
                    // cell can get 10 (1 + 3 + 4 + 2).
                    var greatLakesMod = 0;
                    if (latitude < mostOfSuperiorIsGreaterThanLatitude)
                    {
                        greatLakesMod = 10;
                    }

                    // For a northern cell, a hash of 81 to 99 (19 of the 100 values) gives the
                    // base report. A hash of 86 and up adds three more, 91 and up adds four, and
                    // 96 and up adds two.
                    if (positionHash > (80 + greatLakesMod))
                    {
                        // A separate hash sets the base condition from 0 to 99. The extra reports
                        // reuse it, shift it by 25 modulo 100, or move it by 10.
                        int condition = Math.Abs((int)((latitude * 123456) % 157 + (longitude * 654321) % 199) % 100);

                        var location = new GeoCoordinate(latitude, longitude);
                        reports.Add(GenerateFakeStatusReport(location, condition, fromTime));

                        if (positionHash > (85 + greatLakesMod))
                        {
                            // Small fixed degree offsets keep the clustered reports close to the
                            // cell point.
                            var locationOne = new GeoCoordinate(latitude - .001, longitude + .001);
                            var locationOneOne = new GeoCoordinate(latitude + .04, longitude - .0001);
                            var locationOneTwo = new GeoCoordinate(latitude - .009, longitude + .03);
                            reports.Add(GenerateFakeStatusReport(locationOne, condition, fromTime, 7));
                            reports.Add(GenerateFakeStatusReport(locationOneOne, (condition + 25) % 100, fromTime, 8));
                            reports.Add(GenerateFakeStatusReport(locationOneTwo, condition, fromTime, 9));
                        }

                        if (positionHash > (90 + greatLakesMod))
                        {
                            var locationTwo = new GeoCoordinate(latitude + .001, longitude + .001);
                            var locationTwoOne = new GeoCoordinate(latitude + .0005, longitude - .0001);
                            var locationTwoTwo = new GeoCoordinate(latitude - .003, longitude + .001);
                            var locationTwoThree = new GeoCoordinate(latitude - .0005, longitude - .002);
                            // Counting the base report's 0, every report in one cell has its own
                            // modifier from 0 to 9. This varies its user, its text and whether it
                            // gets a description.
                            reports.Add(GenerateFakeStatusReport(locationTwo, condition, fromTime, 1));
                            reports.Add(GenerateFakeStatusReport(locationTwoOne, (condition + 25) % 100, fromTime, 2));
                            reports.Add(GenerateFakeStatusReport(locationTwoTwo, condition, fromTime, 3));
                            reports.Add(GenerateFakeStatusReport(locationTwoThree, condition, fromTime, 4));
                        }

                        if (positionHash > (95 + greatLakesMod))
                        {
                            var locationThree = new GeoCoordinate(latitude - .01, longitude + .007);
                            var locationFour = new GeoCoordinate(latitude + .02, longitude + .01);
                            // The clamps keep the condition between 0 and 100. With condition at most 99,
                            // condition + 10 reaches 109 before the cap.
                            reports.Add(GenerateFakeStatusReport(locationThree, Math.Max(condition - 10, 0), fromTime, 5));
                            reports.Add(GenerateFakeStatusReport(locationFour, Math.Min(condition + 10, 100), fromTime, 6));
                        }
                    }

                    longitude = longitude + longitudeStep;
                }
                latitude = latitude + latitudeStep;
            }

            return reports;
        }


        /// <summary>
        /// Builds one feature collection with a single point. The id comes from the coordinates
        /// alone, so a given point maps to the same Guid every time.
        /// </summary>
        RidingConditionReportCollectionDto GenerateFakeStatusReport(GeoCoordinate point, int condition, DateTime fromTime, int randomModifier = 0)
        {

            var now = SyncTime.UtcNow;
            var span = now.Subtract(fromTime).TotalSeconds;
            var seconds = span - 1;
            // (condition + 25) * π modulo condition is always below condition, so dividing by 100
            // gives a fraction under 1 of the window. Example: condition 50 gives 75π ≈ 235.62,
            // which is ≈ 35.62 modulo 50, so the fraction is 0.3562. Over a one-day window of
            // about 86399 seconds, that puts the report about 30774 seconds after fromTime.
            // Condition 0 takes 0 directly and so avoids a modulo by zero.
            var randomTime = condition == 0 ? 0 : (int)(((condition + 25) * Math.PI) % condition / 100 * seconds);
            // A report gets a description when the time plus ten times the modifier, taken modulo
            // 100, exceeds 50. randomTime depends on the current time, so whether a report has
            // text can change between calls.
            var additionalText = ((randomTime + 10 * randomModifier) % 100 > 50) ? CreateReportText(condition, randomModifier) : string.Empty;

            // The id uses only the fractional part of each coordinate, read as the digits after
            // the point in invariant format.
            var latitude = point.Latitude - Math.Truncate(point.Latitude);
            var longitude = point.Longitude - Math.Truncate(point.Longitude);

            var latitudeString = latitude.ToString(CultureInfo.InvariantCulture).Split('.')[1];
            var longitudeString = longitude.ToString(CultureInfo.InvariantCulture).Split('.')[1];
            // Up to six fractional digits are kept per coordinate. Together they fill the twelve
            // characters of the last Guid group, and decimal digits are valid hex there.
            var latitudeSixChars = latitudeString.Length > 6 ? latitudeString.Substring(0, 6) : latitudeString.PadLeft(6);
            var longitudeSixChars = longitudeString.Length > 6 ? longitudeString.Substring(0, 6) : longitudeString.PadLeft(6);
            var paddedGuid = (latitudeSixChars + longitudeSixChars).PadLeft(12);
            Guid.TryParse("00000000-0000-0000-0000-" + paddedGuid, out var idGuid);

            var report = new RidingConditionReportCollectionDto()
            {
                Guid = idGuid,
                FeatureCollection = new FeatureCollectionDto()
                {
                    Type = FeaturePropertiesDto.PropFeatureType.RideCondition.ToString(),
                    Features = new System.Collections.Generic.List<FeatureDto>()
                        {
                            new FeatureDto()
                            {
                                Type = "Feature",
                                Geometry = new PointGeometryDto()
                                {
                                    Type = GeometryDto.GeometryType.Point.ToString(),
                                    Coordinates = new double[]{ point.Latitude, point.Longitude }
                                },
                                Properties = new RidingConditionReportPropertiesDto()
                                {
                                    Condition = condition,
                                    Description = additionalText,
                                    FeatureType = FeaturePropertiesDto.PropFeatureType.RideCondition.ToString(),
                                    Id = idGuid.ToString(),
                                    ReportedTime = fromTime.AddSeconds(randomTime),
                                    ReportedByRider = CreateReportUser(condition, randomModifier),
                                    RideType = AppSku.SNO.ToString()
                                }

                            }
                        }
                }
            };

            return (report);

        }
    }
}
