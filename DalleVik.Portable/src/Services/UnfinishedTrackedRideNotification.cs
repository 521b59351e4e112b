/*
 * Asks the user whether to resume a ride recording left unfinished, showing how long ago it was
 * last updated, and navigates to the map if they continue. The elapsed time comes from the last
 * stored position log or, failing that, the last ride event, and is formatted by a shared
 * TimeSpanConverter. Any exception on the way becomes a false answer, with UserReadyException
 * messages shown to the user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services.Permissions;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services
{
    public class UnfinishedTrackedRideNotification : IUnfinishedTrackedRideNotification
    {
        private readonly IRideRecordingRepository rideRepository;
        private readonly IUserDialogs dialogService;
        private readonly IEventHub eventHub;
        private readonly IPermissionService permissionService;

        public UnfinishedTrackedRideNotification(IRideRecordingRepository rideRepository, IUserDialogs dialogService, IEventHub eventHub, IPermissionService permissionService)
        {
            this.rideRepository = rideRepository;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.permissionService = permissionService;
        }

        public async Task<bool> ShouldResumeRide(RideRecording unfinished)
        {
            try
            {
                var rideLogs = await this.rideRepository.GetRidePositionLogs(unfinished);
                // Falls back to the last ride event time when there are no logs or the last log
                // has no DateTime; with neither logs nor events, Last() throws and the method
                // returns false.
                var last = rideLogs.Any() ? rideLogs.Last().DateTime ?? unfinished.RideEventTimestamps.Last().Item2 : unfinished.RideEventTimestamps.Last().Item2;
                // ToUniversalTime treats an Unspecified kind as local time, so stored times must
                // be UTC or local for the elapsed span to be right.
                var lastUpdate = DateTime.UtcNow - last.ToUniversalTime();
                var confirm = new ConfirmConfig
                {
                    Title = StringResources.RideRecordingInterruptedTitle.ToUpper(),
                    Message = string.Format(StringResources.RideRecordingInterruptedMessage, converter.Convert(lastUpdate, null, null, null)),
                    OkText = StringResources.RideRecordingContinueTrackingText,
                    CancelText = StringResources.RideRecordingStopTrackingText
                };

                // True means the user chose to continue tracking.
                var result = await dialogService.ConfirmAsync(confirm);

                if (result)
                {
                    PageNavigationHelper.NavigateToMap(eventHub);
                }

                return result;

            }
            catch (Exception exception)
            {
                // Any other exception is swallowed without a message.
                if (exception is UserReadyException ex)
                {
                    await dialogService.AlertAsync(ex.Message, ex.Title);
                }

                return false;
            }
        }

        public async Task AlertError(UserReadyException error)
        {
            try
            {

                await dialogService.AlertAsync(error.Message, "Error", "OK");

            }
            catch (Exception)
            {
                // just catch the exception because we got here because Rider was
                // started from a background task, but we really want the Riding
                // page to update (when opened in a moment) to show the tracked ride
                // so, no worries if the alert doesn't work, so just ignore.
            }
        }

        private static readonly TimeSpanConverter converter = new TimeSpanConverter(Granularity.HoursMinutesSeconds);
    }
}
