/*
 * A home-page card that shows accessories and service links for the equipment selected in the
 * garage service. InitializeAsync reads the current selection and fills both URLs from it, or
 * clears them when the selection is not Equipment. It then subscribes to selection changes, so
 * later changes run the same path. The card is visible when either URL is non-empty, and each URL
 * setter raises IsVisible along with its own name.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Models.HomePageCards
{
    public class AccessoriesServiceCardModel: BindableBase, IHomePageCard
    {
        public string AccessoriesUrl
        {
            get { return accessoriesUrl; }
            private set
            {
                if (string.Equals(accessoriesUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                accessoriesUrl = value;
                // IsVisible is computed from both URLs, so it must be re-raised whenever one of
                // them changes.
                RaisePropertyChanged(nameof(IsVisible));
                RaisePropertyChanged(nameof(AccessoriesUrl));
            }
        }

        public string ServiceUrl
        {
            get { return serviceUrl; }
            private set
            {
                if (string.Equals(serviceUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                serviceUrl = value;
                RaisePropertyChanged(nameof(IsVisible));
                RaisePropertyChanged(nameof(ServiceUrl));
            }
        }

        /// <summary>
        /// Null and empty both count as absent. An empty accessories link with a service link set
        /// still shows the card.
        /// </summary>
        public bool IsVisible =>
            !string.IsNullOrEmpty(AccessoriesUrl) ||
            !string.IsNullOrEmpty(ServiceUrl);


        public bool IsLoading => false;

        /// <summary>
        /// OrderIndex starts at this value and can be reassigned later.
        /// </summary>
        public const int OrderIndexDefault = 8;
        public int OrderIndex
        {
            get { return orderIndex; }
            set
            {
                if (orderIndex == value)
                {
                    return;
                }
                orderIndex = value;
                RaisePropertyChanged(nameof(OrderIndex));
            }
        }

        public ICommand TappedCommand
        {
            get { return tappedCommand; }
            private set
            {
                if (Equals(tappedCommand, value))
                {
                    return;
                }
                tappedCommand = value;
                RaisePropertyChanged(nameof(TappedCommand));
            }
        }

        public AccessoriesServiceCardModel(IGarageService garageService)
        {
            this.garageService = garageService;
            TappedCommand = new CommandEx(OnTapped);
        }

        private readonly IGarageService garageService;
        private string accessoriesUrl;
        private string serviceUrl;
        private int orderIndex = OrderIndexDefault;
        private ICommand tappedCommand;

        public Task InitializeAsync()
        {
            // A null selection and a non-Equipment selection both fall to the else branch, which
            // clears the links.
            if (garageService.SelectedGarageMember is Equipment selectedEquipment)
            {
                SetCardProperties(selectedEquipment);
            }
            else
            {
                SetCardProperties(null);
            }

            // Every call adds one more subscription, so the handler runs once per InitializeAsync
            // call.
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;

            // All the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        private void OnTapped()
        {
            
        }

        private void SetCardProperties(Equipment equipment)
        {
            if (equipment == null)
            {
                // Cleared to empty strings, which makes IsVisible false.
                AccessoriesUrl = string.Empty;
                ServiceUrl = string.Empty;
                return;
            }

            // Either link may be null. IsVisible treats null the same as empty.
            AccessoriesUrl = equipment.AccessoriesLink;
            ServiceUrl = equipment.SupportLink;
        }

        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            // The event argument is ignored; the current selection is read again from the garage
            // service.
            if (garageService.SelectedGarageMember is Equipment equipment)
            {
                SetCardProperties(equipment);
            }
            else
            {
                SetCardProperties(null);
            }
        }
    }
}
