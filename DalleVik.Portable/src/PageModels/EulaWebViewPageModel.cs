/*
 * Shows an end-user licence agreement in a web view and records acceptance. The parameter, an
 * array holding the Eula and a required flag, is read when navigating to the page. The Markdown
 * text is converted to HTML with CommonMark and wrapped in a font style; a parameter of any other
 * shape shows an error message instead. AcceptedCommand records agreement to the shown version
 * through the service and then goes back. DeclinedCommand only publishes a decline message on the
 * event hub, and DoneCommand just goes back.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using CommonMark;

namespace DalleVik.Portable.PageModels
{
    public class EulaWebViewPageModel : PageModelBase
    {
        IEulaService eulaService;
        IEventHub eventHub;

        CommandEx acceptedCommand;
        CommandEx declinedCommand;
        CommandEx doneCommand;

        HtmlWebViewSource webviewSource;
        public HtmlWebViewSource WebviewSource
        {
            get
            {
                return webviewSource;
            }
            set
            {
                if (Equals(webviewSource, value))
                {
                    return;
                }

                webviewSource = value;
                RaisePropertyChanged(nameof(WebviewSource));
            }
        }

        public EulaWebViewPageModel(
            IEulaService eulaService,
            IEventHub eventHub)
        {
            this.eulaService = eulaService;
            this.eventHub = eventHub;
        }

        public CommandEx DoneCommand
        {
            get
            {
                return doneCommand ?? (doneCommand = new CommandEx(async () =>
                {
                    await HandleDone();
                }));
            }
        }

        public CommandEx DeclinedCommand
        {
            get
            {
                return declinedCommand ?? (declinedCommand = new CommandEx(() =>
                {
                    // Declining does not navigate; it only tells listeners through the event hub,
                    // and they decide what happens next.
                    eventHub.Publish(new EulaDeclineMessage());
                }));
            }
        }

        public CommandEx AcceptedCommand
        {
            get
            {
                return acceptedCommand ?? (acceptedCommand = new CommandEx(async () =>
                {
                    // Agreement is recorded for the exact version shown before the page closes. If
                    // the call fails, the page stays open.
                    await eulaService.AgreeToEula(EulaToAccept.Version);
                    await HandleDone();
                }));
            }
        }

        Eula eulaToAccept;
        public Eula EulaToAccept
        {
            get
            {
                return eulaToAccept;
            }
            private set
            {
                if (Equals(eulaToAccept, value))
                {
                    return;
                }

                eulaToAccept = value;
                RaisePropertyChanged(nameof(EulaToAccept));
            }
        }

        bool isEulaRequired;
        public bool IsEulaRequired
        {
            get
            {
                return isEulaRequired;
            }
            private set
            {
                if(isEulaRequired == value)
                {
                    return;
                }

                isEulaRequired = value;
                RaisePropertyChanged(nameof(IsEulaRequired));
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Ensure that the incoming parameter is specifically an array of two objects; anything else means something is wrong
            if (parameter is object[] paramArr && paramArr.Length >= 2)
            {
                EulaToAccept = (Eula)paramArr[0];
                IsEulaRequired = (bool)paramArr[1];
                // CommonMark turns the Markdown into HTML, and the wrapping div gives the whole
                // agreement a single font.
                string convertedEula = CommonMarkConverter.Convert(EulaToAccept.Text);
                convertedEula = $"<div style=\"font-family: Arial, 'Helvetica Neue', Helvetica, sans-serif\">{convertedEula}</div>"; 
                WebviewSource = new HtmlWebViewSource { Html = convertedEula };
            }
            else 
            {
                // EulaToAccept and IsEulaRequired keep whatever values they already had; only the
                // web view content is replaced with the error message.
                Splat.LogHost.Log(this).Warn($"The parameter passed is not of the expected type of array; setting values to null.  Incoming parameter='{parameter}'");
                string errorMessage = "<div style=\"font-family: Arial, 'Helvetica Neue', Helvetica, sans-serif\">Oops! An error occurred loading this content.</div>";
                WebviewSource = new HtmlWebViewSource { Html = errorMessage };
            }

            return Task.CompletedTask;
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Both navigation hooks run the same parameter handling, so the page fills in
            // whichever hook the navigation service calls.
            return OnNavigatingTo(navEventArgs.Parameter);
        }

        async Task HandleDone()
        {
            await GoBack(false);
        }
    }
}
