/*
 * Shows the signed-in rider's id and the device's push registration id for push notification
 * testing. The constructor queues a callback through the thread helper that reads both values and
 * sets the properties. Their change notifications let the page update once that callback has run.
 */
using System;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class PushNotificationTestingPageModel : PageModelBase
    {
        private readonly IAuthStateService authStateService;
        private readonly IThreadInvocationHelper threadHelper;

        public PushNotificationTestingPageModel(
            IAuthStateService authStateService, 
            IThreadInvocationHelper threadHelper)
        {
            this.authStateService = authStateService;
            this.threadHelper = threadHelper;
            
            threadHelper.BeginInvoke(() =>
            {
                var authState = this.authStateService.CurrentAuthenticatedUser;
                // RiderId is set to null when the current user has no profile.
                RiderId = authState.Profile?.RiderId;
                DeviceId = App.Localytics.PushRegistrationId;
            });
        }
        
        string riderId;
        public string RiderId
        {
            get => riderId;
            set
            {
                // Only an exact, case-sensitive match skips the update and its change
                // notification.
                if (string.Equals(riderId, value, StringComparison.Ordinal))
                    return;

                riderId = value;
                RaisePropertyChanged();
            }
        }

        string deviceId;
        public string DeviceId
        {
            get => deviceId;
            set
            {
                if (string.Equals(deviceId, value, StringComparison.Ordinal))
                    return;

                deviceId = value;
                RaisePropertyChanged();
            }
        }
    }
}
