/*
 * Converts warranty data between the Warranty model and a string-only form used for JSON. The
 * Warranty constructor overload turns each date into text with Convert.ToString, and
 * ConvertToWarranty parses the text back with Convert.ToDateTime. Both calls use the current
 * culture, so text written under one culture may fail to parse, or swap day and month, under
 * another. The coverage value is passed through unchanged both ways, and each property maps to a
 * camelCase JSON key.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Dto.V1
{
    public class WarrantyResponseDto
    {
        #region Private Variables

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _purchaseDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _registrationDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _warrantyExpirationDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _rensarenStartDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _rensarenEndDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _extendServiceContractCoverage;

        #endregion

        /// <summary>
        /// Leaves every field null, which is the state after deserialization when a key is missing.
        /// </summary>
        public WarrantyResponseDto()
        {

        }

        /// <summary>
        /// A null warranty throws NullReferenceException on the first member access. Each date
        /// becomes culture-formatted text, and a null boxed value becomes an empty string.
        /// </summary>
        public WarrantyResponseDto(Warranty warranty)
        {
            WarrantyExpirationDate = Convert.ToString(warranty.ExpirationDate);
            PurchaseDate = Convert.ToString(warranty.PurchaseDate);
            RegistrationDate = Convert.ToString(warranty.RegistrationDate);
            RensarenStartDate = Convert.ToString(warranty.RensarenStartDate);
            RensarenEndDate = Convert.ToString(warranty.RensarenEndDate);
            // Copied as-is, with no formatting, since it is already a string on both sides.
            ExtendServiceContractCoverage = warranty.ExtendServiceContractCoverage;
        }


        [JsonProperty("purchaseDate")]
        public string PurchaseDate
        {
            get { return _purchaseDate; }
            set { _purchaseDate = value; }
        }

        [JsonProperty("registrationDate")]
        public string RegistrationDate
        {
            get { return _registrationDate; }
            set { _registrationDate = value; }
        }

        [JsonProperty("warrantyExpirationDate")]
        public string WarrantyExpirationDate
        {
            get { return _warrantyExpirationDate; }
            set { _warrantyExpirationDate = value; }
        }

        [JsonProperty("rensarenStartDate")]
        public string RensarenStartDate
        {
            get { return _rensarenStartDate; }
            set { _rensarenStartDate = value; }
        }

        [JsonProperty("rensarenEndDate")]
        public string RensarenEndDate
        {
            get { return _rensarenEndDate; }
            set { _rensarenEndDate = value; }
        }

        [JsonProperty("extendServiceContractCoverage")]
        public string ExtendServiceContractCoverage
        {
            get { return _extendServiceContractCoverage; }
            set { _extendServiceContractCoverage = value; }
        }

        /// <summary>
        /// Convert.ToDateTime returns DateTime.MinValue for a null string and throws
        /// FormatException for text it cannot parse. Because it returns a plain DateTime, no date
        /// comes back as null.
        /// </summary>
        public Warranty ConvertToWarranty()
        {
            var warranty = new Warranty
            {
                ExpirationDate = Convert.ToDateTime(WarrantyExpirationDate),
                PurchaseDate = Convert.ToDateTime(PurchaseDate),
                RegistrationDate = Convert.ToDateTime(RegistrationDate),
                RensarenStartDate = Convert.ToDateTime(RensarenStartDate),
                RensarenEndDate = Convert.ToDateTime(RensarenEndDate),
                ExtendServiceContractCoverage = ExtendServiceContractCoverage
            };

            // Returns a new Warranty each call; this object is not changed.
            return warranty;
        }
    }
}
