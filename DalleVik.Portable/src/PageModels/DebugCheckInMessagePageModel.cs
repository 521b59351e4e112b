/*
 * Offers two commands that each fetch a check-in message by a fixed id, hand it to the main map
 * controller to show, and then navigate back to the map page. Each command is created on first
 * read and cached in its field, so bindings always get the same instance.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class DebugCheckInMessagePageModel : PageModelBase
    {
        readonly IMainMapController mapController;
        readonly ICheckInMessageService checkInMessageService;
        readonly INavigationService navigationService;

        CommandEx showCheckInMessageCommand;
        public CommandEx ShowCheckInMessageCommand => showCheckInMessageCommand ??
            (showCheckInMessageCommand = new CommandEx(ShowCheckInMessageCommandAsync));
        
        CommandEx showHelpAlertCommand;
        public CommandEx ShowHelpAlertCommand => showHelpAlertCommand ??
            (showHelpAlertCommand = new CommandEx(ShowHelpAlertCommandAsync));
        
        public DebugCheckInMessagePageModel(IMainMapController mapController, ICheckInMessageService checkInMessageService, INavigationService navigationService)
        {
            this.mapController = mapController;
            this.checkInMessageService = checkInMessageService;
            this.navigationService = navigationService;
        }


        /// <summary>
        /// The steps run in order: the message is fetched before it is shown, and the return to
        /// MapPageModel happens only after ShowCheckInMessage completes. If the fetch throws,
        /// neither later step runs.
        /// </summary>
        async Task ShowHelpAlertCommandAsync()
        {
            var checkInMessageId = "6b36c651-6777-4e3d-ba70-6c76cc7ecccb";
            
            CheckInMessage checkInMessage = await checkInMessageService.GetMessage(checkInMessageId);
            
            await mapController.ShowCheckInMessage(checkInMessage);
            
            await navigationService.GoBackTo<MapPageModel>();
        }

        /// <summary>
        /// Same flow as ShowHelpAlertCommandAsync, differing only in the message id.
        /// </summary>
        async Task ShowCheckInMessageCommandAsync()
        {
            var checkInMessageId = "b67fd889-3f76-48b4-b0a7-ba073ca81ed0";
            
            CheckInMessage checkInMessage = await checkInMessageService.GetMessage(checkInMessageId);
            
            await mapController.ShowCheckInMessage(checkInMessage);
            
            await navigationService.GoBackTo<MapPageModel>();
        }
    }
}
