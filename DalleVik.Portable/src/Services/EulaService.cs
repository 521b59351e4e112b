/*
 * Decides whether the signed-in user must accept the current EULA and records acceptance on the
 * rider profile. An authentication change or a direct PerformEulaCheck call fetches the newest
 * EULA and caches it in configuration. It then reads the accepted versions from the profile and
 * compares them for the app SKU in ShouldDisplayEula. A positive result sets the flag that
 * PromptForEulaAgreement returns and publishes a ShowEulaMessage carrying the EULA, and
 * AgreeToEula later writes the accepted version back. Checks run at most once per 24 hours, going
 * by the persisted LastEULACheck time, unless the caller skips that test.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using Splat;
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    public class EulaService : IEulaService, IEnableLogger
    {
        IEulaServiceClient eulaServiceClient;
        IAuthenticationService authenticationService;
        IRiderProfileServiceClient riderProfileServiceClient;
        IEventHub eventHub;
        IConfigurationService configService;
        /// <summary>
        /// Changed only by a check that reaches a decision in PerformEulaCheck; AgreeToEula does
        /// not clear it, so it stays true until the next such check.
        /// </summary>
        bool promptForEulaAgreement = false;

        /// <summary>
        /// The subscription passes false, so an authentication change re-queries the services only
        /// once the 24-hour window has passed.
        /// </summary>
        public EulaService(IAuthenticationService authenticationService, IEulaServiceClient eulaServiceClient, 
                            IRiderProfileServiceClient riderProfileServiceClient, IEventHub eventHub, 
                            IConfigurationService configService)
        {
            this.authenticationService = authenticationService;
            this.eulaServiceClient = eulaServiceClient;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.eventHub = eventHub;
            this.configService = configService;

            // listen for authentication state changed
            eventHub.Subscribe<AuthenticationStateChangedMessage>(async msg => await PerformEulaCheck(false));
        }

        /// <summary>
        /// A missing or blank newest version never prompts, and a null or empty accepted list
        /// always prompts; otherwise the entry for the SKU must exist with an identical version
        /// string. Example: newest "2.0" and accepted [{ORV, "1.0"}] for SKU ORV is a mismatch, so
        /// the result is true. The test is exact string equality, so "2.0" against "2.00" also
        /// prompts.
        /// </summary>
        public static bool ShouldDisplayEula(Eula newestEula, AppSku currentAppSku, List<AcceptedEula> acceptedEulas)
        {
            if (newestEula == null || string.IsNullOrWhiteSpace(newestEula.Version))
            {
                return false;
            }

            if (acceptedEulas == null || acceptedEulas.Count == 0)
            {
                return true;
            }

            // get the eula for the app sku we are checking
            var eulaForSku = acceptedEulas.Find(obj => obj.Type == currentAppSku);

            // if eula for the type is not found, we need to ask. if version doesnt match, we need to ask
            if (eulaForSku == null || !eulaForSku.Version.Equals(newestEula.Version))
            {
                return true;
            }

            return false;
        }

        public bool PromptForEulaAgreement()
        {
            return promptForEulaAgreement;
        }

        /// <summary>
        /// Returns the cached configuration EULA. Only when none is cached does it call the
        /// service, and GetNewestEula also stores the result through ApplyChanges; the result is
        /// null when the service gives no version.
        /// </summary>
        public async Task<Eula> GetLastSavedEula()
        {
            // dont need to check service for the eula since in PerformEulaCheck we gurantee the configuration is up to date
            var config = configService.CurrentConfiguration;
            
            if (config.Eula == null)
            {
                config.Eula = await GetNewestEula();
            }

            return config.Eula;
        }

        /// <summary>
        /// Upserts the current SKU's entry in AcceptedEulas and saves the whole profile. A null
        /// profile is only logged, and breaks into an attached debugger, so the agreement is
        /// dropped without an exception.
        /// </summary>
        public async Task AgreeToEula(string version)
        {
            var profile = await riderProfileServiceClient.GetRiderProfile();

            if (profile != null)
            {
                if (profile.AcceptedEulas == null)
                {
                    profile.AcceptedEulas = new List<AcceptedEula>();
                }

                var acceptedEula = profile.AcceptedEulas.Find(obj => obj.Type == AppConfig.AppSku);

                if (acceptedEula != null)
                {
                    acceptedEula.Version = version;
                }
                else
                {
                    acceptedEula = new AcceptedEula();
                    acceptedEula.Type = AppConfig.AppSku;
                    acceptedEula.Version = version;
                    profile.AcceptedEulas.Add(acceptedEula);
                }

                // For ORV the single EulaVersion field is kept in step too, because
                // GetLastAgreedEulaVersions falls back to it when AcceptedEulas is empty.
                if (AppConfig.AppSku == AppSku.ORV)
                {
                    profile.EulaVersion = version;
                }

                await riderProfileServiceClient.UpdateRiderProfile(profile);
                return;
            }

            this.Log().Error("EulaService.AgreeToEula: profile is null");

            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// The check time is stamped only after a decision is made. If either fetch throws,
        /// LastEULACheck is left untouched and the next call retries instead of waiting 24 hours.
        /// </summary>
        public async Task PerformEulaCheck(bool skipLastCheck = false)
        {
            if (!authenticationService.IsUserAuthenticated)
            {
                return;
            }

            if (skipLastCheck || await IsEulaCheckNeeded())
            {
                var newestEula = await GetNewestEula();
                var lastAgreedEulas = await GetLastAgreedEulaVersions();

                if (ShouldDisplayEula(newestEula, AppConfig.AppSku, lastAgreedEulas))
                {
                    promptForEulaAgreement = true;
                    eventHub.Publish<ShowEulaMessage>(new ShowEulaMessage(newestEula));
                }
                else
                {
                    promptForEulaAgreement = false;
                }

                await UpdateLastEULACheck();
            }
        }

        /// <summary>
        /// A stored time 25 hours before now returns true, and one 23 hours before returns false; a
        /// future time gives a negative span and false.
        /// </summary>
        public async Task<bool> IsEulaCheckNeeded()
        {
            // getting the persisted property may throw, in which case we just return false
            try
            {
                var lastEULACheckTime = await configService.GetPersistedProperty<DateTime>("LastEULACheck");

                if (DateTime.UtcNow - lastEULACheckTime.Value > TimeSpan.FromHours(24))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Records the time only by assigning Value on the object returned for the LastEULACheck
        /// key, the same key IsEulaCheckNeeded reads.
        /// </summary>
        private async Task UpdateLastEULACheck()
        {
            var lastEULACheckTime = await configService.GetPersistedProperty<DateTime>("LastEULACheck");
            lastEULACheckTime.Value = DateTime.UtcNow;
        }

        /// <summary>
        /// Makes two calls, one for this SKU's current version and one for that version's text. A
        /// null version from the second call returns null and leaves the cached EULA as it was.
        /// </summary>
        async Task<Eula> GetNewestEula()
        {
            var versionDto = await eulaServiceClient.GetCurrentVersion();
            var currentVersionDto = await eulaServiceClient.GetEula(versionDto.Version);

            if (currentVersionDto.Version == null)
            {
                return null;
            }

            var eula = currentVersionDto.ToEula();

            configService.ApplyChanges(c => 
            {
                c.Eula = eula;
            });

            return eula;
        }

        /// <summary>
        /// Prefers a non-empty AcceptedEulas. Otherwise it builds a one-item ORV list from
        /// EulaVersion, or returns null when neither is set, which ShouldDisplayEula treats as
        /// nothing accepted.
        /// </summary>
        async Task<List<AcceptedEula>> GetLastAgreedEulaVersions()
        {
            var profile = await riderProfileServiceClient?.GetRiderProfile();

            if (profile == null)
            {
                return null;
            }

            if (profile.AcceptedEulas != null && profile.AcceptedEulas.Count > 0)
            {
                return profile.AcceptedEulas;
            }

            if (string.IsNullOrWhiteSpace(profile.EulaVersion))
            {
                return null;
            }

            return new List<AcceptedEula>
            {
                new AcceptedEula
                {
                    Type = AppSku.ORV,
                    Version = profile?.EulaVersion
                }
            };
        }
    }
}
