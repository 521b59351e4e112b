/*
 * Fetches vehicle and warranty data from a remote service by VIN and copies it onto a local
 * Vehicle. Each fetch builds a relative path and sends it through the base class's MakeV2Request
 * with the caller's cancellation source. The response body is then deserialized into a DTO or
 * model. Get joins two requests into one VinResponseDto, and PopulateVehicleWithVin maps that
 * combined result onto a Vehicle, so it reads the Warranty that Get attaches.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto.V1;
using Splat;
using XLabs;
using Newtonsoft.Json;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services
{
    public class VinServiceClient : ServiceClientBase, IVinServiceClient, IEnableLogger
    {
        /// <summary>
        /// Hands the repositories and login service to the base class and keeps no state of its
        /// own.
        /// </summary>
        public VinServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {

        }

        /// <summary>
        /// Sends two GET requests one after the other and returns the vehicle DTO with its Warranty
        /// set from the second request.
        /// </summary>
        public async Task<VinResponseDto> Get(string vinNumber, CancellationTokenSource tokenSource)
        {
            var response = await MakeV2Request(string.Format("v1/vehicles/vin/{0}", vinNumber), HttpMethod.Get, tokenSource);
            var vinResponse = await response.DeserializeResponse<VinResponseDto>();

            // Runs only after the vehicle lookup completes, sharing the same cancellation source.
            var warrantyResponse = await MakeV2Request(string.Format("v1/vehicles/{0}/warranty", vinNumber), HttpMethod.Get, tokenSource);
            var warranty = await warrantyResponse.DeserializeResponse<WarrantyResponseDto>();
            // PopulateVehicleWithVin reads this Warranty, so a response that skips this step gives
            // it a null Warranty to dereference.
            vinResponse.Warranty = warranty;

            return vinResponse;
        }

        public async Task<WarrantyResponseDto> GetWarranty(IGarageable garageMember, CancellationTokenSource tokenSource)
        {
            // The member is cast to Vehicle. For any other IGarageable the null-conditional gives
            // null, which interpolates as empty, producing the path "v1/vehicles//warranty".
            var response = await MakeV2Request($"v1/vehicles/{(garageMember as Vehicle)?.Vin}/warranty", HttpMethod.Get, tokenSource);
            return await response.DeserializeResponse<WarrantyResponseDto>();
        }

        public async Task<System.Collections.Generic.IEnumerable<VehicleResource>> GetVehicleResources(string vehicleVin, CancellationTokenSource ct)
        {
            var response = await MakeV2Request($"v1/vehicles/{vehicleVin}/resources", HttpMethod.Get, ct);
            // A null deserialization result becomes an empty list, so callers can enumerate the
            // result without a null check.
            return await response.DeserializeResponse<System.Collections.Generic.List<VehicleResource>>() ?? new System.Collections.Generic.List<VehicleResource>();
        }

        public async Task<Vehicle> GetVehicleAdditionalInfo(string vehicleUuid, CancellationTokenSource tokenSource)
        {
            // Uses the same base path as the VIN lookup, but the segment here is the vehicle's
            // UUID, not its VIN.
            var response = await MakeV2Request($"v1/vehicles/{vehicleUuid}", HttpMethod.Get, tokenSource);
            return await response.DeserializeResponse<Vehicle>();
        }

        /// <summary>
        /// Mutates the given vehicle in place and returns nothing. It reads vehicle.Vin for the
        /// type prefix and vinResponse.Warranty for the dates.
        /// </summary>
        public void PopulateVehicleWithVin(Vehicle vehicle, VinResponseDto vinResponse, bool shouldOverwrite = true)
        {
            // When false, model, year and type are kept, but the warranty fields below are still
            // updated.
            if (shouldOverwrite)
            {
                vehicle.Model = vinResponse.ModelDescription;
                // A non-numeric year throws FormatException.
                vehicle.ModelYear = int.Parse(vinResponse.ModelYear);


                // Reads the prefix from vehicle.Vin, not from the response; a Vin shorter than
                // three characters throws. Matching is case-sensitive, and any prefix not listed
                // becomes Other.
                var vinType = vehicle.Vin.Substring(0, 3);
                // For example, a Vin starting "3NS" sets RZR, "5YP" sets IND, and "3ns" falls to
                // Other.
                switch (vinType)
                {
                    case "000":
                    case "52C":
                        vehicle.VehicleType = VehicleType.GEM;
                        break;
                    case "3NS":
                        vehicle.VehicleType = VehicleType.RZR;
                        break;
                    case "4XA":
                    case "RF3":
                    case "3NE":
                    case "TAP":
                        vehicle.VehicleType = VehicleType.ATV;
                        break;
                    case "56K":
                    case "5YA":
                    case "5YP":
                        vehicle.VehicleType = VehicleType.IND;
                        break;
                    case "57X":
                        vehicle.VehicleType = VehicleType.SS;
                        break;
                    case "5VP":
                    case "XXX":
                        vehicle.VehicleType = VehicleType.VIC;
                        break;
                    case "SN1":
                        vehicle.VehicleType = VehicleType.Snow;
                        break;
                    default:
                        vehicle.VehicleType = VehicleType.Other;
                        break;
                }
            }

            // One variable is reused for all five parses. Each assignment sits inside its own
            // successful TryParse, so a failed parse's default value is never written to the
            // vehicle.
            DateTime result;
            // Each date is copied only if it parses under the current culture; an empty or
            // unparseable value leaves the existing date on the vehicle unchanged.
            if (DateTime.TryParse(vinResponse.Warranty.PurchaseDate, out result))
            {
                vehicle.Warranty.PurchaseDate = result;
            }

            if (DateTime.TryParse(vinResponse.Warranty.RegistrationDate, out result))
            {
                vehicle.Warranty.RegistrationDate = result;
            }

            if (DateTime.TryParse(vinResponse.Warranty.WarrantyExpirationDate, out result))
            {
                vehicle.Warranty.ExpirationDate = result;
            }

            if (DateTime.TryParse(vinResponse.Warranty.RensarenStartDate, out result))
            {
                vehicle.Warranty.RensarenStartDate = result;
            }

            if (DateTime.TryParse(vinResponse.Warranty.RensarenEndDate, out result))
            {
                vehicle.Warranty.RensarenEndDate = result;
            }

            // Copied unconditionally, unlike the dates above.
            vehicle.Warranty.ExtendServiceContractCoverage = vinResponse.Warranty.ExtendServiceContractCoverage;
        }
    }
}
