/*
 * Lets the user pick one maintenance service provider type and, for Dealer or Other, enter extra
 * details, exchanging everything through a MaintenanceServiceProviderArguments object.
 * OnNavigatingTo wraps each supplied provider in a MaintenanceProviderViewModel, subscribes to its
 * RowSelected event and restores the earlier choice. OnDisappearing writes the current choice back
 * into the same arguments. A row raises RowSelected when it becomes selected, and
 * ProviderRowSelected then clears every other row, so at most one row stays selected. The
 * arguments are held weakly, so nothing is written back if they have been collected by the time
 * the page disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;

namespace DalleVik.Portable.PageModels
{
    public class MaintenanceRecordServiceProviderPageModel : PageModelBase
    {
        /// <summary>
        /// Held weakly so this page model does not keep the caller's arguments alive. It is set in
        /// OnNavigatingTo and read in OnDisappearing.
        /// </summary>
        private WeakReference<MaintenanceServiceProviderArguments> serviceProviderArgs;

        /// <summary>
        /// OnNavigatingTo fills this with one row per provider in the arguments, in their order.
        /// </summary>
        private ObservableCollection<MaintenanceProviderViewModel> providers = new ObservableCollection<MaintenanceProviderViewModel>();
        public ObservableCollection<MaintenanceProviderViewModel> Providers
        {
            get
            {
                return this.providers;
            }
            set
            {
                if (Equals(this.providers, value))
                {
                    return;
                }

                this.providers = value;
                RaisePropertyChanged(nameof(Providers));
            }
        }

        /// <summary>
        /// Holds the text for the Other row. It is restored from the arguments and written back
        /// only when Other is the selection.
        /// </summary>
        private string otherDescription;
        public string OtherDescription
        {
            get
            {
                return this.otherDescription;
            }
            set
            {
                if (string.Equals(this.otherDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.otherDescription = value;
                RaisePropertyChanged(nameof(OtherDescription));
            }
        }

        /// <summary>
        /// The dealer fields are edited while the Dealer row is selected, and they are written back
        /// only when Dealer is the selection.
        /// </summary>
        private string dealerTitle;
        public string DealerTitle
        {
            get
            {
                return this.dealerTitle;
            }
            set
            {
                if (string.Equals(this.dealerTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dealerTitle = value;
                RaisePropertyChanged(nameof(DealerTitle));
            }
        }

        private string dealerAddress;
        public string DealerAddress
        {
            get
            {
                return this.dealerAddress;
            }
            set
            {
                if (string.Equals(this.dealerAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dealerAddress = value;
                RaisePropertyChanged(nameof(DealerAddress));
            }
        }

        private string dealerCity;
        public string DealerCity
        {
            get
            {
                return this.dealerCity;
            }
            set
            {
                if (string.Equals(this.dealerCity, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dealerCity = value;
                RaisePropertyChanged(nameof(DealerCity));
            }
        }

        private string dealerRegion;
        public string DealerRegion
        {
            get
            {
                return this.dealerRegion;
            }
            set
            {
                if (string.Equals(this.dealerRegion, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dealerRegion = value;
                RaisePropertyChanged(nameof(DealerRegion));
            }
        }

        private string dealerPostalCode;
        public string DealerPostalCode
        {
            get
            {
                return this.dealerPostalCode;
            }
            set
            {
                if (string.Equals(this.dealerPostalCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dealerPostalCode = value;
                RaisePropertyChanged(nameof(DealerPostalCode));
            }
        }

        public override Task OnDisappearing()
        {
            // Writes back only if the arguments are still reachable. With no row selected, the id,
            // the provider and the other description are all cleared.
            if (this.serviceProviderArgs.TryGetTarget(out MaintenanceServiceProviderArguments args))
            {
                MaintenanceProviderViewModel selectedProvider = Providers.FirstOrDefault(a => a.IsSelected);

                if (selectedProvider == null)
                {
                    args.SelectedProviderId = null;
                    args.ServiceProvider = null;
                    args.OtherDescription = null;
                }
                else
                {
                    args.SelectedProviderId = selectedProvider.Provider.Id;

                    // TypeName decides what is written back. Other keeps the typed description,
                    // Myself clears it, and Dealer clears it and builds a provider from the dealer
                    // fields.
                    if (selectedProvider.Provider.TypeName == "Other")
                    {
                        args.OtherDescription = this.OtherDescription;
                        args.ServiceProvider = new MaintenanceServiceProvider
                        {
                            Title = "Other"
                        };
                    }
                    else if (selectedProvider.Provider.TypeName == "Myself")
                    {
                        args.OtherDescription = null;
                        args.ServiceProvider = new MaintenanceServiceProvider
                        {
                            Title = "Myself"
                        };
                    }
                    else if (selectedProvider.Provider.TypeName == "Dealer")
                    {
                        args.OtherDescription = null;
                        // A null DealerTitle falls back to the literal "Dealer". The address
                        // fields are copied as they are, nulls included.
                        args.ServiceProvider = new MaintenanceServiceProvider
                        {
                            Title = DealerTitle ?? "Dealer",
                            Address = DealerAddress,
                            City = DealerCity,
                            Region = DealerRegion,
                            PostalCode = DealerPostalCode
                        };
                    }
                    else
                    {
                        // For any other type name the provider is cleared, but OtherDescription is
                        // left as it already was in the arguments.
                        args.ServiceProvider = null;
                    }
                }
            }

            return Task.CompletedTask;
        }

        public override Task OnNavigatingTo(object param)
        {
            // A parameter of any other type is ignored, which leaves the list empty.
            if (param is MaintenanceServiceProviderArguments args)
            {
                this.serviceProviderArgs = new WeakReference<MaintenanceServiceProviderArguments>(args);

                foreach (var provider in args.Providers)
                {
                    var vm = new MaintenanceProviderViewModel(provider);
                    // Subscribed before any row is selected, so the restore below already goes
                    // through ProviderRowSelected.
                    vm.RowSelected += ProviderRowSelected;
                    Providers.Add(vm);
                }

                OtherDescription = args.OtherDescription;

                if (args.SelectedProviderId.HasValue)
                {
                    // Matches on the provider Id. If no row has the stored id, nothing is selected
                    // and the dealer fields stay empty.
                    var selected = Providers.FirstOrDefault(a => a.Provider.Id == args.SelectedProviderId);
                    if (selected != null)
                    {
                        selected.IsSelected = true;
                    }

                    // Dealer details are restored only when the stored selection is a Dealer row
                    // and a ServiceProvider was supplied.
                    if (args.ServiceProvider != null && selected != null && selected.Provider.TypeName == "Dealer")
                    {
                        DealerTitle = args.ServiceProvider.Title;
                        DealerAddress = args.ServiceProvider.Address;
                        DealerCity = args.ServiceProvider.City;
                        DealerRegion = args.ServiceProvider.Region;
                        DealerPostalCode = args.ServiceProvider.PostalCode;
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the selection single by clearing every row except the sender. Example: with Dealer
        /// selected, tapping Other selects Other and fires its RowSelected. Dealer is then set
        /// false, which also hides the dealer fields.
        /// </summary>
        private void ProviderRowSelected(object sender, EventArgs e)
        {
            var vm = sender as MaintenanceProviderViewModel;

            foreach (var provider in Providers.Where(a => a != vm))
            {
                provider.IsSelected = false;
            }
        }

        /// <summary>
        /// Row model for one provider type. A change in selection toggles the matching detail
        /// section and notifies the parent page model through RowSelected.
        /// </summary>
        public class MaintenanceProviderViewModel : ViewModelBase
        {
            private CommandEx rowTapped;

            /// <summary>
            /// Raised only when the row becomes selected, not when it is cleared.
            /// </summary>
            public event EventHandler RowSelected;

            private bool showDealerFields;
            public bool ShowDealerFields
            {
                get
                {
                    return this.showDealerFields;
                }
                set
                {
                    if (this.showDealerFields == value)
                        return;

                    this.showDealerFields = value;
                    RaisePropertyChanged(nameof(ShowDealerFields));
                }
            }

            private bool showOtherDescription;
            public bool ShowOtherDescription
            {
                get
                {
                    return this.showOtherDescription;
                }
                set
                {
                    if (this.showOtherDescription == value)
                        return;

                    this.showOtherDescription = value;
                    RaisePropertyChanged(nameof(ShowOtherDescription));
                }
            }

            private MaintenanceProviderType provider;
            public MaintenanceProviderType Provider
            {
                get
                {
                    return this.provider;
                }
                set
                {
                    if (Equals(this.provider, value))
                    {
                        return;
                    }

                    this.provider = value;
                    RaisePropertyChanged(nameof(Provider));
                }
            }

            private string localizedTypeName;
            public string LocalizedTypeName
            {
                get
                {
                    return this.localizedTypeName;
                }
                set
                {
                    if (string.Equals(this.localizedTypeName, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    this.localizedTypeName = value;
                    RaisePropertyChanged(nameof(LocalizedTypeName));
                }
            }

            private bool isSelected;
            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }
                set
                {
                    if (this.isSelected == value)
                        return;

                    this.isSelected = value;
                    // OnIsSelectedChanged runs before IsSelected is announced. Because RowSelected
                    // is handled synchronously, the other rows are already cleared when this row's
                    // IsSelected change is raised.
                    this.RaisePropertyChanged(nameof(this.RowTapped));
                    OnIsSelectedChanged();
                    this.RaisePropertyChanged(nameof(this.IsSelected));
                }
            }

            public MaintenanceProviderViewModel(MaintenanceProviderType provider)
            {
                // provider must not be null, since its TypeName is read right away to build the
                // label.
                this.Provider = provider;
                this.LocalizedTypeName = GenerateLocacalizedTypeName(provider.TypeName);
            }

            /// <summary>
            /// The command toggles selection, so tapping a selected row deselects it and leaves no
            /// provider chosen. OnDisappearing then clears the arguments.
            /// </summary>
            public CommandEx RowTapped => this.rowTapped ?? (this.rowTapped = new CommandEx(() =>
                   {
                       IsSelected = !IsSelected;
                   }));

            private void OnIsSelectedChanged()
            {
                // Only Other and Dealer rows have detail sections. Myself and unknown types change
                // selection only.
                if (Provider.TypeName == "Other")
                {
                    ShowOtherDescription = IsSelected;
                }
                else if (Provider.TypeName == "Dealer")
                {
                    ShowDealerFields = IsSelected;
                }

                if (IsSelected)
                    RowSelected?.Invoke(this, new EventArgs());
            }

            private string GenerateLocacalizedTypeName(string typeName)
            {
                // Known type names map to localized strings, and any other name is shown
                // unchanged.
                switch (typeName)
                {
                    case "Myself":
                        return StringResources.MaintenanceRecordProviderMyself;
                    case "Other":
                        return StringResources.MaintenanceRecordProviderOther;
                    case "Dealer":
                        return StringResources.MaintenanceRecordProviderDealer;
                    default:
                        return typeName;
                }
            }
        }
    }
}
