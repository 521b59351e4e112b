/*
 * Backs a subscription-management page that shows a validity sentence and offers a command that
 * opens the DisableSubscriptionPopupPageModel popup.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels;

public class RideCommandPlusManageSubscriptionPageModel : PageModelBase
{
    private readonly INavigationService navigationService;
    private string subscriptionValidityText;
    private CommandEx manageSubscriptionCommand;

    public string SubscriptionValidityText
    {
        get => subscriptionValidityText;
        set
        {
            if (string.Equals(subscriptionValidityText, value, System.StringComparison.Ordinal))
                return;

            subscriptionValidityText = value;

            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// The command is created on first access and cached for later bindings.
    /// </summary>
    public CommandEx ManageSubscriptionCommand => manageSubscriptionCommand ?? (manageSubscriptionCommand = new CommandEx(OnManageSubscriptionCommandAsync));

    public RideCommandPlusManageSubscriptionPageModel(INavigationService navigationService)
    {
        this.navigationService = navigationService;
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        // The body resource is always formatted here with "--" in its date slot, and no
        // subscription data is read.
        string formattedDate = "--";

        SubscriptionValidityText = string.Format(StringResources.RCPlusManageSubscriptionBody, formattedDate);
        // The text is set before the base navigation handler runs.
        await base.OnNavigatingTo(parameter);
    }

    private async Task OnManageSubscriptionCommandAsync()
    {
        // The popup is opened with no navigation parameters, unlike the activation popups, which
        // receive modal and required flags.
        await navigationService.NavigateToPopup<DisableSubscriptionPopupPageModel>();
    }
}
