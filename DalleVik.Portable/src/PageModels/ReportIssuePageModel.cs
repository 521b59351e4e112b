/*
 * Collects an issue description and a map coordinate, then posts them as feedback along with app,
 * device and user contact details. The coordinate comes from the navigation parameter on first
 * arrival, or from the point the location picker returns when the user comes back.
 * SetLocationCommand sends the current coordinate to that picker so it can start there. OnLoading
 * initializes the email helper's device user before GetFeedback reads its contact and device
 * fields. A successful post leads to the thank-you page, and a failure shows an alert instead.
 */
using DalleVik.Portable.Services;
using PropertyChanged;
using DalleVik.Portable.Models;
using System.Windows.Input;
using DalleVik.Portable.Extensions;
using System.Threading.Tasks;
using System;
using DalleVik.Portable.Common.Events;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Report issue page model.
    /// </summary>
    public class ReportIssuePageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private readonly Acr.UserDialogs.IUserDialogs userDialogs;
        private readonly IFeedbackServiceClient feedbackServiceClient;
        private readonly EmailHelper emailHelper;
        private readonly IEventHub eventHub;

        public ReportIssuePageModel(
            INavigationService navigationService,
            Acr.UserDialogs.IUserDialogs userDialogs,
            IEventHub eventHub,
            IFeedbackServiceClient feedbackServiceClient,
            EmailHelper emailHelper)
        {
            this.navigationService = navigationService;
            this.userDialogs = userDialogs;
            this.eventHub = eventHub;
            this.feedbackServiceClient = feedbackServiceClient;
            this.emailHelper = emailHelper;
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                // Ordinal comparison, so a change in letter case alone still raises a
                // notification.
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;

                _description = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand => new CommandEx(
            async () => await GoBack(false)
            );

        /// <summary>
        /// Cached so every read returns the same command, whereas the cancel and submit commands
        /// are rebuilt on each read.
        /// </summary>
        private ICommand setLocationCommand;
        /// <summary>
        /// Gets the set location command.
        /// </summary>
        /// <value>The set location command.</value>
        public ICommand SetLocationCommand => setLocationCommand ??
            (setLocationCommand = new CommandEx(async () =>
            await navigationService.NavigateTo<ReportIssueSetLocationPageModel>(Coordinate)));

        /// <summary>
        /// Gets the submit command.
        /// </summary>
        /// <value>The submit command.</value>
        public ICommand SubmitCommand => new CommandEx(async () =>
        {
            try
            {
                // The loading overlay is shown inside the try, so both the failure path and the
                // success path must hide it.
                userDialogs.ShowLoading();
                var feedback = GetFeedback();
                await feedbackServiceClient.Post(feedback);
            }
            catch (Exception e)
            {
                // The overlay is hidden before the alert is awaited, so the alert is not shown on
                // top of it.
                userDialogs.HideLoading();
                string exceptionMessage;
                // Network failures get a retry-with-better-connectivity message and are not
                // logged, while any other exception is logged as a warning and gets a
                // try-again-later message.
                if (e.IsNetworkException())
                {
                    exceptionMessage = StringResources.TryAgainWithBetterConnectivity;
                }
                else
                {
                    this.Log().Warn(e, "Exception when trying to send feedback.");
                    exceptionMessage = StringResources.TryAgainLater;
                }

                await userDialogs.AlertAsync(exceptionMessage, StringResources.UnableToSendFeedback);
                // Returning here keeps the user on this page with the description and coordinate
                // intact, so the report can be submitted again.
                return;
            }

            userDialogs.HideLoading();
            await navigationService.NavigateTo<ReportIssueThankYouPageModel>();
        });

        private ILatLon _coordinate;
        public ILatLon Coordinate
        {
            get => _coordinate;
            private set
            {
                if (Equals(_coordinate, value)) return;
                _coordinate = value;
                RaisePropertyChanged();
            }
        }

        public override async Task OnLoading(object parameter = null)
        {
            await emailHelper.InitializeDeviceUser();
            await base.OnLoading(parameter);
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is ILatLon latLon)
                Coordinate = latLon;

            // Publishes a DoneButtonPressed tab bar message on every forward arrival, whatever the
            // parameter.
            eventHub.Publish(new TabBarMessage(TabBarMessageType.DoneButtonPressed));
            return base.OnNavigatingTo(parameter);
        }

        public override Task OnNavigatingBackTo(object parameter)
        {
            // The picker's GoBack(location) arrives here, and any parameter that is not a
            // coordinate leaves the previous coordinate in place.
            if (parameter is ILatLon latLon)
                Coordinate = latLon;

            return base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Built from the current state, so Coordinate is null if no location was ever passed or
        /// picked.
        /// </summary>
        private Feedback GetFeedback()
        {
            return new Feedback
            {
                AppInfo = emailHelper.AppInfoFormatted,
                Coordinate = Coordinate,
                DeviceInfo = emailHelper.DeviceInfoFormatted,
                Email = emailHelper.UserEmail,
                Phone = emailHelper.UserPhone,
                Description = Description
            };
        }
    }
}
