/*
 * Fetches the app's configuration from the "appconfig" endpoint as a string dictionary, without
 * needing a signed-in user.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.Dto.V2;
using Splat;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    public class AppConfigServiceClient : ServiceClientBase, IAppConfigServiceClient, IEnableLogger
    {
        /// <summary>
        /// Overriding the base class as this controller supports non-user authenticated activities
        /// </summary>
        protected override bool AllowAsAnonymous
        {
            get
            {
                return true;
            }
        }

        #region Private members

        private string controllerName = "appconfig";

        #endregion

        #region Constructors

        public AppConfigServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {

        }
        #endregion

        #region Methods
        public async Task<Dictionary<string, string>> Get(CancellationTokenSource tokenSource = null)
        {
            // Sends only the platform's first letter, lowercased, so "iOS" becomes "i" and
            // "Android" becomes "a".
            string platform = Xamarin.Forms.Device.RuntimePlatform.Substring(0, 1)
                .ToLower();

            using (var response = await this.MakeGetRequest($"{this.controllerName}?scope=app_{AppConfig.AppSku}&version={AppConfig.Version}.{AppConfig.BuildNumber}&platform={platform}", tokenSource))
            {
                // A non-success status throws here, before the body is read.
                response.EnsureSuccessStatusCode();

                if (this.HasContent(response))
                {
                    return await response.DeserializeResponse<AppServiceConfigDto>();
                }

                // An empty body yields null rather than an empty dictionary.
                return null;
            }
        }
        #endregion
    }

}
