/*
 * Ignition security command update built from a VehicleCommandUpdateContract, filled only when the
 * contract's code equals the ignition security code; any other code leaves Vin and dates null and
 * State Unknown.
 */
using System;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public class IgnitionSecurityUpdate : TcuCommandUpdateBase
    {
        public override TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation => TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates;
        public override VehicleCommandCodes CommandCode => VehicleCommandCodes.IgnitionSecurity;
        /// <summary>
        /// Overrides the base State with its own backing value, starting at Unknown.
        /// </summary>
        public override VehicleCommandStatuses State { get; protected set; } = VehicleCommandStatuses.Unknown;
        
        public IgnitionSecurityUpdate(VehicleCommandUpdateContract vehicleCommandUpdateContract): base()
        {
            if(vehicleCommandUpdateContract.Code == (int)VehicleCommandCodes.IgnitionSecurity)
                ParseIgnitionSecurityStatus(vehicleCommandUpdateContract);
        }

        /// <summary>
        /// Copies the contract's vin, dates and properties map, then parses status by name ignoring
        /// case; a failed parse is written to the console and State stays Unknown.
        /// </summary>
        protected void ParseIgnitionSecurityStatus(VehicleCommandUpdateContract vehicleCommandUpdateContract)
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
