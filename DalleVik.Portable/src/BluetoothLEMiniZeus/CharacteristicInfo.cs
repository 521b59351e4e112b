/*
 * Wraps a Bluetooth LE GATT characteristic together with a readable name, chosen by matching the
 * characteristic's UUID against a fixed table of upper-case UUID strings declared as constants.
 * The constructor does all the work. It stores the characteristic, turns its UUID into an
 * upper-case string, and walks an if/else chain that assigns the first matching name, falling back
 * to "UNKNOWN". Both properties stay settable afterwards, so the computed name is only a default.
 * The constants are public, so other code can compare UUIDs against them directly.
 */
using Plugin.BluetoothLE;

namespace DalleVik.Portable.BluetoothLEMiniZeus
{
    public class CharacteristicInfo
    {
        /// <summary>
        /// Every UUID constant is written in upper case with hyphens because the constructor
        /// compares it with ordinal string equality against the upper-cased UUID text. An entry in
        /// lower case or wrapped in braces would never match and would be labelled "UNKNOWN". Being
        /// const, these values are copied into any referencing assembly at compile time, so
        /// changing one means rebuilding those callers too.
        /// </summary>
        public const string UUIDGeofenceStatus = "329F7331-2958-4DA8-90E4-49A8A47BA424";
        public const string UUIDPasscode = "2205AB30-8D87-4734-A112-9AE485AF4571";
        public const string UUIDLockout = "72363A5F-BFA3-40F9-9499-A647E17D4D34";
        public const string UUIDMaxSpeed = "658C6566-5E34-4395-B3FF-D1E87C1326A0";
        /// <summary>
        /// The three slot constants map to the names "Geofence1" to "Geofence3", not to names
        /// containing "Slot", so code that looks characteristics up by Name must use the shorter
        /// form.
        /// </summary>
        public const string UUIDGeofenceSlot1 = "19663515-C671-4DF9-A7B5-4C3A7E292AE5";
        public const string UUIDGeofenceSlot2 = "3AC1F084-1FFE-4499-8D29-B3E5F660B691";
        public const string UUIDGeofenceSlot3 = "45F563A5-A88E-4834-831C-B10338D7E83A";
        public const string UUIDSelectedGeofence = "924BDEEB-61B1-4E0A-9DB9-CFE02B88B3F6";
        public const string UUIDCommand = "0B690677-7068-42F3-821C-B15B149CD377";

        public const string UUIDVehicleLatitude = "F3C25AB0-CF47-4BC6-B768-09540314787D";
        public const string UUIDVehicleLongitude = "D87C18D6-EAEE-4E61-8870-81A54E4D1705";
        public const string UUIDNumberOfSatellites = "9F691CF5-037C-4BA3-A58D-2407C5A07AF3";

        public const string UUIDVIN = "CEB0E071-E42A-466B-99FD-881BB68DED22";
        public const string UUIDESIN = "38D044B6-36AD-483C-8A3B-AE1EB52C3E55";
        public const string UUIDDisplayHardwareVersion = "8AC25B33-3B2D-4E74-AEE8-9E4185DBA956";
        public const string UUIDDisplayFirmwareVersion = "DDAAA25B-9811-4472-B28B-1ADA650CDE5D";
        public const string UUIDDisplayBLEFirmwareVersion = "AE329A83-7122-4C65-AA91-5BAFC235084D";

        public const string UUIDClockTime = "D99749E2-7C45-45CA-84D9-DE7AF51D3B21";
        public const string UUIDEngineSpeed = "8A78384E-95C1-41A3-B07B-27C6DAF261C7";
        public const string UUIDEngineSpeedMax = "281EA8F0-0E77-47CC-BF78-A8E94D35B00E";
        public const string UUIDWheelSpeed = "CD3B396A-7C6F-4C3C-9339-A9AED39FB961";
        public const string UUIDWheelSpeedMax = "99A8B919-484D-4A46-836D-78B19366808B";
        public const string UUIDEngineTemperature = "9D1A949F-379C-4221-85D3-72085B2E334A";
        public const string UUIDAmbientTemperature = "F8616CD3-8B4F-4233-BF3C-8AD6F38EA67C";
        public const string UUIDEngineHours = "3DD22693-D6FB-4AC1-B1BC-E427EAE5DF81";
        public const string UUIDOdometer = "978CA1A1-B2C7-4EF4-830B-1D3782CD3DB9";
        public const string UUIDTrip1Distance = "46DCA908-D698-4410-90B8-61B965D79B15";
        public const string UUIDTrip2Distance = "D9C114B0-EF16-48A9-AA25-1471A0928657";
        public const string UUIDTripTime = "4FD4E854-38E8-441E-B8FE-6C00BF864364";
        public const string UUIDServiceHours = "A912552A-791A-4718-A5E8-8D8FF89D3733";
        public const string UUIDVoltage = "E7859B37-BE7D-40F3-846F-FDD5C683DE12";
        public const string UUIDFuelLevel = "6A2178AE-3BB0-4899-8E50-4C7EF967B8E2";
        public const string UUIDFuelRange = "C7408727-D1CC-46F7-B03C-15AD239AC3BA";
        public const string UUIDFuelInstantaneousEconomy = "DDB9EBCC-4A57-4CF9-8920-334DA2ADCC5F";
        public const string UUIDFuelAverageEconomy = "F49625DD-A473-4B4F-9F6C-5E5CB5365A11";

