/*
 * Builds fake vehicle telemetry for one vehicle id without any network call. Get reduces the id to
 * a digit from 0 to 9, and every reading is derived from that digit, so the same id yields the
 * same figures for the same hash code. The digit also picks one of the fixed position tracks.
 * Readings scale with the app's SKU setting. Post accepts data and discards it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Stands in for the vehicle data service. It keeps no state between calls apart from the
    /// static tracks.
    /// </summary>
    public class MockVehicleDataServiceClient : IVehicleDataServiceClient
    {
        public MockVehicleDataServiceClient()
        {
        }

        /// <summary>
        /// Six fixed tracks of latitude/longitude positions. Get treats each track's first entry as
        /// the current location and returns the whole track as the history, so every track must
        /// hold at least one position.
        /// </summary>
        private static readonly Position[][] mockLocations =
        {
            new []
            {
                new Position (46.00564784722527, -92.15549936314845),
                new Position (46.00568057516594, -92.15318306581192),
                new Position (46.005659346835166, -92.15169796544667),
                new Position (46.00565301181065, -92.14993509404901),
                new Position (46.00622011461882, -92.15023635536507),
                new Position (46.00697219951647, -92.150214525746),
                new Position (46.00736356579933, -92.14985718294936),
                new Position (46.00766378803113, -92.14928740474586),
                new Position (46.00792240059548, -92.14847340538707),
                new Position (46.008137962021685, -92.14767312253035),
                new Position (46.00830189547045, -92.14704337311933),
                new Position (46.00857481404892, -92.14653093630123),
                new Position (46.009009974813715, -92.14640650170996),
                new Position (46.009569913625235, -92.14649299378299),
                new Position (46.010148895782045, -92.14611908755988),
                new Position (46.01065941227192, -92.14533020771715),
                new Position (46.011010086361, -92.14472077263427),
                new Position (46.011221546964116, -92.14417848052481),
                new Position (46.01148232817503, -92.14382700767975),
                new Position (46.01148081189504, -92.14345975983098),
                new Position (46.01107002173944, -92.14333225012898),
                new Position (46.01068125857572, -92.14343151281729),
                new Position (46.010360378779424, -92.14338348451211)
            },
            new []
            {
                new Position (47.5105061033055, -91.32332873117176),
                new Position (47.5107695388104, -91.32358633783352),
                new Position (47.51102003283036, -91.32385298450882),
                new Position (47.51129556259743, -91.3239861330052),
                new Position (47.51138988818928, -91.32368179526875),
                new Position (47.511196313743085, -91.3233833353419),
                new Position (47.51106261115495, -91.32322301310833),
                new Position (47.51099703877803, -91.32302237064633),
                new Position (47.51107111208688, -91.32281125866339),
                new Position (47.51120736056944, -91.32258625891464),
                new Position (47.51125012229907, -91.32240615669926),
                new Position (47.511295441847956, -91.32214265127314),
                new Position (47.511180475406164, -91.32186073119865),
                new Position (47.51102049990766, -91.32160278664142),
                new Position (47.51094972172685, -91.32132444655636),
                new Position (47.511008151948644, -91.32102736453486),
                new Position (47.511126336331415, -91.32054685360013),
                new Position (47.51123267946859, -91.32003645987093),
                new Position (47.5113060454193, -91.31975026044198),
                new Position (47.51128136011477, -91.31913154960453),
                new Position (47.5111098874456, -91.31886137648087),
                new Position (47.510934506340924, -91.31863518231091),
                new Position (47.51078819172344, -91.31853932673528),
                new Position (47.51064668174592, -91.31829001488347),
                new Position (47.510635321202834, -91.31802307484156),
                new Position (47.510708914451655, -91.31768787794988),
                new Position (47.51094800339127, -91.31734694141903),
                new Position (47.51107297577515, -91.31702697779207),
                new Position (47.511104708460934, -91.31667432624187),
                new Position (47.51092622365795, -91.31637282263642),
                new Position (47.51070356646476, -91.31607265162262),
                new Position (47.510561242604695, -91.31566741288154),
                new Position (47.51047986466875, -91.31524184728661),
                new Position (47.51049880294277, -91.31456746424121),
                new Position (47.51049201211945, -91.31393867612971),
                new Position (47.51051419430764, -91.31318141412939),
                new Position (47.51050955887442, -91.31271519499441),
                new Position (47.51050583681588, -91.31221897846862),
                new Position (47.510585462936035, -91.31173450904916),
                new Position (47.51085172992903, -91.31126653036935),
                new Position (47.51117685946976, -91.31078414965131),
                new Position (47.5116005307233, -91.31022320329373),
                new Position (47.51203515192647, -91.30963893094611),
                new Position (47.511977645441924, -91.30899621839797),
                new Position (47.51194952179037, -91.30746973238581),
                new Position (47.51206801432611, -91.30679238031314),
                new Position (47.511754513475424, -91.30568262157192)
            },
            new []
            {
                new Position (45.95783359216035, -92.15990283312395),
                new Position (45.957704365195056, -92.1614369794098),
                new Position (45.95675534109252, -92.16238704030941),
                new Position (45.95606135728073, -92.16330847733146),
                new Position (45.95586475112115, -92.1631171215932),
                new Position (45.9552156196492, -92.16407184456558),
                new Position (45.9546640257136, -92.16497467114324),
                new Position (45.954869246989595, -92.16674476538402),
                new Position (45.9554054531229, -92.1682592953971),
                new Position (45.955595659946496, -92.17092565450399),
                new Position (45.9566329313713, -92.1731456238234),
                new Position (45.95836111435056, -92.17444774209793),
                new Position (45.9586930959485, -92.17624085644997),
                new Position (45.95959004668256, -92.17706194338685),
                new Position (45.9610063768354, -92.17726608987728),
                new Position (45.962310740181906, -92.17709886828966),
                new Position (45.963627480521716, -92.17870802894446),
                new Position (45.96419197930782, -92.17979519321794),
                new Position (45.96423446823103, -92.18077757060506)
            },
            new []
            {
                new Position(46.0101701, -91.4435637),
                new Position(46.0111107, -91.4427218),
                new Position(46.0121605, -91.4433275),
                new Position(46.0112342, -91.4467124),
                new Position(46.0079351, -91.4466742),
                new Position(46.0056714, -91.4466787),
                new Position(46.0047407, -91.44661),
                new Position(46.0045273, -91.442442),
                new Position(46.0042273, -91.4397312),
                new Position(46.0027459, -91.4377008),
                new Position(46.0016877, -91.4358307),
                new Position(46.0012287, -91.4333329),
                new Position(46.0011169, -91.4304091),
                new Position(46.0008948, -91.4261538),
                new Position(46.0017285, -91.4221335),
                new Position(46.0020526, -91.4188164),
                new Position(46.0024603, -91.4153358),
                new Position(46.0035648, -91.412519)
            },
            new []
            {
                new Position(46.1016023, -91.8211759),
                new Position(46.1015835, -91.8233872),
                new Position(46.1016198, -91.8237474),
                new Position(46.1038084, -91.8227174),
                new Position(46.1081513, -91.8206099),
                new Position(46.1121484, -91.818685),
                new Position(46.1171456, -91.8162535),
                new Position(46.1168792, -91.815769),
                new Position(46.1169091, -91.8152214),
                new Position(46.1171182, -91.814456),
                new Position(46.1173559, -91.8137541),
                new Position(46.1173003, -91.8134584),
                new Position(46.1168401, -91.8134852),
                new Position(46.1164189, -91.8136476),
                new Position(46.1160747, -91.8134487)
            },
            new []
            {
                new Position(46.2408239, -91.7956974),
                new Position(46.2408399, -91.794645),
                new Position(46.2437952, -91.7947122),
                new Position(46.2446007, -91.7953293),
                new Position(46.2446884, -91.7939234),
                new Position(46.2455821, -91.7894003),
                new Position(46.2449897, -91.7885232),
                new Position(46.241545, -91.7878745),
                new Position(46.2406872, -91.7867264),
                new Position(46.2403686, -91.7863553),
                new Position(46.2398781, -91.7850755),
                new Position(46.2383137, -91.7832684)
            }
        };

        /// <summary>
        /// Returns an already completed task, so callers that await it continue at once. A null
        /// vehicleGuid throws on the GetHashCode call.
        /// </summary>
        public Task<VehicleData> Get(string vehicleGuid)
        {
            // The remainder of the hash by 10 lies between -9 and 9, and Math.Abs folds it to
            // 0..9. For example, a hash of -37 gives -7 and then 7.
            int digit = Math.Abs (vehicleGuid.GetHashCode () % 10);
            // Odometer in meters grows in steps of 404 miles per digit, with (digit + 5)^4 added
            // so that digit 0 is not zero. For digit 3 it is three times the meter value of 404
            // miles plus 8^4 = 4096.
            double odometer = Distance.InStatuteMiles (404).Meters * digit + Math.Pow ((digit + 5), 4); 
            // There are only six tracks, so digits 6 to 9 reuse tracks 0 to 3. For example, digit
            // 8 gets track 2.
            Position[] locations = mockLocations [digit % mockLocations.Length];
            // IND builds scale the distance figures below by ten.
            int skuMultiplyer = AppConfig.AppSku == AppSku.IND ? 10 : 1;
            // The cast takes the double value of the Distance itself, not its Meters property. The
            // oil and service figures below come from this value with the same cast, so they stay
            // in the same unit.
            double fuelRange = (double)Distance.InStatuteMiles (500) * skuMultiplyer;
            // Miles per hour of running, used to turn the odometer into engine hours. It is 45 for
            // IND and 12.5 otherwise.
            double burnRate = AppConfig.AppSku == AppSku.IND ? 45 : 12.5;
            // Rises 9.4 points per digit from 1. The highest digit, 9, gives 85.6, so the 100 cap
            // is never reached.
            double fuelLevel = Math.Min (digit * 9.4 + 1, 100);
            double maximumOilLife = fuelRange;
            // The remaining oil life shrinks by 40.4 miles per digit, times the SKU factor. For
            // digit 9 outside IND this is the value of 500 miles less that of 363.6 miles, so it
            // stays positive for every digit.
            double distanceUntilOilChange = maximumOilLife - (double)Distance.InStatuteMiles (digit * 40.4 * skuMultiplyer);
            // Hours = meters driven / meters per hour. With digit 0 outside IND this is 625 m /
            // (12.5 miles in meters).
            double hours = odometer / (Distance.InStatuteMiles (burnRate).Meters);
            // Same pattern as the oil change, but at 20.7 miles per digit, so the next service
            // always comes later than the oil change for any digit above 0.
            double distanceUntilNextService = maximumOilLife - (double)Distance.InStatuteMiles (digit * 20.7 * skuMultiplyer);
            DateTime utcNow = DateTime.UtcNow;
         
            // Several tire, voltage and range values are fixed or only switch on the digit's
            // parity, rather than following the per-vehicle figures above.
            return Task.FromResult (new VehicleData {
                BatteryVoltage = 12.5 + (digit / 10),
                FuelLevel = fuelLevel,
                FuelRange = Distance.InStatuteMiles (180 * (fuelLevel / 100)),
                Odometer = (Distance)odometer,
                TirePressures = new TirePressures
                    {
                        FrontLeft = 55,
                        FrontRight = 55,
                        RearLeft = digit % 2 == 0 ? 30 : 55,
                        RearRight = 55,
                        Front = 32,
                        Rear = digit % 2 == 0 ? 220 : 150
                    },
                TirePressureLowIndicators = new TirePressureLowIndicators
                { 
                    FrontLeft = false,
                    FrontRight = false,
                    RearLeft =  digit % 2 == 0,
                    RearRight = false,
                    Front = false,
                    Rear = digit % 2 == 0
                },
                MaximumOilLife = (Distance)maximumOilLife,
                DistanceUntilOilChange = (Distance)distanceUntilOilChange,
                Hours = hours,
                DistanceToNextService = (Distance)distanceUntilNextService,
                Timestamp = utcNow.AddDays (-5),
                Location = locations[0],
                LocationHistory = locations
            });
        }

        /// <summary>
        /// Ignores both arguments and returns a completed task, so nothing posted is stored or
        /// affects later Get results.
        /// </summary>
        public Task Post(string vehicleGuid, VehicleDataDto dto)
        {
            return Task.CompletedTask;
        }
    }
}
