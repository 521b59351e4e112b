/*
 * Fetches the full resolved contents of a favorites collection from the server, using the request
 * helpers inherited from CollectionServiceClient.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.Favorites
{
    public class FavoritesServiceClient : CollectionServiceClient, IFavoritesServiceClient, IEnableLogger
    {
        public FavoritesServiceClient(ICollectionRepository collectionRepository, HttpClient httpClient, IAuthStateService authService)
            : base(collectionRepository, httpClient, authService)
        {
            // Sets the inherited controllerName, which GetFullContents uses as the first URL
            // segment.
            this.controllerName = "favorites";
        }

        public async Task<CollectionContents> GetFullContents(Guid guid, CancellationTokenSource tokenSource = null)
        {
            try
            {
                // Produces a path such as favorites/{guid}/contents, formatted with the invariant
                // culture.
                var url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/contents", this.controllerName, guid);
                using (var httpResponse = await MakeGetRequest(url, tokenSource, null, false))
                {
                    // A non-success status throws here and ends in the catch below.
                    httpResponse.EnsureSuccessStatusCode();

                    if (HasContent(httpResponse))
                    {
                        CollectionContentsDto content = await httpResponse.DeserializeResponse<CollectionContentsDto>();
                        return content?.ToCollectionContents();
                    }
                }
            }
            catch (Exception ex)
            {
                // Network exceptions are not logged and other exceptions are logged as warnings;
                // either way the method returns null.
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, "Unable to get favorite collection from service: ");
                }
            }

            // Null is also returned when the response has no content.
            return null;
        }
    }
}
