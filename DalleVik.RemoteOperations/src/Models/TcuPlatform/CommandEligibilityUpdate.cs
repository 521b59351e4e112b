/*
 * Model of one command's eligibility for a vehicle, built from the vin and a single
 * CodeEligibilityContract. Only the first ineligible reason is read; it sets the timestamp and,
 * for a last-execution reason, a TooManyRequests modifier.
 */
using System;
using System.Linq;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public class CommandEligibilityUpdate : ITcuCommandUpdate
    {
        public string Vin { get; protected set; }
        public TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation => TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility; 
        public VehicleCommandCodes CommandCode { get; protected set; }
        public DateTime? Timestamp { get; protected set; }
        public DateTime? ExpirationDateTime { get; protected set; }
        
        public bool IsEligible { get; protected set; } = false;
        public RemoteWakeEligibleModifiers IsEligibleModifier { get; protected set; }

        public CommandEligibilityUpdate(string vin, CodeEligibilityContract codeEligibilityContract)
        {
            Vin = vin;
            IsEligible = codeEligibilityContract.IsEligible;
            // The code is parsed by enum name or numeric text, case-sensitively and outside any
            // try, so a null, empty or unknown code throws out of the constructor.
            CommandCode = Enum.Parse<VehicleCommandCodes>(codeEligibilityContract.Code);

            // For example, isEligible false with reasons [{key "LastExecutionDate", thresholdDate
            // T}] gives Timestamp T and modifier TooManyRequests. An eligible code or an empty
            // list leaves Timestamp null and the modifier at its default.
            if (!IsEligible && codeEligibilityContract.IneligibleReasons?.Any() == true)
            {
                var singleIneligibleReason = codeEligibilityContract.IneligibleReasons.First();
                // An unparsable key is skipped silently, leaving Timestamp unset too.
                if (Enum.TryParse(singleIneligibleReason.Key, out VehicleCommandIneligibleReasons reason))
                {
                    Timestamp = singleIneligibleReason.ThresholdDate;
                    switch (reason)
                    {
                        case VehicleCommandIneligibleReasons.LastExecutionDate:
                            IsEligibleModifier = RemoteWakeEligibleModifiers.TooManyRequests;
                            break;
                        case VehicleCommandIneligibleReasons.None://this is the enum default in the contract
                            break;
                        
                    }
                }
                
                
            }
        }
    }
}
