/*
 * Model of a bump alert command update built from a VehicleCommandUpdateContract. It fills the
 * base fields only when the contract's code is the bump alert code; otherwise all of them keep
 * their defaults, with State Unknown.
 */
using System;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public class BumpAlertUpdate : TcuCommandUpdateBase
    {
        public override TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation => TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates;
        public override VehicleCommandCodes CommandCode => VehicleCommandCodes.BumpAlert;
        
        public BumpAlertUpdate(VehicleCommandUpdateContract vehicleCommandUpdateContract): base()
        {
            if(vehicleCommandUpdateContract.Code == (int)VehicleCommandCodes.BumpAlert)
                ParseLocationSecurityStatus(vehicleCommandUpdateContract);
        }

        /// <summary>
        /// Copies vin, creation and expiration dates and the properties map, then parses status by
        /// name ignoring case; a status that does not parse is logged to the console and leaves
        /// State at Unknown, while the copied fields stay set.
        /// </summary>
        protected void ParseLocationSecurityStatus(VehicleCommandUpdateContract vehicleCommandUpdateContract)
        {
            Vin = vehicleCommandUpdateContract.Vin;
            Timestamp = vehicleCommandUpdateContract.CreationDate;
            ExpirationDateTime = vehicleCommandUpdateContract.ExpirationDate;
            AdditionalProperties = vehicleCommandUpdateContract.AdditionalProperties;
            
            try
            {
                VehicleCommandStatuses parsedState = Enum.Parse<VehicleCommandStatuses>(vehicleCommandUpdateContract.Status, true);
                State = parsedState;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
