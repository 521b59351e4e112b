/*
 * Fetches equipment specifications by model name, serial number or both. The first item of the
 * server's list is returned as T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services.Equipments
{
    public class EquipmentSpecificationsServiceClient : ServiceClientBase, IEquipmentSpecificationsServiceClient, IEnableLogger
    {
        private const string ControllerName = "/equipment/specifications";

        public EquipmentSpecificationsServiceClient(System.Net.Http.HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async System.Threading.Tasks.Task<T> GetAsync<T>(string model = "", string serialNumber = "") where T : Equipment
        {
            T retval = default;

            // With both values empty, a warning is logged and null is returned without any
            // request, because T is constrained to the Equipment class.
            if (string.IsNullOrEmpty(model) && string.IsNullOrEmpty(serialNumber))
            {
                this.Log().Warn("Equipment specifications requires at least one value, either 'model' or 'serialNumber', to find its related data.");
                return retval;
            }

            // Both keys are always added, so an empty value is still sent.
            QueryStringCollection collection = new QueryStringCollection()
            {
                ["model"] = model,
                ["serialNumber"] = serialNumber
            };
            using (var response = await MakeGetRequest(ControllerName, queryString: collection))
            {
                response.EnsureSuccessStatusCode();
                if (HasContent(response))
                {
                    var spec = await response.DeserializeResponse<List<T>>();
                    // Only the first element is used. An empty or null list leaves retval null.
                    if (spec != null && spec.Any())
                    {
                        retval = spec.First();
                    }
                }
            }

            return retval;
        }
    }
}
