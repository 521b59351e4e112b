/*
 * Sends proof-of-possession claim requests to the connected-vehicle API. A POST starts a claim for
 * a VIN, and a PUT advances a claim by its process id; both carry the user's location as query
 * parameters. Failure details in the response body are raised as a claim exception, which is
 * logged and rethrown for the service layer to convert. Any other failure, such as a non-success
 * status, is logged and ends as a null result. The two calls differ in what counts as a failure:
 * starting treats only an abort action as one, while continuing treats any failure reason as one.
 */
using DalleVik.Portable.Exceptions.ServiceClientExceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi;
using Splat;
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class ProofOfPossessionServiceClient : ServiceClientBase, IProofOfPossessionServiceClient, IEnableLogger
    {
        /// <summary>
        /// Points this client's relative routes at the configured connected-vehicle API address; a
        /// new Uri is built on each access.
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.ConnectedVehicleApiBaseUrl);

        private const string BaseRoute = "api/v1";
        private const string OwnershipRoute = "api/v1/connected-ownership";
        private const string ClaimStartRoute = "api/v1/connected-ownership/claim";
        /// <summary>
        /// Format template for continuing a claim. ProcessId abc gives
        /// api/v1/connected-ownership/abc/claim.
        /// </summary>
        private const string ClaimContinueRoute = "api/v1/connected-ownership/{0}/claim";

        public ProofOfPossessionServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService) { }

        public async Task<ProofOfPossessionResponse> ClaimAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Coordinates use invariant culture so the decimal separator is always a period.
            // true.ToString() sends the text True.
            var query = new QueryStringCollection();
            query["lat"] = request.UserLocation.Latitude.ToString(CultureInfo.InvariantCulture);
            query["lon"] = request.UserLocation.Longitude.ToString(CultureInfo.InvariantCulture);
            query["returnAllFailureReasons"] = true.ToString();
            var requestBody = new ProofOfPossessionClaimDTO() { VIN = request.Vin };
            CancellationTokenSource tokenSource = null;

            // A linked source is created only for a non-default token; otherwise null is passed
            // along with the request.
            if (cancellationToken != default)
            {
                tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }

            using (var response = await this.MakePostRequest($"{ClaimStartRoute}?{query.ToString()}", requestBody, tokenSource))
            {
                try
                {
                    var responseDto = await response.DeserializeResponse<ProofOfPossessionResponse>();

                    // The abort action is checked before the status code, so a failing response
                    // whose body says abort surfaces as a claim exception marked for cancellation,
                    // not as an HTTP error. A failure reason without abort is returned to the
                    // caller inside the response.
                    if (!string.IsNullOrEmpty(responseDto.FailureAction) && responseDto.FailureAction.Equals("abort", System.StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ProofOfPossessionClaimServiceClientException(responseDto.FailureReason, responseDto.FailureMessage, true);
                    }

                    // Reached only when there is no abort. A non-success status throws here and
                    // lands in the general catch, which returns null.
                    response.EnsureSuccessStatusCode();

                    return responseDto ?? null;
                }
                catch (ProofOfPossessionClaimServiceClientException claimCsce)
                {
                    this.Log().Error(claimCsce, "Failed to process claim rethrow");
                    throw;
                }
                catch (Exception ex)
                {
                    var content = String.Empty;

                    // The body is read for the log only when the status is not 500.
                    if (response.StatusCode != HttpStatusCode.InternalServerError)
                    {

                        content = await response?.Content?.ReadAsStringAsync();
                    }

                    this.Log().Error(ex, "POP - Failed to process claim: " + content);

                    // Every other failure, including a deserialization error, is swallowed here,
                    // so callers must treat null as a failed claim.
                    return null;
                }
            }
        }

        public async Task<ProofOfPossessionResponse> ClaimContinueAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
            // Declared outside the try so both catch blocks can log the step reached. It stays
            // null if deserialization fails.
            ProofOfPossessionResponse responseDto = null;

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var query = new QueryStringCollection();
            query["lat"] = request.UserLocation.Latitude.ToString(CultureInfo.InvariantCulture);
            query["lon"] = request.UserLocation.Longitude.ToString(CultureInfo.InvariantCulture);
            query["returnAllFailureReasons"] = true.ToString();
            // ProcessId is placed into the path as is, without escaping.
            var route = string.Format(ClaimContinueRoute, request.ProcessId);
            CancellationTokenSource tokenSource = null;

            if (cancellationToken != default)
            {
                tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }

            // The PUT sends an empty object as its body; the route and the query string carry the
            // request data.
            using (var response = await this.MakePutRequest($"{route}?{query.ToString()}", new Object(), tokenSource))
            {
                try
                {
                    responseDto = await response.DeserializeResponse<ProofOfPossessionResponse>();
                    
                    // Any failure reason throws here, whatever the action. The cancel flag is set
                    // only when the action equals abort, ignoring case.
                    if (!string.IsNullOrEmpty(responseDto.FailureReason))
                    {
                        var abortFailureAction = string.Equals(responseDto.FailureAction, "abort", System.StringComparison.OrdinalIgnoreCase);

                        throw new ProofOfPossessionClaimServiceClientException(responseDto.FailureReason, responseDto.FailureMessage, abortFailureAction);
                    }

                    response.EnsureSuccessStatusCode();
                }
                catch (ProofOfPossessionClaimServiceClientException claimCSCE)
                {
                    this.Log().Error(claimCSCE, $"Failed to process claim continue rethrow on step '{responseDto?.CurrentStep}'.");
                    throw;
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, $"POP - Error while processing claim continue on step '{responseDto?.CurrentStep}'.");

                    return null;
                }
                
                return responseDto;
            }
        }
    }
}
