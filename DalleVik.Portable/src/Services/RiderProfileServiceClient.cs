/*
 * Reads and writes the rider's profile, keeping a local copy in the user repository in step with
 * the server's profile endpoint. GetRiderProfile serializes reads under a SafeMutex and returns
 * the local copy once a sync has succeeded. Otherwise it fetches from the server and keeps
 * whichever copy has the later modification date. UpdateRiderProfile saves locally first and then
 * pushes to the server on a background thread without waiting. Any authentication state other than
 * Authenticated resets the sync flag, so the next read goes back to the server.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using System.Net.Http;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    public class RiderProfileServiceClient : ServiceClientBase, IRiderProfileServiceClient, IEnableLogger
    {
        /// <summary>
        /// Built once for all instances; FixUnsetColor picks an entry from it by index.
        /// </summary>
        private static readonly EntityColor[] AvailableColors =
            EntityColorExtensions.GetColors().ToArray();

        private readonly ISingletonRepository<User> userRepository;
        private readonly ITimeService timeService;
        /// <summary>
        /// Guards GetRiderProfile only; UpdateRiderProfile and SaveRiderProfile do not take it, so
        /// the gray-color fix can call UpdateRiderProfile while the lock is held.
        /// </summary>
        private readonly SafeMutex profileSyncSemaphore;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Route used for both the GET and the PUT of the profile.
        /// </summary>
        private readonly string controllerName = "profile";
        /// <summary>
        /// Set after a successful server fetch; while it is true and no update is forced,
        /// GetRiderProfile skips the network.
        /// </summary>
        private bool hasSynced;

        public RiderProfileServiceClient(
            ISingletonRepository<User> userRepository,
            ITimeService timeService,
            IEventHub eventHub,
            HttpClient httpClient,
            IAuthStateService authStateService,
            IThreadInvocationHelper threadHelper) : base(httpClient, authStateService)
        {
            this.userRepository = userRepository;
            this.timeService = timeService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            profileSyncSemaphore = new SafeMutex();

            this.eventHub.Subscribe<AuthenticationStateChangedMessage>(msg =>
            {
                if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
                {
                    hasSynced = false;
                }
            });
        }

        public async Task<RiderProfile> GetRiderProfile(bool forceUpdate = false)
        {
            var isLocked = false;
            RiderProfile remoteRiderProfile = null;
            RiderProfile localRiderProfile = null;
            var remoteUnreachable = false;
            try
            {
                isLocked = await profileSyncSemaphore.WaitAsync();
                var user = (await userRepository.Get());
                if (user != null)
                {
                    localRiderProfile = user.RiderProfile;
                    // The color is filled in on the local copy before the early return, so even
                    // the cached result has a color.
                    FixUnsetColor(localRiderProfile);
                }

                // This cached path returns before the CurrentRideType default further down is
                // applied.
                if (!forceUpdate && hasSynced)
                {
                    return localRiderProfile;
                }

                // Load the profile from server
                try
                {
                    remoteRiderProfile = await GetFromServer();
                    // A null body is handled like a network failure: hasSynced stays false, so the
                    // next call tries the server again.
                    if (remoteRiderProfile == null)
                    {
                        remoteUnreachable = true;
                    }
                    else
                    {
                        // Gray is replaced with blue and written back through UpdateRiderProfile,
                        // which saves locally now and uploads in the background.
                        if (remoteRiderProfile.RiderColor == EntityColor.Gray)
                        {
                            // Auto fix gray
                            remoteRiderProfile.RiderColor = EntityColor.Blue;
                            await UpdateRiderProfile(remoteRiderProfile);
                        }

                        hasSynced = true;
                    }
                }
                catch
                {
                    // Any fetch failure only marks the server unreachable, so the local copy can
                    // still be returned.
                    remoteUnreachable = true;
                }

                // An undated local copy is not used on its own, so with no server answer the
                // result is null.
                if (remoteUnreachable && (localRiderProfile == null || localRiderProfile.LastModifiedDate == null))
                {
                    // Nothing from the server, and nothing local
                    return null;
                }

                // Ties go to the server: with equal timestamps the remote copy replaces the local
                // one and is saved. A local copy newer than the server's is kept, but it is not
                // uploaded here.
                if (!remoteUnreachable
                    && (localRiderProfile == null
                    || localRiderProfile.LastModifiedDate == null
                    || localRiderProfile.LastModifiedDate <= remoteRiderProfile.LastModifiedDate))
                {
                    // Server has a newer version
                    localRiderProfile = remoteRiderProfile;
                    await this.SaveRiderProfile(remoteRiderProfile);
                }

                // Fills a missing ride type on the returned object; a remote copy already got this
                // default inside SaveRiderProfile.
                if (localRiderProfile != null && localRiderProfile.CurrentRideType == AppSku.NONE)
                {
                    localRiderProfile.CurrentRideType = App.GetDefaultRideType(timeService);
                }

                return localRiderProfile;
            }
            catch (SafeMutexDeadlockException e)
            {
                // Both catches fall through to return whatever local copy was loaded before the
                // failure, which may be null.
                System.Console.WriteLine($"[SafeMutex] Deadlock encountered retrieving rider profile; exiting.  {e}");
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to get rider profile: " + e.Message);
            }
            finally
            {
                if (isLocked)
                {
                    profileSyncSemaphore.Release();
                }
            }

            return localRiderProfile;
        }

        /// <summary>
        /// The local save is awaited, so the repository holds the change when this returns; the
        /// server PUT is started without waiting, and its failures never reach the caller.
        /// </summary>
        public async Task UpdateRiderProfile(RiderProfile profile, CancellationTokenSource tokenSource = null)
        {
            if (profile.CurrentRideType == AppSku.NONE)
            {
                profile.CurrentRideType = App.GetDefaultRideType(timeService);
            }

            await SaveRiderProfile(profile);

            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                try
                {
                    await PutOnServer(profile, tokenSource);
                }
                catch (Exception e)
                {
                    // Network-unreachable and timeout failures are dropped silently; other errors,
                    // such as a non-success status from PutOnServer, are logged as warnings.
                    if (!(e is NetworkUnreachableException || e is TimeoutException))
                    {
                        this.Log().Warn("RiderProfileServiceClient.UpdateRiderProfile - exception: " + e.Message);
                    }
                }
            }).Forget();
        }

        /// <summary>
        /// Copies profile fields into the stored User. Phone sharing, dealer IDs, EULA version and
        /// color keep the stored value when the profile has none; the remaining fields overwrite
        /// it, null included.
        /// </summary>
        private async Task SaveRiderProfile(RiderProfile riderProfile)
        {
            if (riderProfile.CurrentRideType == AppSku.NONE)
            {
                riderProfile.CurrentRideType = App.GetDefaultRideType(this.timeService);
            }

            await userRepository.Upsert(u =>
            {
                u.CurrentRideType = riderProfile.CurrentRideType;
                u.RiderPhoneNumber = riderProfile.PhoneNumber;
                u.RiderIsPhoneShared = riderProfile.IsPhoneNumberShared.HasValue ? riderProfile.IsPhoneNumberShared.Value : u.RiderIsPhoneShared;
                u.RiderIsAnonymousLocationShared = riderProfile.IsLocationShared;
                u.RiderNickname = riderProfile.Nickname;
                u.PreferredDealerIds = (riderProfile.PreferredDealerIds != null) ? riderProfile.PreferredDealerIds : u.PreferredDealerIds; //Don't overwrite with null, RGS can treat null as delete command
                u.EulaVersion = (!string.IsNullOrWhiteSpace(riderProfile.EulaVersion)) ? riderProfile.EulaVersion : u.EulaVersion; //Don't overwrite with null, RGS can treat null as delete command
                u.AcceptedEulas = riderProfile.AcceptedEulas;
                u.NotifyRecommendedMaintenance = riderProfile.NotifyRecommendedMaintenance;
                u.RiderProfileLastModifiedDate = riderProfile.LastModifiedDate;
                u.UseMetricUnits = riderProfile.UseMetricUnits;

                u.Name = riderProfile.Name;
                u.Groups = riderProfile.Groups;
                u.Settings = riderProfile.Settings;

                if (riderProfile.RiderColor.HasValue)
                {
                    u.ProfileColor = riderProfile.RiderColor.Value;
                }
                ;
            }).ConfigureAwait(true);
            // Set after the upsert completes; RideRecordingStateService.IsShortRide reads this
            // static flag to pick its unit.
            User.StaticUseMetricUnits = riderProfile.UseMetricUnits;
        }

        private void FixUnsetColor(RiderProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            if (profile.RiderColor == null || profile.RiderColor == EntityColor.Gray)
            {
                var id = AuthService.CurrentAuthenticatedUser?.Profile?.UserId ?? string.Empty;
                // Masking with int.MaxValue clears the sign bit so a negative hash still gives a
                // valid index; for example, a hash of -5 becomes 2147483643 before the modulo.
                var index = (id.GetHashCode() & int.MaxValue) % AvailableColors.Length;
                profile.RiderColor = AvailableColors[index];
            }
        }

        /// <summary>
        /// Returns null for an empty response or an empty body; request exceptions are not caught
        /// here and reach the catch in GetRiderProfile.
        /// </summary>
        private async Task<RiderProfile> GetFromServer(CancellationTokenSource tokenSource = null)
        {
            using (var response = await this.MakeGetRequest(controllerName, tokenSource))
            {
                if (HasContent(response))
                {
                    var remoteResult = (await response.DeserializeResponse<RiderProfileDto>());

                    if (remoteResult != null)
                    {
                        return remoteResult.ConvertToRiderProfile(timeService);
                    }
                }
            }

            return null;
        }

        private async Task PutOnServer(RiderProfile riderProfile, CancellationTokenSource tokenSource = null)
        {
            if (riderProfile == null)
            {
                throw new ArgumentNullException();
            }

            var dto = new RiderProfileDto(riderProfile);
            using (var response = await this.MakePutRequest(controllerName, dto, tokenSource))
            {
                // A non-success status throws HttpRequestException, which the background handler
                // in UpdateRiderProfile logs.
                response.EnsureSuccessStatusCode();
            }
        }

    }
}
