/*
 * Reshares a community feed item. It first has the authentication service make sure a user is
 * logged in, then shows a loading dialog and sends a reshare request for the item to the reshare
 * client. The share it gets back is handed to the native share sheet. Failures become alert
 * dialogs and a null result, so callers only need to check for null.
 */
namespace DalleVik.Portable.Services.Share
{
    using DalleVik.Portable.Services.Events;
    using Acr.UserDialogs;
    using Models;
    using System;
    using System.Threading.Tasks;

    public class ActivityFeedItemReshareService : IReshareService<ActivityFeedItem>
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IReshareServiceClient reshareServiceClient;
        private readonly INativeShareService nativeShareService;
        private readonly IUserDialogs userDialogs;

        public ActivityFeedItemReshareService(IAuthenticationService authenticationService, IReshareServiceClient reshareServiceClient, INativeShareService nativeShareService, IUserDialogs userDialogs)
        {
            this.authenticationService = authenticationService;
            this.reshareServiceClient = reshareServiceClient;
            this.nativeShareService = nativeShareService;
            this.userDialogs = userDialogs;
        }

        /// <summary>
        /// Returns null both when the user stays logged out and when the request fails. The finally
        /// block hides the loading indicator after success and after either caught failure, but not
        /// on the logged-out path, where no indicator was shown.
        /// </summary>
        public async Task<Models.Share> Reshare(ActivityFeedItem postToShare)
        {
            var isLoggedIn = await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToShareCommunityItems);
            if (isLoggedIn)
            {
                try
                {
                    userDialogs.ShowLoading(StringResources.CreatingShareText);
                    var request = new ReshareRequest()
                    {
                        ShareItem = new ShareItem()
                        {
                            Id = postToShare.Guid,
                            Type = EntityType.CommunityItem
                        }
                    };
                    // The item is sent as a CommunityItem keyed by the feed item's Guid, so the
                    // server resolves the content itself.
                    var share = await reshareServiceClient.Reshare(request);
                    // The native sheet opens only after the server has returned a share. If this
                    // call throws, the general handler shows the error even though the share
                    // already exists on the server.
                    nativeShareService.Share(share);
                    return share;
                }
                catch (NetworkUnreachableException)
                {
                    // Offline failures get their own message; this clause must stay before the
                    // general Exception clause, which would otherwise take this case too.
                    await ShowError(StringResources.OfflineErrorMessageShareCommunityItem);
                }
                catch (Exception)
                {
                    await ShowError(StringResources.ErrorMessageUnabletToShareCommunityItem);
                }
                finally
                {
                    userDialogs.HideLoading();
                }
            }

            return null;
        }

        private async Task ShowError(string message)
        {
            await userDialogs.AlertAsync(message, StringResources.AlertTitleError, StringResources.OkString);
        }

    }
}
