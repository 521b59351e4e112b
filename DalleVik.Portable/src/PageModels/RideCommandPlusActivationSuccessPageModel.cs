/*
 * Backs the page shown after RideCommand+ activation, which displays CMS HTML content for the
 * selected vehicle and sends the user back to Home on "okay". If the content fails to load during
 * navigation, the error is logged and a flag is set. OnAppearing then runs the okay path at once,
 * so the page closes itself. The okay path pops the modal, publishes a message to switch to the
 * Home tab, pops to the root and goes back to HomePageModel. Any failure along the way ends in a
 * generic error alert.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using Splat;
using DalleVik.Portable.PageModels.Cms;

namespace DalleVik.Portable.PageModels;

public class RideCommandPlusActivationSuccessPageModel : PageModelBase, IEnableLogger
{
    private readonly IEventHub eventHub;
    private readonly IUserDialogs userDialogs;
    private readonly INavigationService navigationService;
    private readonly IFeatureService featureService;
    private readonly IGarageService garageService;

    /// <summary>
    /// This is set only when loading the CMS content throws. OnAppearing reads it to close the page
    /// without user input.
    /// </summary>
    private bool popPageOnLoad = false;
    /// <summary>
    /// This guards OnOkayAsync against re-entry, for example a double tap or the automatic call
    /// overlapping a tap. It is cleared in finally whether navigation succeeds or fails.
    /// </summary>
    private bool isBusy = false;

    public CommandEx OkayCommand => okayCommand ?? (okayCommand = new CommandEx(OnOkayAsync));

    private CommandEx okayCommand = null;

    private IHtmlCmsContentViewModel htmlContent;

    public IHtmlCmsContentViewModel HtmlContent
    {
        get => htmlContent;
        set
        {
            if (Equals(htmlContent, value))
                return;

            htmlContent = value;

            RaisePropertyChanged();
        }
    }

    public RideCommandPlusActivationSuccessPageModel(IEventHub eventHub,
                                                     IUserDialogs userDialogs,
                                                     INavigationService navigationService,
                                                     IFeatureService featureService,
                                                     IRideCommandPlusActivationSuccessCmsContentViewModel htmlContent,
                                                     IGarageService garageService)
    {
        this.eventHub = eventHub;
        this.userDialogs = userDialogs;
        this.navigationService = navigationService;
        this.featureService = featureService;
        this.garageService = garageService;

        this.HtmlContent = htmlContent;
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        try
        {
            if (garageService.SelectedGarageMember is Vehicle vehicle)
            {
                // Nothing is loaded if the selected member is not a Vehicle, and in that case the
                // page does not close itself.
                await HtmlContent.LoadByCmsIdAsync(vehicle.CmsIdToDisplay);
            }
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, $"Error retrieving CMS content: {ex}");
            // Closing is deferred to OnAppearing rather than done here, because the page is still
            // being navigated to at this point.
            popPageOnLoad = true;
        }
    }

    public async override Task OnAppearing()
    {
        if (popPageOnLoad)
        {
            await OnOkayAsync();
        }
    }

    private async Task OnOkayAsync()
    {
        if (isBusy) return;
        try
        {
            isBusy = true;
            // The steps run in sequence. The first exception skips every later step and goes to
            // the error alert, so a failed PopModal means no tab switch and no return to Home.
            await navigationService.PopModal();
            eventHub.Publish(new NavigateToTabMessage(TabType.Home));
            await navigationService.PopToRootAsync();
            await navigationService.GoBackTo<HomePageModel>();
            
        }
        catch (Exception ex)
        {
            await HandleFailedNavigationAsync(exception: ex);
        }
        finally {
            isBusy = false;
        }
    }

    /// <summary>
    /// A null or empty title or message falls back to the generic error resources. The exception is
    /// logged only when one is supplied. Failures from the dialog itself are caught and logged, so
    /// this method does not throw back into OnOkayAsync.
    /// </summary>
    private async Task HandleFailedNavigationAsync(string title = null, string message = null, Exception exception = null)
    {
        try
        {
            if (string.IsNullOrEmpty(title))
            {
                title = StringResources.GenericErrorTitle;
            }
            if (string.IsNullOrEmpty(message))
            {
                message = StringResources.GenericNavigationError;
            }
            if (exception != null)
            {
                this.Log().Error(exception, $"[PoP] [{GetType().Name}] Handling Failed Navigation Errored");
            }

            await userDialogs.AlertAsync(message, title, StringResources.OkString, null);
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, $"[PoP] [{GetType().Name}] Handling Failed Navigation Errored: Dialog Failed");
        }
    }
}
