/*
 * Keeps the state of a bottom drawer: the device information service and event hub it was given,
 * plus two bindable flags for closing and landscape layout. Each setter returns early when the
 * value is unchanged, so change notifications fire only on real changes. The view model starts in
 * portrait layout.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class BottomDrawerViewModel : DrawerViewModelBase
    {
        protected IEventHub eventHub;

        public BottomDrawerViewModel(DeviceInformationServiceBase deviceInformationService, IEventHub eventHub)
        {
            this.DeviceInformationService = deviceInformationService;
            this.eventHub = eventHub;
            // The backing field already defaults to false, so this hits the early return and
            // raises no notification; it only spells out the starting layout.
            IsLandscape = false;
        }

        private bool isClosing;
        public bool IsClosing
        {
            get
            {
                return isClosing;
            }
            set
            {
                if (isClosing == value)
                {
                    return;
                }

                isClosing = value;
                RaisePropertyChanged(nameof(IsClosing));
            }
        }

        private bool isLandscape;
        public bool IsLandscape
        {
            get { return isLandscape; }
            set
            {
                if (isLandscape == value)
                {
                    return;
                }

                isLandscape = value;
                RaisePropertyChanged(nameof(IsLandscape));
            }
        }

        private DeviceInformationServiceBase deviceInformationService;
        protected DeviceInformationServiceBase DeviceInformationService
        {
            get => deviceInformationService;
            // The private setter means only this class assigns the service, here only in the
            // constructor, while derived view models can still read it.
            private set
           {
                // Static object.Equals also handles a null current or new value without throwing.
                if (Equals(deviceInformationService, value))
                {
                    return;
                }

                deviceInformationService = value;
                RaisePropertyChanged(nameof(DeviceInformationService));
            }
        }
    }
}
