/*
 * Backs the bottom drawer used to pick a map location for feedback. Confirming animates the
 * feedback marker, waits 500 ms so the animation can play, and then runs the map page's
 * send-feedback command. OnNavigatedTo only tags the screen for analytics.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
/// <summary>
/// Relies on the MapPageModel passed in, which provides ShowSendFeedbackCommand.
/// </summary>
public class SetFeedbackLocationBottomDrawerViewModel : BottomDrawerViewModel
{
    private MapPageModel pageModel;

    public SetFeedbackLocationBottomDrawerViewModel(MapPageModel pageModel, DeviceInformationServiceBase deviceInformationService, IEventHub eventHub)
        : base(deviceInformationService, eventHub)
    {
        this.pageModel = pageModel;
    }

    public CommandEx SetLocationCommand 
    {
        get 
        {
            return new CommandEx(async () =>
            {
                this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.FeedbackMarker, SetLocationMarkerMessageType.Animate));
                await Task.Delay(500);
                this.pageModel.ShowSendFeedbackCommand.Execute();
            });
        }
    }

    public override async Task OnNavigatedTo(object parameter)
    {
        App.Localytics.TagScreen("Feedback Location Bottom Drawer");
                
        await Task.Delay(0);
    }
}
}
