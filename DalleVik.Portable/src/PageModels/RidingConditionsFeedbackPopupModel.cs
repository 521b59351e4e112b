/*
 * Shows a result popup after a riding-conditions report or an abuse report. On navigation it reads
 * a RidingConditionsFeedbackMessage and takes the title and description either from string
 * resources for the fixed outcome types or from the message's own text for the freeform type. The
 * chosen type is kept in a field so the close command can call the feedback service with false
 * after a successful report submission.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class RidingConditionsFeedbackPopupModel : PopupPageModelBase, IEnableLogger
    {
        private readonly IFeedbackService feedbackService;
        /// <summary>
        /// Set in OnNavigatedTo and read by CloseButtonCommand; it holds the enum default until the
        /// popup is navigated to.
        /// </summary>
        private RidingConditonsFeedbackPopupType popupType;

        private string title;

        private string description;

        public RidingConditionsFeedbackPopupModel(IFeedbackService feedbackService)
        {
            this.feedbackService = feedbackService;
        }

        /// <summary>
        /// The getter builds a new command on every read. The popup closes first, and only the
        /// ReportSubmitSuccess type then calls TriggerPopup(false); abuse, error and freeform
        /// outcomes just close.
        /// </summary>
        public CommandEx CloseButtonCommand => new CommandEx(() =>
        {
            this.ClosePopup();
            if (popupType == RidingConditonsFeedbackPopupType.ReportSubmitSuccess)
            {
                this.feedbackService.TriggerPopup(false);
            }
        });

        public string Title
        {
            get => this.title;

            set
            {
                // Ordinal comparison skips the change notification when the same text is assigned
                // again, so bindings update only on a real change.
                if (string.Equals(this.title, value, StringComparison.Ordinal)) return;

                this.title = value;
                this.RaisePropertyChanged();
            }
        }

        public string Description
        {
            get => this.description;

            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal)) return;

                this.description = value;
                this.RaisePropertyChanged();
            }
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Precondition: the parameter must be a RidingConditionsFeedbackMessage, because the
            // direct cast throws on any other type and a null parameter fails on the next line.
            var message=(RidingConditionsFeedbackMessage)navEventArgs.Parameter;
            popupType = message.FeedbackType;

            // Fixed outcomes take their text from StringResources, with the title upper-cased in
            // the current culture; Freeform uses the title and text carried by the message. Any
            // other type leaves Title and Description as they were.
            switch (this.popupType)
            {
                case RidingConditonsFeedbackPopupType.ReportSubmitSuccess:
                    this.Title = StringResources.RidingConditionsPopupThankYouTitle.ToUpper();
                    this.Description = StringResources.RidingConditionsPopupThankYouDescription;
                    break;

                case RidingConditonsFeedbackPopupType.AbuseSubmitSuccess:
                    this.Title = StringResources.RidingConditionsPopupAbuseThankYouTitle.ToUpper();
                    this.Description = StringResources.RidingConditionsPopupAbuseThankYouDescription;
                    break;

                case RidingConditonsFeedbackPopupType.AbuseSubmitError:
                    this.Title = StringResources.RidingConditionsPopupErrorTitle.ToUpper();
                    this.Description = StringResources.RidingConditionsPopupAbuseError;
                    break;
                case RidingConditonsFeedbackPopupType.Freeform:
                    this.Title = message.FreeformTitle;
                    this.Description = message.FreeformText;
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
