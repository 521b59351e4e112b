/*
 * Queries the RideCommand+ subscription API for one VIN and converts each returned DTO into a
 * subscription model. The request goes to "v1/subscriptions" under the configured base URL, with
 * the VIN as a "vin" query parameter. Any failure, including a non-success status, is logged as an
 * error and ends in an empty or partial list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.RideCommandPlus;
using DalleVik.Portable.Models.DTOs.RideCommandPlus;
using Splat;

namespace DalleVik.Portable.Services.RideCommandPlus
{
    public class RcpSubscriptionServiceClient : ServiceClientBase, IRcpSubscriptionServiceClient
    {
        private const string BaseRoute = "v1";
        private const string EndpointName = "subscriptions";

        /// <summary>
        /// Gets the base url containing the route as defined in <see cref="AppConfig.RideCommandPlusSubscriptionApiBaseUrl"/>
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.RideCommandPlusSubscriptionApiBaseUrl);

        public RcpSubscriptionServiceClient(System.Net.Http.HttpClient httpClient, IAuthStateService authService) :
            base(httpClient, authService)
        {
        }

        /// <summary>
        /// Never returns null: a response without content, a null payload or a null Items
        /// collection all give an empty list.
        /// </summary>
        public async Task<List<RcpSubscription>> Get(string vin)
        {
            var result = new List<RcpSubscription>();
            try
            {
                var queryString = new QueryStringCollection();
                queryString["vin"] = vin;
                using (var response = await MakeGetRequest(BaseRoute + "/" + EndpointName, null, queryString))
                {
                    // A non-success status throws here so the catch below logs it, and the caller
                    // then receives an empty list.
                    response.EnsureSuccessStatusCode();
                    if (HasContent(response))
                    {
                        var rcpSubscriptionsDto = await response.DeserializeResponse<RcpSubscriptionsDto>();
                        if (rcpSubscriptionsDto?.Items != null)
                        {
                            foreach (var rcpSubscriptionDto in rcpSubscriptionsDto.Items)
                            {
                                // If a conversion throws partway through, the subscriptions
                                // already added stay in the returned list.
                                result.Add(new RcpSubscription(rcpSubscriptionDto));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to get RCP subscriptions.");
            }
            return result;
        }
    }
}
