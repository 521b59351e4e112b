/*
 * Backs a popup about ride-recording issues on iOS, with a title, a description and a "do not show
 * again" choice. When the popup closes, that choice is saved to the configuration service as the
 * inverse of the ShouldPromptForIosRideTrackingIssue flag, and then the popup is closed.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class IosRideRecordingIssuesPopupModel : PopupPageModelBase, IEnableLogger
    {
        private readonly IConfigurationService configService;

        public IosRideRecordingIssuesPopupModel(IConfigurationService configService)
        {
            this.configService = configService;
        }

        /// <summary>
        /// Gets the CloseButtonCommand.
        /// </summary>
        public CommandEx CloseButtonCommand =>
            new CommandEx(() =>
            {
                // Each read of this property builds a new command. When it runs, it stores the
                // prompt flag through ApplyChanges before closing the popup. Ticking
                // DoNotShowAgain therefore saves false, so the prompt is turned off.
                this.configService.ApplyChanges(obj =>
                {
                    obj.ShouldPromptForIosRideTrackingIssue = !this.DoNotShowAgain;
                });

                ClosePopup();
            });

        private string title;

        public string Title
        {
            get { return this.title; }

            set
            {
                if (string.Equals(this.title, value, System.StringComparison.Ordinal)) return;

                this.title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private string description;

        public string Description
        {
            get { return this.description; }

            set
            {
                if (string.Equals(this.description, value, System.StringComparison.Ordinal)) return;

                this.description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        private bool doNotShowAgain;

        public bool DoNotShowAgain
        {
            get { return this.doNotShowAgain; }

            set
            {
                if (this.doNotShowAgain == value) return;

                this.doNotShowAgain = value;
                // Bindings re-read CloseButtonCommand here and get a new instance, which reads
                // DoNotShowAgain when it runs.
                RaisePropertyChanged(nameof(CloseButtonCommand));
                RaisePropertyChanged(nameof(DoNotShowAgain));
            }
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // This popup needs no loading on navigation, so an already completed task is returned.
            return Task.Delay(0);
        }
    }
}
