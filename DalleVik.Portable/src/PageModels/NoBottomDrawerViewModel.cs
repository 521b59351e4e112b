/*
 * A BottomDrawerViewModel subtype that adds no members of its own and passes both services
 * straight to the base constructor.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class NoBottomDrawerViewModel : BottomDrawerViewModel
    {
        public NoBottomDrawerViewModel(DeviceInformationServiceBase deviceInformationService, IEventHub eventHub) : base(deviceInformationService, eventHub)
        {
        }
    }
}
