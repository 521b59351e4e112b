/*
 * Serves as the base for top drawers that can play a fly-by. Subclasses supply the title and URL.
 * OpenFlyByLink opens a non-blank URL in a modal web view; when the URL is blank it calls
 * LoadFlyBy, which does nothing unless overridden. FlyByState is published to bindings and can be
 * set only by subclasses.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public abstract class FlyByTopDrawerViewModel : TopDrawerViewModel, IEnableLogger
    {
        protected abstract string GetFlyByTitle();

        protected abstract string GetFlyByUrl();

        /// <summary>
        /// This constructor chains to the full one with a null vehicle display service.
        /// </summary>
        public FlyByTopDrawerViewModel(IAuthenticationService authenticationService,
                                       IUserDialogs dialogService,
                                       IConfigurationService configurationService,
                                       IExternalShareService shareService,
                                       IEventHub eventHub,
                                       ITopDrawerNavigationService topDrawerNavigationService,
                                       IFeatureService featureService,
                                       INavigationService navigationService,
                                       IThreadInvocationHelper threadHelper)
            : this(null, authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {

        }

        public FlyByTopDrawerViewModel(IVehicleDisplayService vehicleDisplayService,
                                       IAuthenticationService authenticationService,
                                       IUserDialogs dialogService,
                                       IConfigurationService configurationService,
                                       IExternalShareService shareService,
                                       IEventHub eventHub,
                                       ITopDrawerNavigationService topDrawerNavigationService,
                                       IFeatureService featureService,
                                       INavigationService navigationService,
                                       IThreadInvocationHelper threadHelper)
        :base(vehicleDisplayService,
              authenticationService,
              dialogService,
              configurationService,
              shareService,
              eventHub,
              topDrawerNavigationService,
              featureService,
              navigationService,
              threadHelper)
        {
        }

        /// <summary>
        /// A new command is built on each get, and GetFlyByUrl is read when the command runs, not
        /// when it is created.
        /// </summary>
        public CommandEx OpenFlyByLink
        {
            get
            {
                return new CommandEx(async () =>
                {
                    var flyByUrl = GetFlyByUrl();
                    if (!string.IsNullOrWhiteSpace(flyByUrl))
                    {
                        OpenLinkInWebView(flyByUrl);
                    }
                    else
                    {
                        await LoadFlyBy();
                    }
                });
            }
        }

        /// <summary>
        /// Change notification is raised only when the value actually differs.
        /// </summary>
        private AyvriState flyByState;
        public AyvriState FlyByState
        {
            get { return flyByState; }
            protected set
            {
                if (flyByState != value)
                {
                    flyByState = value;
                    RaisePropertyChanged(nameof(FlyByState));
                }
            }
        }

        /// <summary>
        /// This is re-evaluated through GetFlyByUrl on every read.
        /// </summary>
        public string FlyByUrl => GetFlyByUrl();

        protected virtual async Task LoadFlyBy()
        {
            // Task.Delay(0) completes at once, so the default is an awaitable no-op.
            await Task.Delay(0);
        }

        /// <summary>
        /// The analytics tag always uses the type "PlannedRide", whichever subclass calls it.
        /// </summary>
        protected void OpenLinkInWebView(string link)
        {
            // Analytics
            App.Localytics.TagEvent(AnalyticsEventTags.MapPage.TapAyvriPlayback, new System.Collections.Generic.Dictionary<string, string> { { "type", "PlannedRide" } });

            var webViewArgs = new WebViewArguments
            {
                Title = GetFlyByTitle(),
                Url = link,
                ShowBackButton = true
            };

            // Navigation is handed to threadHelper.BeginInvoke and not awaited, so this method
            // returns without waiting for the page to open.
            this.threadHelper.BeginInvoke(() => this.navigationService.NavigateToModal<WebViewPageModel>(webViewArgs, true));
        }
    }
}
