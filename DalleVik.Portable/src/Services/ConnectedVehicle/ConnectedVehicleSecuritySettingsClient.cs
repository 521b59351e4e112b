/*
 * Calls the connected-vehicle API to read and write a vehicle's security settings and its ignition
 * security status and passcode, using the request helpers of ServiceClientBase. Each method puts
 * the VIN into a route template, sends one request, and turns a non-success status into an
 * exception through EnsureSuccessStatusCode before any response DTO is mapped to a model. The
 * ignition methods check their string arguments before any request is sent. They pass a linked
 * cancellation source only when the caller supplied a token.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.VehicleSecurity;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public class ConnectedVehicleSecuritySettingsClient : ServiceClientBase, IConnectedVehicleSecuritySettingsClient
    {
        private const string BaseRoute = "api/v1/vehicle-settings";

        /// <summary>
        /// The doubled braces leave a literal {0} in the interpolated constant for string.Format to
        /// fill with the VIN. For example, VIN "ABC" turns the security route below into
        /// "api/v1/vehicle-settings/ABC/security".
        /// </summary>
        private const string VinBaseRouteFormat = $"{BaseRoute}/{{0}}";
        private const string VehicleSecuritySettingsRouteFormat = $"{VinBaseRouteFormat}/security";

        private const string VehicleIgnitionSecurityRouteFormat = $"{VinBaseRouteFormat}/ignition-security";
        private const string VehicleIgnitionSecurityPasscodeRouteFormat = $"{VehicleIgnitionSecurityRouteFormat}/passcode";
        /// <summary>
        /// Each template builds on the one above, so this resolves to
        /// "api/v1/vehicle-settings/{0}/ignition-security/passcode/verify".
        /// </summary>
        private const string VehicleIgnitionSecurityVerifyPasscodeRouteFormat = $"{VehicleIgnitionSecurityPasscodeRouteFormat}/verify";

        protected override Uri BaseUri
        {
            // A new Uri is built from configuration each time the property is read.
            get { return new Uri(AppConfig.ConnectedVehicleApiBaseUrl); }
        }

        public ConnectedVehicleSecuritySettingsClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }
        
        public async Task<VehicleSecuritySettings> Get(string vin)
        {
            // A non-success status throws. An empty body gives null. The DTO is given the
            // requested VIN before conversion, so the returned model carries the VIN that was
            // asked for.
            using (var response = await MakeGetRequest(string.Format(VehicleSecuritySettingsRouteFormat, vin)))
            {
                response.EnsureSuccessStatusCode();
                if (!HasContent(response))
                    return null;

                var result = await response.DeserializeResponse<VehicleSecuritySettingsDto>();

                if (result != null)
                {
                    result.Vin = vin;
                }

                return result?.ConvertToVehicleSecuritySettings();
            }
        }

        public async Task Put(VehicleSecuritySettingsDto dto)
        {
            // The VIN on the DTO picks the route, so it must be set; a null dto throws before any
            // request is sent.
            var route = string.Format(VehicleSecuritySettingsRouteFormat, dto.Vin);

            using var response = await MakePutRequest(route, dto);
            response.EnsureSuccessStatusCode();
        }

        public async Task<IgnitionSecuritySummary> GetIgnitionSecurityAsync(
            string  vin,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            var route = string.Format(VehicleIgnitionSecurityRouteFormat, vin);

            using var response = await MakeGetRequest(route, CreateLinkedCTS(cancellationToken));

            // A 404 means no ignition security information: it is logged as a warning and null is
            // returned instead of an exception. Any other non-success status throws.
            if (response.StatusCode != HttpStatusCode.NotFound)
            {
                response.EnsureSuccessStatusCode();

                // An empty body and a body that deserializes to null both give null.
                return !HasContent(response)
                    ? null
                    : (await response.DeserializeResponse<IgnitionSecuritySummaryDto>())?.ToModel();
            }
            this.Log().Warn( $"WARN: Vin identifier '{vin}' Failed to get Ignition Security Info." + HttpStatusCode.NotFound.ToString());
            return null;
        }

        public async Task PatchIgnitionSecurityAsync(
            string vin,
            string status,
            string passcode,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            if (string.IsNullOrEmpty(status))
            {
                throw new ArgumentException("Status cannot be null or empty", nameof(status));
            }

            if (string.IsNullOrEmpty(passcode))
            {
                throw new ArgumentException("Passcode cannot be null or empty", nameof(passcode));
            }

            var route = string.Format(VehicleIgnitionSecurityRouteFormat, vin);

            // All three arguments must be non-empty. The body of the PATCH carries the new status
            // together with the passcode.
            var request = new UpdateVehicleIgnitionSecuritySettingsRequestDto
            {
                Status = status,
                Passcode = passcode
            };

            using var response = await MakePatchRequest(route, request, CreateLinkedCTS(cancellationToken));
            response.EnsureSuccessStatusCode();
        }

        public async Task<string> GetIgnitionSecurityPasscodeAsync(
            string vin,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            var route = string.Format(VehicleIgnitionSecurityPasscodeRouteFormat, vin);

            using var response = await MakeGetRequest(route, CreateLinkedCTS(cancellationToken));
            response.EnsureSuccessStatusCode();

            // Returns null when the body deserializes to null.
            var dto = await response.DeserializeResponse<VehicleIgnitionSecuritySettingsPasscodeDto>();

            return dto?.Passcode;
        }

        public async Task PostVerifyIgnitionSecurityPasscode(
            string vin,
            string passcode,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            if (string.IsNullOrEmpty(passcode))
            {
                throw new ArgumentException("Passcode cannot be null or empty", nameof(passcode));
            }

            var route = string.Format(VehicleIgnitionSecurityVerifyPasscodeRouteFormat, vin);

            var request = new VerifyVehicleIgnitionSecuritySettingsRequestDto
            {
                Passcode = passcode
            };

            // Nothing is read from the response, so a non-success status, which throws, is the
            // only sign of failure.
            using var response = await MakePostRequest(route, request, CreateLinkedCTS(cancellationToken));
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The default token gives null, so the base helper gets no source. Any other token gets a
        /// new source linked to it.
        /// </summary>
        private CancellationTokenSource CreateLinkedCTS(CancellationToken cancellationToken)
        {
            return cancellationToken == default
                ? null
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        }
    }
}
