/*
 * Reshares an event for the signed-in rider and shows an alert when that fails. Reshare first
 * makes sure a login has been attempted. GetReshare then either creates a new share or calls the
 * reshare endpoint, and IsMine decides which by comparing the current profile's RiderId with the
 * event's. Any exception from either branch is caught in Reshare, shown through ShowError as one
 * of two alert messages, and ends in a null result.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.Services.Events
{
    public class EventReshareService : IReshareService<Event>
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IEventService eventService;
        private readonly IExternalShareService shareService;
        private readonly INativeShareService nativeShareService;
        private readonly IReshareServiceClient reshareServiceClient;
        private readonly IUserDialogs userDialogs;

        public EventReshareService(
            IAuthenticationService authenticationService,
            IEventService eventService,
            IExternalShareService shareService,
            INativeShareService nativeShareService,
            IReshareServiceClient reshareServiceClient,
            IUserDialogs userDialogs)
        {
            this.authenticationService = authenticationService;
            this.eventService = eventService;
            this.shareService = shareService;
            this.nativeShareService = nativeShareService;
            this.reshareServiceClient = reshareServiceClient;
            this.userDialogs = userDialogs;
        }

        /// <summary>
        /// Prompts for login when signed out. If the rider is still signed out, returns null
        /// without a message.
        /// </summary>
        public async Task<Models.Share> Reshare(Event entity)
        {
            if (!authenticationService.IsUserAuthenticated)
            {
                await authenticationService.Login();
            }

            // Checked again after Login, because the login attempt can leave the rider signed out,
            // and only a signed-in rider gets to the share step.
            if (authenticationService.IsUserAuthenticated)
            {
                try
                {
                    return await GetReshare(entity);
                }
                catch (NetworkUnreachableException)
                {
                    // This handler comes before the general one, so an unreachable network gets
                    // the offline message. After either alert the method falls through to return
                    // null.
                    await ShowError(StringResources.EventOfflineErrorMessageShareEvent);
                }
                catch (Exception)
                {
                    await ShowError(StringResources.EventErrorMessageCannotShare);
                }
            }

            return null;
        }

        private async Task<Models.Share> GetReshare(Event entity)
        {
            // The rider's own private event gets a new share from shareService. Every other event
            // goes through the reshare endpoint and opens the native share sheet.
            if (IsMine(entity) && entity.Visibility == Models.EventVisibility.Private)
            {
                // Unlike the other branch, this one opens no native share sheet and returns the
                // created share directly.
                return await shareService.Create(entity);
            }
            else
            {
                // The request carries only the event's Guid and the Event entity type.
                ReshareRequest request = new ReshareRequest { ShareItem = new ShareItem { Id = entity.Guid, Type = EntityType.Event } };
                Models.Share result = await reshareServiceClient.Reshare(request);
                nativeShareService.Share(result);
                return result;
            }
        }

        private async Task ShowError(string message)
        {
            // The alert is awaited, so Reshare returns null only after the alert task completes.
            await userDialogs.AlertAsync(message, StringResources.AlertTitleError, StringResources.OkString);
        }

        private bool IsMine(Event entity)
        {
            string userRiderId = authenticationService.CurrentAuthenticatedUserProfile?.RiderId;
            // A missing profile or RiderId never matches, so such events are not treated as the
            // rider's own.
            return userRiderId != null && userRiderId == entity.RiderId;
        }
    }
}
