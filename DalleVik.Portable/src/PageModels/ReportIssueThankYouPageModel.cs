/*
 * Confirms a submitted issue report and offers an optional follow-up form. Its header and
 * description switch to their "after" texts once DidSubmitMedalliaFeedback becomes true. That flag
 * is set either from a bool navigation parameter or by the form's completion callback. The Done
 * command closes the modal page.
 */
using System.Windows.Input;
using DalleVik.Portable.Services.Medallia;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Report issue thank you page model.
    /// </summary>
    public class ReportIssueThankYouPageModel : PageModelBase
    {
        private readonly IMedalliaService medalliaService;
        private readonly INavigationService navigationService;

        public ReportIssueThankYouPageModel(
            IMedalliaService medalliaService,
            INavigationService navigationService)
        {
            this.medalliaService = medalliaService;
            this.navigationService = navigationService;
        }

        public ICommand DoneCommand => new CommandEx(
            async () =>
        {
            // Closes the modal with no result value.
            await navigationService.PopModal(null, animate: true);
        }
        );

        private bool _didSubmitMedalliaFeedback;
        public bool DidSubmitMedalliaFeedback
        {
            get => _didSubmitMedalliaFeedback;
            private set
            {
                if (_didSubmitMedalliaFeedback == value) return;
                _didSubmitMedalliaFeedback = value;
                // HeaderText and DescriptionText are computed from this flag, so their change
                // notifications must be raised whenever it changes, or bound text would stay
                // stale.
                RaisePropertyChanged(nameof(HeaderText));
                RaisePropertyChanged(nameof(DescriptionText));
                RaisePropertyChanged();
            }
        }

        public string HeaderText => DidSubmitMedalliaFeedback
            ? StringResources.ReportIssueThankYouAfterHeader
            : StringResources.ReportIssueThankYouHeader;

        public string DescriptionText => DidSubmitMedalliaFeedback
            ? StringResources.ReportIssueThankYouAfterDescription
            : StringResources.ReportIssueThankYouDescription;

        public ICommand TellUsMoreCommand => new CommandEx(() =>
        {
           medalliaService.ShowForm(
               AppConfig.MedalliaGenericFormId,
               async () => 
               {
                    // The callback waits one second before setting the flag, so the switch to the
                    // "after" texts appears only after that delay.
                    await System.Threading.Tasks.Task.Delay(1000);
                    DidSubmitMedalliaFeedback = true;
               });
        });

        public override System.Threading.Tasks.Task OnNavigatingTo(object parameter)
        {
            // Any parameter that is not a bool leaves the flag unchanged.
            if (parameter is bool didSubmitMedalliaFeedback)
            {
                DidSubmitMedalliaFeedback = didSubmitMedalliaFeedback;
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