        public const string UUIDHelmetDetectionEnabled = "B80007B3-3107-49FB-90AF-379FD8E5CDD6";
        public const string UUIDHelmetDetectionRange = "E3AA9702-1659-4F44-817D-EC1D3502EC1F";
        public const string UUIDHelmetNotDetectedBehavior = "CE4E6ED8-EA16-411E-B37F-98F1599E9B41";

        /// <summary>
        /// Reads ch.Uuid right after storing ch, so a null argument throws a NullReferenceException
        /// and no object is produced.
        /// </summary>
        public CharacteristicInfo(IGattCharacteristic ch)
        {
            Characteristic = ch;

            // Upper-casing normalises the text from ToString so it can equal the constants. For
            // example, a UUID printed as "0b690677-7068-42f3-821c-b15b149cd377" becomes
            // "0B690677-7068-42F3-821C-B15B149CD377", which equals UUIDCommand and selects
            // "Command".
            string uuid = ch.Uuid.ToString().ToUpper();

            // The chain stops at the first equal constant. All 38 constants are distinct and each
            // has exactly one branch, so branch order does not change the result. A constant added
            // above without its own branch here will still be named "UNKNOWN".
            if (uuid== UUIDGeofenceStatus)
            {
                Name = "GeofenceStatus";
            }
            else if (uuid == UUIDPasscode)
            {
                Name = "Passcode";
            }
            else if (uuid == UUIDLockout)
            {
                Name = "Lockout";
            }
            else if (uuid == UUIDMaxSpeed)
            {
                Name = "MaxSpeed";
            }
            else if (uuid == UUIDGeofenceSlot1)
            {
                Name = "Geofence1";
            }
            else if (uuid == UUIDGeofenceSlot2)
            {
                Name = "Geofence2";
            }
            else if (uuid == UUIDGeofenceSlot3)
            {
                Name = "Geofence3";
            }
            else if (uuid == UUIDSelectedGeofence)
            {
                Name = "SelectedGeofence";
            }
            else if (uuid == UUIDCommand)
            {
                Name = "Command";
            }
            else if (uuid == UUIDVehicleLatitude)
            {
                Name = "VehicleLatitude";
            }
            else if (uuid == UUIDVehicleLongitude)
            {
                Name = "VehicleLongitude";
            }
            else if (uuid == UUIDNumberOfSatellites)
            {
                Name = "NumberOfSatellites";
            }
            else if (uuid == UUIDVIN)
            {
                Name = "VIN";
            }
            else if (uuid == UUIDESIN)
            {
                Name = "ESIN";
            }
            else if (uuid == UUIDDisplayHardwareVersion)
            {
                Name = "DisplayHardwareVersion";
            }
            else if (uuid == UUIDDisplayFirmwareVersion)
            {
                Name = "DisplayFirmwareVersion";
            }
            else if (uuid == UUIDDisplayBLEFirmwareVersion)
            {
                Name = "DisplayBLEFirmwareVersion";
            }
            else if (uuid == UUIDClockTime)
            {
                Name = "ClockTime";
            }
            else if (uuid == UUIDEngineSpeed)
            {
                Name = "EngineSpeed";
            }
            else if (uuid == UUIDEngineSpeedMax)
            {
                Name = "EngineSpeedMax";
            }
            else if (uuid == UUIDWheelSpeed)
            {
                Name = "WheelSpeed";
            }
            else if (uuid == UUIDWheelSpeedMax)
            {
                Name = "WheelSpeedMax";
            }
            else if (uuid == UUIDEngineTemperature)
            {
                Name = "EngineTemperature";
            }
            else if (uuid == UUIDAmbientTemperature)
            {
                Name = "AmbientTemperature";
            }
            else if (uuid == UUIDEngineHours)
            {
                Name = "EngineHours";
            }
            else if (uuid == UUIDOdometer)
            {
                Name = "Odometer";
            }
            else if (uuid == UUIDTrip1Distance)
            {
                Name = "Trip1Distance";
            }
            else if (uuid == UUIDTrip2Distance)
            {
                Name = "Trip2Distance";
            }
            else if (uuid == UUIDTripTime)
            {
                Name = "TripTime";
            }
            else if (uuid == UUIDServiceHours)
            {
                Name = "ServiceHours";
            }
            else if (uuid == UUIDVoltage)
            {
                Name = "Voltage";
            }
            else if (uuid == UUIDFuelLevel)
            {
                Name = "FuelLevel";
            }
            else if (uuid == UUIDFuelRange)
            {
                Name = "FuelRange";
            }
            else if (uuid == UUIDFuelInstantaneousEconomy)
            {
                Name = "FuelInstantaneousEconomy";
            }
            else if (uuid == UUIDFuelAverageEconomy)
            {
                Name = "FuelAverageEconomy";
            }
            else if (uuid == UUIDHelmetDetectionEnabled)
            {
                Name = "HelmetDetectionEnabled";
            }
            else if (uuid == UUIDHelmetDetectionRange)
            {
                Name = "HelmetDetectionRange";
            }
            else if (uuid == UUIDHelmetNotDetectedBehavior)
            {
                Name = "HelmetNotDetectedBehavior";
            }
            else
            {
                // Reached for any UUID with no matching constant. This sentinel differs from every
                // recognised name, so callers can filter unrecognised characteristics by comparing
                // against it.
                Name = "UNKNOWN";
            }
        }


        /// <summary>
        /// Settable, so the name chosen in the constructor can be overwritten later.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Reassigning this property does not recompute Name, which keeps whatever the constructor
        /// or a caller last set.
        /// </summary>
        public IGattCharacteristic Characteristic { get; set; }
    }
}
