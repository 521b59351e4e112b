/*
 * Reads a dealer record from JSON and turns it into the app's Dealer model. ConvertToDealer first
 * converts the raw product line strings and drops the dealer when none remain. It then copies
 * address, phone, website, id, coordinates and weekly hours, and picks the display name by the app
 * SKU. CreateDealer supplies the instance being filled, so a subclass can return a Dealer subtype
 * and still reuse the mapping. The nested types mirror the JSON sub-objects for geometry, address
 * and opening hours.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.Dto.V1
{
    public class DealerDto
    {
        [JsonProperty("dealerId")]
        public string DealerId { get; set; }

        [JsonProperty("dealerName")]
        public string DealerName { get; set; }

        [JsonProperty("indianName")]
        public string IndianName { get; set; }

        [JsonProperty("slingshotName")]
        public string SlingshotName { get; set; }

        [JsonProperty("distance")]
        public string Distance { get; set; }

        [JsonProperty("address")]
        public AddressDetail Address { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("hours")]
        public List<Hour> Hours { get; set; }

        [JsonProperty("productLines")]
        public List<string> RawProductLines { get; set; }

        [JsonProperty("geometry")]
        public DealerGeometry Geometry { get; set; }

        public virtual Dealer ConvertToDealer()
        {

            var productLines = ProductLinesListConverter.ConvertProductLinesList(this.RawProductLines);

            // A dealer whose raw product lines convert to an empty list yields null instead of a
            // Dealer, so callers get null for it.
            if (productLines.Count == 0)
            {
                return null;
            }

            var dealer = CreateDealer();
            // Only the names of the converted entries are kept, copied into a new
            // ObservableCollection.
            dealer.ProductLines = new System.Collections.ObjectModel.ObservableCollection<string>(productLines.Select(p => p.Name));

            var address = new Address
            {
                City = this.Address.City,
                Street = this.Address.Street,
                State = this.Address.State,
                PostalCode = this.Address.PostalCode,
            };

            dealer.Address = address;
            // The name is chosen in order: for the IND SKU a non-empty IndianName wins, for the
            // SLG SKU a non-empty SlingshotName wins, and otherwise DealerName is used even if it
            // is empty.
            if (AppConfig.AppSku == AppSku.IND && !string.IsNullOrEmpty(IndianName))
            {
                dealer.Name = IndianName;
            }
            else if (AppConfig.AppSku == AppSku.SLG && !string.IsNullOrEmpty(SlingshotName))
            {
                dealer.Name = SlingshotName;
            }
            else
            {
                dealer.Name = DealerName;
            }

            dealer.Phone = PhoneNumber;

            // Without geometry the dealer's GeoCoordinate is left as CreateDealer set it.
            if (Geometry != null)
            {
                dealer.GeoCoordinate = new GeoCoordinate(Geometry.Latitude, Geometry.Longitude);
            }

            dealer.Website = Website;
            dealer.Id = DealerId;
            // A fresh WeekHours is filled from the raw Hours list on each conversion.
            dealer.Hours = new WeekHours();
            dealer.Hours.SetAllHoursForDealer(this.Hours);

            return dealer;
        }

        protected virtual Dealer CreateDealer()
        {
            return new Dealer();
        }


        public class DealerGeometry
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("coordinates")]
            public List<double> Coordinates { get; set; }

            /// <summary>
            /// Coordinates are ordered longitude then latitude, so [-93.2, 44.9] gives Longitude
            /// -93.2 and Latitude 44.9; a list with fewer than two entries throws on access.
            /// </summary>
            public double Longitude => Coordinates[0];
            public double Latitude => Coordinates[1];
        }

        public class AddressDetail
        {
            [JsonProperty("street")]
            public string Street { get; set; }

            [JsonProperty("city")]
            public string City { get; set; }

            [JsonProperty("state")]
            public string State { get; set; }

            [JsonProperty("postalCode")]
            public string PostalCode { get; set; }
        }

        public class Hour
        {
            [JsonProperty("day")]
            public string Day { get; set; }

            [JsonProperty("open")]
            public string Open { get; set; }

            [JsonProperty("close")]
            public string Close { get; set; }
        }
    }
}
