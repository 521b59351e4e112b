/*
 * Builds sample JSON message text for four TCU message kinds, shaped like the contracts they are
 * read into: remote command updates, command eligibility, telemetry and alerts. Each method joins
 * fixed text with the given values and returns it without parsing it. Times come from
 * DateTime.UtcNow at the call, and each message that carries an id gets a fresh Guid. DateTime and
 * double values are joined with their default ToString, so their text follows the current culture.
 */
using System;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Services;

namespace DalleVik.RemoteOperations.Helpers
{
    public static class TcuOperationMessages
    {
        /// <summary>
        /// Defaults describe a successful remote wake with no failure reason. The code is written
        /// as its numerical code, while status and failure reason are written as enum names, which
        /// the update models parse back by name.
        /// </summary>
        public static string GetForRemoteCommandUpdatesOnVin(string vin, VehicleCommandCodes commandCode = VehicleCommandCodes.RemoteWake, VehicleCommandStatuses commandStatus = VehicleCommandStatuses.Success,  VehicleCommandFailureReasons commandFailureReason = VehicleCommandFailureReasons.None)
        {
            DateTime stampUpdate = DateTime.UtcNow;
            // Dates sit around a point one minute back; for a call at 12:00, start and creation
            // are 11:59, modification is 12:00 and expiration is 12:04.
            DateTime creationOrModification = stampUpdate.AddMinutes(-1);
            DateTime timestamp = creationOrModification;
            DateTime expiration = creationOrModification.AddMinutes(5);
            string result =
                "{\n" +
                "  \"startDate\": \""+creationOrModification+"\",\n" +
                "  \"expirationDate\": \""+expiration+"\",\n" +
                "  \"maxExecutionSeconds\": null,\n" +
                "  \"creationDate\": \""+timestamp+"\",\n" +//for creation/push date
                "  \"modificationDate\": \""+creationOrModification.AddMinutes(1)+"\",\n" +
                "  \"deletionDate\": null,\n" +
                "  \"id\": \""+Guid.NewGuid()+"\",\n" +
                "  \"externalId\": null,\n" +
                "  \"externalIdSource\": null,\n" +
                "  \"vin\": \""+vin+"\",\n" +//vin
                "  \"issuedBy\": \"0123456789abcdef01234567\",\n" +
                "  \"code\": \""+commandCode.GetNumericalCode()+"\",\n"+
                "  \"status\": \""+commandStatus+"\",\n" +//'Success'/'Failure'
                "  \"failureReason\": \""+commandFailureReason+"\",\n" +
                "  \"priority\": \"Asap\",\n" +
                "  \"enabled\": true\n" +
                "}";

            return result;
        }
        
        /// <summary>
        /// Defaults give an eligible remote wake; isEligible is lowercased so it lands as a JSON
        /// true or false literal.
        /// </summary>
        public static string GetForCommandEligibilityUpdatesOnVin(string vin, VehicleCommandCodes commandCode = VehicleCommandCodes.RemoteWake, bool isEligible = true, VehicleCommandIneligibleReasons ineligibleReason = VehicleCommandIneligibleReasons.None, DateTime? thresholdDate = null)
        {
            string result =
                "{\n" +
                "  \"vin\": \""+vin+"\",\n" +
                "  \"codeEligibilities\": [\n" +
                " {\n" +
                " \"code\":\""+commandCode.GetNumericalCode()+"\",\n" +
                " \"isEligible\": "+isEligible.ToString().ToLower()+",\n"+
                "";
            // The reasons array is written only for an ineligible code with a real reason; an
            // ineligible code with reason None gets no reasons, and CommandEligibilityUpdate then
            // leaves its timestamp and modifier unset.
            if (isEligible == false && ineligibleReason != VehicleCommandIneligibleReasons.None)
            {
                // Without a given date, the threshold falls five minutes before the call.
                if(thresholdDate == null)
                    thresholdDate = DateTime.UtcNow.AddMinutes(-5);
                result+=
                "\"ineligibleReasons\": [\n"+
                " {\n"+
                " \"key\": \""+ineligibleReason+"\",\n" +
                " \"thresholdDate\": \""+thresholdDate.Value+"\"\n" +
                " }\n" +
                " ]\n";
            }
            result+=
                "}\n" +//end of items
                " ]\n }";//end of array / contract

            return result;
        }
        
        
        /// <summary>
        /// Carries the gauge value as an unquoted number and a creation date one minute before the
        /// call.
        /// </summary>
        public static string GetForTelemetryUpdatesOnVin(string vin, string gaugeName, double gaugeValue, string logicalEventId = "BatteryVoltage")
        {
            DateTime stampUpdate = DateTime.UtcNow;
            DateTime creationOrModification = stampUpdate.AddMinutes(-1);
            DateTime timestamp = creationOrModification;
            DateTime expiration = creationOrModification.AddMinutes(5);
            string result =
                "{\n" +
                "  \"id\": \""+Guid.NewGuid().ToString()+"\",\n" +
                " \"vin\": \""+vin+"\",\n" +
                " \"gaugeName\": \""+gaugeName+"\",\n" +
                " \"gaugeValue\":"+gaugeValue+",\n" +
                " \"creationDate\": \""+timestamp+"\",\n" +
                " \"logicalEventId\": \""+logicalEventId+"\",\n" +
                "}";
            
            return result;
        }
        
        /// <summary>
        /// Puts threshold, current value and logical event id as strings under "properties", the
        /// map AlertNotification reads through GetAdditionalProperty; status defaults to Created
        /// and the event date is one minute before the call.
        /// </summary>
        public static string GetForAlertNotificationForVin(string vin, string notificationType, string threshold = "20", string currentValue = "20", string status = "Created", string logicalEventId = "EvStoredEnergySourceLevel")
        {
            DateTime stampUpdate = DateTime.UtcNow;
            DateTime creationOrModification = stampUpdate.AddMinutes(-1);
            DateTime timestamp = creationOrModification;
            DateTime expiration = creationOrModification.AddMinutes(5);
            string result =
                "{\n" +
                "  \"id\": \""+Guid.NewGuid().ToString()+"\",\n" +
                " \"vin\": \""+vin+"\",\n" +
                " \"notificationType\": \""+notificationType+"\",\n" +
                " \"status\": \""+status+"\",\n" +
                " \"eventDate\": \""+timestamp+"\",\n" +
                " \"properties\": {" +
                "\n    \"threshold\": \""+threshold+"\","+
                "\n   \"currentValue\": \""+currentValue+"\","+
                "\n   \"logicalEventId\": \""+logicalEventId+"\"\n  " +
                "} \n " +
                "\n}";
            
            return result;
        }
        
    }
}
