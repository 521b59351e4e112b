/*
 * A second internal set of property-name constants, each equal to its identifier, covering
 * address, phone, rider, connection and geofence fields. Several values, such as City, PostalCode,
 * Region and CountryCode, are the same text as members of Address. ConnectedDataProperties is the
 * same name Vehicle raises when ConnectedVehicleData changes, so a spelling change here would no
 * longer match that notification.
 */
namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Because these are const, a changed value reaches code only when that code is rebuilt.
    /// </summary>
    static class PropertyNames
    {
        public const string AddGeofenceOption = "AddGeofenceOption";
        public const string AddressFormattedForCell = "AddressFormattedForCell";
        public const string AddressId = "AddressId";
        public const string AddressLine = "AddressLine";
        public const string AddressLine1 = "AddressLine1";
        public const string AddressLine2 = "AddressLine2";
        public const string AddressPreferredTitle = "AddressPreferredTitle";
        public const string AppSku = "AppSku";
        public const string Area = "Area";
        public const string CallingCode = "CallingCode";
        public const string City = "City";
        public const string ConnectedDataProperties = "ConnectedDataProperties";
        public const string ConnectedGeneratorData = "ConnectedGeneratorData";
        public const string CountryCode = "CountryCode";
        public const string Description = "Description";
        public const string Email = "Email";
        public const string FirstName = "FirstName";
        public const string IsActive = "IsActive";
        public const string IsConnected = "IsConnected";
        public const string IsDefault = "IsDefault";
        public const string IsValid = "IsValid";
        public const string LastName = "LastName";
        public const string Nickname = "Nickname";
        public const string OwnerEmail = "OwnerEmail";
        public const string PhoneId = "PhoneId";
        public const string PhoneNumber = "PhoneNumber";
        public const string PhoneType = "PhoneType";
        public const string Points = "Points";
        public const string PostalCode = "PostalCode";
        public const string PowerStatus = "PowerStatus";
        public const string PreferredAs = "PreferredAs";
        public const string Region = "Region";
        public const string RiderId = "RiderId";
        public const string Snapshots = "Snapshots";
        public const string Speeds = "Speeds";
        public const string YouthGeofenceData = "YouthGeofenceData";
    }
}
