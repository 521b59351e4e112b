/*
 * Reads Mapbox geocoding answers from JSON and turns a reverse geocoding answer into an Address. A
 * feature's Type is its first place type, or else the part of its id before the first dot.
 * ToAddress walks the first feature and then its context, filling the Address fields that each
 * type names.
 */
using System.Linq;
using DalleVik.Portable.Models;
using Newtonsoft.Json;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// One place of a Mapbox geocoding answer; its context lists the larger places it lies in (place, region, country ...).
    /// </summary>
    public class MapboxFeature
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("place_type")] public string[] PlaceType { get; set; }
        [JsonProperty("text")] public string Text { get; set; }
        [JsonProperty("place_name")] public string PlaceName { get; set; }
        [JsonProperty("address")] public string HouseNumber { get; set; }
        [JsonProperty("short_code")] public string ShortCode { get; set; }
        [JsonProperty("center")] public double[] Center { get; set; }
        [JsonProperty("context")] public MapboxFeature[] Context { get; set; }

        /// <summary>
        /// Example: with no place_type and an id of "place.123", Type is "place"; with both null,
        /// Type is null and the feature matches no case below.
        /// </summary>
        public string Type => PlaceType?.FirstOrDefault() ?? Id?.Split('.')[0];
    }

    public class ForwardGeocodeResponse
    {
        [JsonProperty("features")] public MapboxFeature[] Features { get; set; }
    }

    /// <summary>
    /// A reverse geocoding answer: the most specific place first.
    /// </summary>
    public class LocationLookupDto : ForwardGeocodeResponse
    {
        public Address ToAddress()
        {
            // A null or empty features array gives null rather than an empty Address.
            var first = Features?.FirstOrDefault();
            if (first == null)
                return null;
            var address = new Address();
            // The first feature leads, followed by each context entry in order; a later part of
            // the same type overwrites an earlier one, and unknown types are skipped.
            foreach (var part in new[] { first }.Concat(first.Context ?? new MapboxFeature[0]))
            {
                switch (part.Type)
                {
                    case "address":
                        address.Street = part.Text;
                        // Example: house number "12" and text "Main St" give "12 Main St"; without
                        // a house number the field is just the text.
                        address.HouseNumberAndStreet = string.IsNullOrEmpty(part.HouseNumber) ? part.Text : part.HouseNumber + " " + part.Text;
                        break;
                    case "poi": address.Poi = part.Text; break;
                    case "neighborhood": address.Neighborhood = part.Text; break;
                    case "locality": address.Locality = part.Text; break;
                    case "place": address.Place = address.City = part.Text; break;
                    case "district": address.District = address.County = part.Text; break;
                    case "postcode": address.PostalCode = address.ZipCode = part.Text; break;
                    case "region":
                        address.Region = address.State = part.Text;
                        // Only the part after the last hyphen of the short code is kept,
                        // upper-cased: "us-ca" gives "CA"; a null short code leaves RegionCode
                        // null.
                        address.RegionCode = part.ShortCode?.Split('-').Last().ToUpperInvariant();
                        break;
                    case "country":
                        address.Country = part.Text;
                        address.CountryCode = part.ShortCode?.ToUpperInvariant();
                        break;
                }
            }
            return address;
        }
    }
}
