/*
 * Base page model for pages that show the currently selected garage member and offer an
 * add-vehicle action that depends on sign-in. While the page is showing, it listens to the garage
 * service's selection-changed event and re-raises SelectedGarageMember on the main thread, so
 * bindings re-read the value from the service. OnAppearing subscribes and immediately pushes the
 * current selection, and OnDisappearing unsubscribes; the two must stay paired.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class SelectedVehiclePageModel : LoginPageModel
    {
        protected readonly IGarageService garageService;
        protected readonly IThreadInvocationHelper uIThreadInvocation;

        protected CommandEx addVehicleCommand;
        public CommandEx AddVehicleCommand
        {
            get
            {
                // Built lazily on first read and cached. Authenticated users go to the add-vehicle
                // start page modally; everyone else gets the inherited login command instead.
                return addVehicleCommand = addVehicleCommand ?? new CommandEx(async () =>
                {
                    if (AuthenticationService.IsUserAuthenticated)
                    {
                        await this.NavigateToModal<AddVehicleStartPageModel>(true);
                        return;
                    }
                    await LoginCommand.ExecuteAsync(null);
                });
            }
        }

        private bool isPageVisible;
        public bool IsPageVisible
        {
            get => isPageVisible;

            set
            {
                if (isPageVisible == value) return;

                isPageVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Nothing is stored here; every read goes to the garage service, which is why a change
        /// notification alone is enough to refresh the view.
        /// </summary>
        public IGarageable SelectedGarageMember => garageService.SelectedGarageMember;

        public SelectedVehiclePageModel(IThreadInvocationHelper uIThreadInvocation,
           IAuthenticationService authenticationService, IGarageService garageService, IEventHub eventHub)
           : base(authenticationService, eventHub)
        {
            this.garageService = garageService;
            this.uIThreadInvocation = uIThreadInvocation;
        }

        public override Task OnAppearing()
        {
            this.garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            // Called once directly so the view reflects any selection change that happened while
            // the page was not subscribed.
            GarageService_OnSelectedGarageMemberChanged(this, SelectedGarageMember);

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            this.garageService.OnSelectedGarageMemberChanged -= GarageService_OnSelectedGarageMemberChanged;
            return base.OnDisappearing();
        }

        protected virtual void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            // The returned task is not awaited, so the handler returns before the notification is
            // raised on the main thread.
            uIThreadInvocation.InvokeOnMainThreadAsync(() =>
            {
                RaisePropertyChanged(nameof(SelectedGarageMember));
            });
        }
    }

}
