/*
 * Backs the about screen with version and app name strings read from AppConfig, plus a device
 * identifier loaded when the page is navigated to. It also builds a multi-line debug text on every
 * read from the environment, the build timestamp and whichever display hardware or firmware
 * versions the service reports. The constructor sets up two commands that each record an analytics
 * event and then navigate, one to the last saved EULA and one to a web view of the privacy policy
 * URL. DeviceGuid stays unset until OnNavigatingTo runs.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class AboutPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        IConfigurationService configService;
        EulaService eulaService;
        IMiniZeusService miniZeusService;
        IFeatureService featureService;
        string deviceGuid;
        string mapVersions;
        CommandEx showTermsAndConditions;
        CommandEx showPrivacyPolicy;

        public AboutPageModel(IConfigurationService configService, EulaService eulaService, IMiniZeusService miniZeusService, IFeatureService featureService, INavigationService navigationService)
        {
            this.configService = configService;
            this.eulaService = eulaService;
            this.miniZeusService = miniZeusService;
            this.featureService = featureService;
            this.navigationService = navigationService;

            // When no EULA has been saved, this command does nothing at all: no analytics tag and
            // no navigation. A saved EULA is passed on with isEulaRequired set to false.
            ShowTermsAndConditions = new CommandEx(async () =>
            {
                var eula = await this.eulaService.GetLastSavedEula();
                if (eula != null)
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.TapTermsAndConditions);
                    await ShowEula(eula, false);
                }
            }, "Show Terms And Conditions");

            // These arguments are built once, at construction, so the privacy policy title string
            // is resolved in the resource culture active when this page model is created.
            var webViewArgs = new WebViewArguments
            {
                Title = StringResources.PrivacyPolicyTitle.SkuCasing(),
                Url = AppConfig.PrivacyPolicyUrl
            };

            ShowPrivacyPolicy = new CommandEx(async () =>
            {
                App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.TapPrivacyPolicy);
                await this.navigationService.NavigateTo<WebViewPageModel>(webViewArgs);
            }, "ShowPrivacyPolicy");
        }

        public string DeviceGuid
        {
            get { return deviceGuid; }
            private set { Set(() => DeviceGuid, ref deviceGuid, value); }
        }

        public string MapVersions
        {
            get { return mapVersions; }
            private set { Set(() => MapVersions, ref mapVersions, value); }
        }

        public string VersionText
        {
            // Joins the two config values with a hyphen; for example, version 2.1.0 and build 345
            // give "2.1.0-345".
            get { return $"{AppConfig.Version}-{AppConfig.BuildNumber}"; }
        }

        public string AppText
        {
            get { return AppConfig.AppDisplayName; }
        }

        public string DebugText
        {
            get
            {
                // Rebuilt on every read. The two general lines always appear, followed by one line
                // for each display value that is non-null. If the service itself is null, the
                // null-conditional checks leave only the general lines.
                var debugValueOutput = new StringBuilder();

                // General app info
                debugValueOutput.AppendLine(String.Format(StringResources.AboutPageModelEnvironment, AppConfig.Environment));
                debugValueOutput.AppendLine(String.Format(StringResources.AboutPageModelBuildTimestamp, AppConfig.BuildTimestamp));

                // Firmware display info
                if (miniZeusService?.DisplayHardwareVersion != null)
                {
                    debugValueOutput.AppendLine($"{StringResources.AboutPageRanger150DispHwVersion} {miniZeusService.DisplayHardwareVersion}");
                }
                if (miniZeusService?.DisplayFirmwareVersion != null)
                {
                    debugValueOutput.AppendLine($"{StringResources.AboutPageRanger150DispFwVersion} {miniZeusService.DisplayFirmwareVersion}");
                }
                if (miniZeusService?.DisplayBLEFirmwareVersion != null)
                {
                    debugValueOutput.AppendLine($"{StringResources.AboutPageRanger150DispBleFwVersion} {miniZeusService.DisplayBLEFirmwareVersion}");
                }
                return debugValueOutput.ToString();
            }
        }

        public CommandEx ShowTermsAndConditions
        {
            get { return showTermsAndConditions; }
            private set { Set(() => ShowTermsAndConditions, ref showTermsAndConditions, value); }
        }

        public CommandEx ShowPrivacyPolicy
        {
            get { return showPrivacyPolicy; }
            private set { Set(() => ShowPrivacyPolicy, ref showPrivacyPolicy, value); }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // If CurrentConfiguration is null, the ?. short-circuits and DeviceGuid is set to null
            // instead of throwing. This runs on each navigation, so the value is refreshed every
            // time the page opens.
            DeviceGuid = configService.CurrentConfiguration?.DeviceGuid.ToString();
            return Task.CompletedTask;
        }

        private async Task ShowEula(Eula eula, bool isEulaRequired)
        {
            // The target page gets both values positionally in an object array, so the order
            // matters: the EULA first, then the required flag.
            var args = new object[] {eula, isEulaRequired};
            await navigationService.NavigateTo<EulaWebViewPageModel>(args);
        }
    }
}
