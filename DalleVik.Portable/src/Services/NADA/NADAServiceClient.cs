/*
 * Reads vehicle dropdown data from a fixed external API with anonymous GET requests: categories,
 * makes per category, years per category and make, and model trims per category, make and year.
 * Each method builds a path under the dropdowns controller and links the caller's cancellation
 * token. It throws on a non-success status and deserializes the body into its own response shape.
 * An empty body, or a missing list inside it, yields an empty list instead of null, so callers can
 * enumerate the result directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.NADA;
using Splat;
namespace DalleVik.Portable.Services.NADA
{
    public class NADAServiceClient : ServiceClientBase, IEnableLogger, INADAServiceClient
    {
        /// <summary>
        /// Every relative path built below resolves against this fixed address.
        /// </summary>
        protected override Uri BaseUri => new Uri($"https://etc.vehicle-data.example/api/v1/");

        private readonly string controllerName = "industry/dropdowns";

        /// <summary>
        /// No auth state service is handed to the base class, matching the AllowAsAnonymous
        /// override below.
        /// </summary>
        public NADAServiceClient(HttpClient httpClient) : base(httpClient, null) { }

        protected override bool AllowAsAnonymous => true;

        public async Task<List<Category>> GetCategories(CancellationToken cancellationToken = default)
        {
            // The linked source lets a cancellation of the caller's token abort the request.
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            using var response = await MakeGetRequest($"{controllerName}/categories", tokenSource);
            response.EnsureSuccessStatusCode();
            if (HasContent(response))
            {
                var result = await response.DeserializeResponse<CategoryResponse>();
                if (result.Categories is not null)
                {
                    return result.Categories;
                }
                return new List<Category>();
            }
            return new List<Category>();
        }

        public async Task<List<Make>> GetMakes(string categoryID, CancellationToken cancellationToken = default)
        {
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            using var response = await MakeGetRequest($"{controllerName}/makes/categories/{categoryID}", tokenSource);
            response.EnsureSuccessStatusCode();
            if (HasContent(response))
            {
                var result = await response.DeserializeResponse<MakeResponseWrapper>();
                // The response wraps several groups, each with its own makes; these are flattened
                // into one list in group order.
                var makes = result.Responses.SelectMany(x => x.Makes).ToList();
                if (makes is not null)
                {
                    return makes;
                }
                return new List<Make>();
            }
            return new List<Make>();
        }

        public async Task<List<string>> GetYears(string categoryID, string makeID, CancellationToken cancellationToken = default)
        {
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            using var response = await MakeGetRequest($"{controllerName}/years/categories/{categoryID}/makes/{makeID}", tokenSource);
            response.EnsureSuccessStatusCode();
            if (HasContent(response))
            {
                // Years arrive as a bare JSON array of strings, not wrapped in a response object.
                var years = await response.DeserializeResponse<List<string>>();
                if (years is not null)
                {
                    return years;
                }
                return new List<string>();
            }
            return new List<string>();
        }

        public async Task<List<ModelTrim>> GetTrims(string categoryID, string makeID, string year, CancellationToken cancellationToken = default)
        {
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            using var response = await MakeGetRequest($"{controllerName}/models/categories/{categoryID}/makes/{makeID}/years/{year}", tokenSource);
            response.EnsureSuccessStatusCode();
            if (HasContent(response))
            {

                var result = await response.DeserializeResponse<ModelTrimResponseWrapper>();
                // Either a missing Response object or a missing trim list falls through to the
                // empty list.
                if (result.Response?.ModelTrims is not null)
                {
                    return result.Response?.ModelTrims;
                }
                return new List<ModelTrim>();
            }
            return new List<ModelTrim>();
        }
    }
}
