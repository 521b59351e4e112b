/*
 * Fetches points of interest inside a latitude/longitude rectangle from the Factual places API and
 * turns them into app PointOfInterest objects. GetPlaces maps the requested POIType to a JSON
 * filter, and GetPlacesData builds an OAuth-signed GET request and deserializes the reply into the
 * nested FactualPlacesDto classes. GetPlaces then checks the status, drops some medical results,
 * and copies each Datum into a PointOfInterest. AddDayHours and FormatTime fill in opening hours,
 * converting 24-hour times into 12-hour AM/PM text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Splat;
using DalleVik.Portable.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using AsyncOAuth;

namespace DalleVik.Portable.Services
{
    public class FactualServiceClient : IEnableLogger
    {
        #region Factual GetPlaces Data Transfer Object

        /// <summary>
        /// Shape of the JSON reply. Newtonsoft fills it by matching property names, so the
        /// JsonProperty names must stay equal to the API's field names.
        /// </summary>
        public class FactualPlacesDto
        {
            /// <summary>
            /// Each day is a list of intervals, and each interval is a list of strings. AddDayHours
            /// reads element 0 of an interval as the opening time and element 1 as the closing
            /// time.
            /// </summary>
            public class Hours
            {
                [JsonProperty("monday")]
                public List<List<string>> Monday { get; set; }

                [JsonProperty("tuesday")]
                public List<List<string>> Tuesday { get; set; }

                [JsonProperty("wednesday")]
                public List<List<string>> Wednesday { get; set; }

                [JsonProperty("thursday")]
                public List<List<string>> Thursday { get; set; }

                [JsonProperty("friday")]
                public List<List<string>> Friday { get; set; }

                [JsonProperty("saturday")]
                public List<List<string>> Saturday { get; set; }

                [JsonProperty("sunday")]
                public List<List<string>> Sunday { get; set; }
            }

            public class Datum
            {
                [JsonProperty("factual_id")]
                public string Id { get; set; }

                [JsonProperty("name")]
                public string Name { get; set; }

                [JsonProperty("address")]
                public string Address { get; set; }

                [JsonProperty("category_ids")]
                public List<int> CategoryIds { get; set; }

                [JsonProperty("category_labels")]
                public List<List<string>> CategoryLabels { get; set; }

                [JsonProperty("country")]
                public string Country { get; set; }

                [JsonProperty("email")]
                public string Email { get; set; }

                [JsonProperty("hours")]
                public Hours Hours { get; set; }

                [JsonProperty("hours_display")]
                public string HoursDisplay { get; set; }

                [JsonProperty("latitude")]
                public double Latitude { get; set; }

                [JsonProperty("locality")]
                public string Locality { get; set; }

                [JsonProperty("longitude")]
                public double Longitude { get; set; }

                [JsonProperty("postcode")]
                public string PostalCode { get; set; }

                [JsonProperty("region")]
                public string Region { get; set; }

                [JsonProperty("tel")]
                public string Phone { get; set; }

                [JsonProperty("website")]
                public string Website { get; set; }

                /// <summary>
                /// Single-line dump of every field, used by the debug logging in GetPlaces.
                /// </summary>
                public override string ToString()
                {
                    return String.Format("[Datum: Id={0}, Name={1}, Address={2}, CategoryIds=[{3}], CategoryLabels=[{4}], Country={5}, Email={6}, Hours={7}, HoursDisplay={8}, Latitude={9}, Locality={10}, Longitude={11}, PostalCode={12}, Region={13}, Phone={14}, Website={15}]", Id, Name, Address, string.Join(",", CategoryIds), string.Join(",", CategoryLabels), Country, Email, Hours, HoursDisplay, Latitude, Locality, Longitude, PostalCode, Region, Phone, Website);
                }
            }

            public class Result
            {
                /// <summary>
                /// Has no JsonProperty attribute, so it relies on Newtonsoft's default name
                /// matching, which ignores case, to bind the "data" field.
                /// </summary>
                public List<Datum> Data { get; set; }
            }

            [JsonProperty("status")]
            public string Status { get; set; }

            [JsonProperty("response")]
            public Result Response { get; set; } 

            [JsonProperty("message")]
            public Result Message { get; set; } 
        }

        #endregion

        #region Fields

        public const string FactualPingUri = "http://factual.com";
        const string ConsumerKey = "YOUR_FACTUAL_CONSUMER_KEY";
        const string ConsumerSecret = "YOUR_FACTUAL_CONSUMER_SECRET";

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns null when the type has no filter or the status is not ok. Otherwise it returns a
        /// new list with one entry per datum that is kept.
        /// </summary>
        public async Task<List<PointOfInterest>> GetPlaces(double north, double west, double south, double east, POIType poiType)
        {
            var loadForFilter = string.Empty;
            // Each supported type maps to a filter string that is appended to the query. Any other
            // POIType returns null before a request is made.
            switch (poiType)
            {
                case POIType.Food:
                    loadForFilter = @"&filters={""category_ids"":{""$includes_any"":[338]}}";
                    break;
                case POIType.Fuel:
                    loadForFilter = @"&filters={""category_ids"":{""$includes_any"":[417]}}";
                    break;
                case POIType.Lodging:
                    loadForFilter = @"&filters={""category_ids"":{""$includes_any"":[432]}}";
                    break;
                case POIType.Medical:
                    // Medical results must match one of the listed category ids and also have a
                    // name that matches the search words, combined with $and.
                    loadForFilter = @"&filters={""$and"":[{""category_ids"":{""$includes_any"":[70,71,74]}},{""name"":{""$search"":""urgent,urgency,emergency,room,hospital,medical center""}}]}";
                    break;
              
                default:
                    return null;
            }

            var placesDto = await GetPlacesData(north, west, south, east, loadForFilter);

            // The status check ignores case and only needs "ok" to appear somewhere in the status
            // text.
            if (!placesDto.Status.ToLower().Contains("ok"))
                return null;


            var pois = new List<PointOfInterest>();
            foreach (var datum in placesDto.Response.Data)
            {
                // Medical places whose lowercased name contains " md" are logged and skipped, so
                // they are not added to the result.
                if (poiType == POIType.Medical && datum.Name.ToLower().Contains(" md"))
                {
                    this.Log().Debug($"Throw out: {datum}");
                    continue;
                }
                this.Log().Debug(datum);
                // The pin image name is built from the enum name. For example, Fuel gives
                // "PinPOIFuel.png". The numeric Id is the hash code of the string id.
                var poi = new PointOfInterest
                {
                    PinImageName = string.Format("PinPOI{0}.png", poiType.ToString()),
                    Name = datum.Name,
                    GeoCoordinate = new GeoCoordinate(datum.Latitude, datum.Longitude),
                    POIType = poiType,
                    Phone = datum.Phone,
                    Address = new Address{ City = datum.Locality, State = datum.Region, PostalCode = datum.PostalCode, Country = datum.Country, Street = datum.Address },
                    Website = datum.Website,
                    Email = datum.Email,
                    Hours = new WeekHours(),
                    OfflineSource = false,
                    Id = datum.Id.GetHashCode()
                };

                //add the hours of business
                if (datum.Hours != null)
                {
                    // Each day is read separately, so a day that is missing or too short leaves
                    // the other days unaffected.
                    AddDayHours("Monday", datum.Hours.Monday, poi.Hours);
                    AddDayHours("Tuesday", datum.Hours.Tuesday, poi.Hours);
                    AddDayHours("Wednesday", datum.Hours.Wednesday, poi.Hours);
                    AddDayHours("Thursday", datum.Hours.Thursday, poi.Hours);
                    AddDayHours("Friday", datum.Hours.Friday, poi.Hours);
                    AddDayHours("Saturday", datum.Hours.Saturday, poi.Hours);
                    AddDayHours("Sunday", datum.Hours.Sunday, poi.Hours);
                }

                pois.Add(poi);
            }


            // ToList copies pois, so the caller receives a separate list.
            return pois.ToList<PointOfInterest>();
        }

        /// <summary>
        /// Only the first interval of a day is used. For [["08:00","12:00"],["13:00","17:00"]], it
        /// stores 8:00 AM to 12:00 PM, and the afternoon interval is dropped.
        /// </summary>
        static void AddDayHours(string day, List<List<string>> dayDto, WeekHours listToAddTo)
        {
            // Returns early if the day is null, has no intervals, or the first interval has fewer
            // than two times. This keeps the index reads below in range.
            if (dayDto == null || dayDto.Count < 1 || dayDto[0].Count < 2)
                return;


            listToAddTo.SetDayHours(day, FormatTime(dayDto[0][0]), FormatTime(dayDto[0][1]));
        }

        /// <summary>
        /// Converts "HH:mm" to 12-hour time. Input that is null, not split into two parts by a
        /// colon, or not numeric is returned unchanged.
        /// </summary>
        static string FormatTime(string h24mm)
        {
            if (h24mm == null)
                return null;
            var hh_mm = h24mm.Split(':');
            if (hh_mm.Length != 2)
                return h24mm;


            var hours = 0;
            var minutes = 0;
            var hoursOk = int.TryParse(hh_mm[0], out hours);
            var minutesOk = int.TryParse(hh_mm[1], out minutes);

            if (!hoursOk || !minutesOk)
                return h24mm;

            // Hours 0–11 are AM and 12 and up are PM.
            var ampm = hours < 12 ? "AM" : "PM";
            // Maps 24-hour to 12-hour time. For example, 13 becomes (24 % 12) + 1 = 1, 0 becomes
            // (11 % 12) + 1 = 12, and 12 becomes (23 % 12) + 1 = 12.
            hours = (hours + 11) % 12 + 1;

            // D2 pads minutes to two digits, so "13:5" becomes "1:05 PM".
            return $"{hours}:{minutes:D2} {ampm}";
        }

        private async Task<FactualPlacesDto> GetPlacesData(double north, double west, double south, double east, string filter)
        {
            // The OAuth handler signs each request sent through this HttpClient with the consumer
            // key and secret.
            var handler = new OAuthMessageHandler(ConsumerKey, ConsumerSecret);

            var httpClient = new HttpClient(handler);

            HttpResponseMessage response;

            // The $rect corners are written south, west, north, east. The invariant culture keeps
            // '.' as the decimal separator, so 59.91 is never written as 59,91. The query text is
            // left empty, and results are capped at 50.
            var url = AppConfig.FactualApiBaseUrl + "t/places" +
                      "?q=" + 
                      "&geo={\"$rect\":[" + string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", south, west, north, east) + "]}" + 
                      filter + 
                      "&include_count=false&limit=50";

            response = await httpClient.GetAsync(url ).
                                        ConfigureAwait(false);

            var rawHtml = await response.Content.ReadAsStringAsync();

            // The raw reply is JSON, not HTML, despite the variable name. It is mapped directly
            // onto FactualPlacesDto, and GetPlaces reads its Status and Response.
            var placesDto = JsonConvert.DeserializeObject<FactualPlacesDto>(rawHtml);

            return placesDto;
        }

        #endregion
    }
}
