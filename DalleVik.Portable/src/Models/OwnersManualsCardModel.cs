/*
 * Shows a home card that links to the first owner's manual of the selected equipment.
 * InitializeAsync applies the current selection and then subscribes to selection changes. Both
 * paths feed SetCardProperties, which sets the download icon and the manual URL, and visibility
 * follows from the URL.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Models
{
    public class OwnersManualsCardModel : BindableBase, IHomePageCard, IInitializeAsync
    {
        public const int OrderIndexDefault = 7;
        private readonly IGarageService garageService;
        private string ownersManualUrl;
        private bool isDownloadIconVisible;
        private int orderIndex = OrderIndexDefault;
        private ICommand tappedCommand;

        public string OwnersManualUrl
        {
            get => ownersManualUrl;
            private set
            {
                if (string.Equals(ownersManualUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                ownersManualUrl = value;
                this.RaisePropertyChanged(nameof(IsVisible));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Visible only with a non-empty URL. The URL setter raises this property, so the card
        /// hides as soon as the URL is cleared.
        /// </summary>
        public bool IsVisible => !string.IsNullOrEmpty(OwnersManualUrl);
        public bool IsDownloadIconVisible
        {
            get => isDownloadIconVisible; private set
            {
                if (isDownloadIconVisible == value)
                {
                    return;
                }

                isDownloadIconVisible = value;
                this.RaisePropertyChanged();
            }
        }
        public bool IsLoading => false;

        public int OrderIndex
        {
            get => orderIndex;
            set
            {
                if (orderIndex == value)
                {
                    return;
                }

                orderIndex = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand TappedCommand
        {
            get => tappedCommand;
            private set
            {
                if (Equals(tappedCommand, value))
                {
                    return;
                }

                tappedCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The command is created once here; its setter raises a change only when the instance
        /// differs.
        /// </summary>
        public OwnersManualsCardModel(IGarageService garageService)
        {
            this.garageService = garageService;
            TappedCommand = new CommandEx(OnTapped);
        }

        /// <summary>
        /// Until this runs, the URL is null, so the card is hidden and no selection changes are
        /// tracked.
        /// </summary>
        public Task InitializeAsync()
        {
            if (garageService.SelectedGarageMember is Equipment equipment)
            {
                SetCardProperties(equipment);
            }
            else
            {
                SetCardProperties(null);
            }
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            return Task.CompletedTask;
        }

        private void OnTapped()
        {
        }

        /// <summary>
        /// Non-equipment selections arrive as null: the icon flag becomes true and the URL empty,
        /// so the card is hidden. A Generator hides the download icon, while other equipment shows
        /// it.
        /// </summary>
        private void SetCardProperties(Equipment equipment)
        {
            if (equipment is Generator)
            {
                IsDownloadIconVisible = false;
            }
            else
            {
                IsDownloadIconVisible = true;
            }

            if (equipment == null)
            {
                OwnersManualUrl = string.Empty;
                return;
            }

            // Only the first manual is used; an empty list clears the URL and hides the card.
            if (equipment.OwnersManuals.Count > 0)
            {
                OwnersManualUrl = equipment.OwnersManuals[0].Url;
            }
            else
            {
                OwnersManualUrl = string.Empty;
            }
        }

        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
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
