/*
 * Fetches EULA data over HTTP for the app's current SKU, under the eula controller path: one call
 * asks for the current version and the other for the EULA of a given version. Each response must
 * carry a success status before its JSON body is deserialized into an EulaDto. Any exception along
 * the way is logged as a warning, and the caller gets a default-constructed EulaDto instead of an
 * error.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using Splat;

namespace DalleVik.Portable.Services
{
    public class EulaServiceClient : ServiceClientBase, IEulaServiceClient, IEnableLogger
    {
        /// <summary>
        /// Reports to the base class that these requests are allowed as anonymous, so they can be
        /// made without a signed-in user.
        /// </summary>
        protected override bool AllowAsAnonymous => true;

        string controllerName = "eula";

        public EulaServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async Task<EulaDto> GetCurrentVersion(CancellationTokenSource tokenSource = null)
        {
            var returnValue = new EulaDto();
            try
            {
                // This query names the SKU parameter type, while GetEula names it sku.
                using (var httpResponse = await MakeGetRequest(string.Format($"{controllerName}/current?type={AppConfig.AppSku.ToString()}"), tokenSource))
                {
                    httpResponse.EnsureSuccessStatusCode();
                    returnValue = await httpResponse.DeserializeResponse<EulaDto>();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Unable to deserialize Eula json -- EulaServiceClient.GetEula");
            }

            return returnValue;
        }

        public async Task<EulaDto> GetEula(string version, CancellationTokenSource tokenSource = null)
        {
            var returnValue = new EulaDto();
            try
            {
                using (var httpResponse = await MakeGetRequest(string.Format($"{controllerName}?sku={AppConfig.AppSku}&version={version}"), tokenSource))
                {
                    httpResponse.EnsureSuccessStatusCode();
                    returnValue = await httpResponse.DeserializeResponse<EulaDto>();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Unable to deserialize Eula json -- EulaServiceClient.GetEula");
            }

            return returnValue;
        }
    }
}
